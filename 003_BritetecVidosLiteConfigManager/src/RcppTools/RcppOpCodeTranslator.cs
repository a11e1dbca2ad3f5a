/*
 * Maps numeric RCP opcode tags to command names, using a table read once from a text file in the
 * application config root. The table is a static dictionary shared by every lookup method. Each
 * method loads the table on first use, then looks up a four-character hex key. A missing tag
 * returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class RcppOpCodeTranslator
	{
		private static Dictionary<string, string> m_command;
		private static void Init()
		{
			ReadCommands(Config.GetConfPathAppRoot() + "\\rcp_cmd_list.txt");
		}
		private static void ReadCommands(string fileName)
		{
			// The dictionary is created before the file check, so a missing or unreadable file
			// leaves an empty table, and later calls do not retry the load.
			m_command = new Dictionary<string, string>();
			if (!File.Exists(fileName))
			{
				return;
			}
			if (m_command.Count > 0)
			{
				m_command.Clear();
			}
			try
			{
				using (StreamReader sr = new StreamReader(fileName))
				{
					string line;
					while ((line = sr.ReadLine()) != null)
					{
						// A usable line starts with "0x" and has at least 15 characters.
						// Characters 2 to 5 become the uppercased tag, and the text from column 14
						// onward is the name.
						if (line.Length >= 14 + 1 && line.StartsWith("0x"))
						{
							string tag = line.Substring(2, 4);
							tag = tag.ToUpper();
							string name = line.Substring(14);
							// If a tag appears more than once, the first line that has it wins.
							if (tag.Length != 0 && name.Length != 0 && !m_command.ContainsKey(tag))
							{
								m_command.Add(tag, name);
							}
						}
					}
				}
			}
			catch (System.Exception)
			{
			}
		}
		public static string GetFromTagCodeString(string tagCode)
		{
			if (m_command == null)
			{
				Init();
			}
			string cmdName = "";
			// The key is used exactly as given, so callers must pass four uppercase hex digits.
			if (m_command.TryGetValue(tagCode, out cmdName))
			{
				return cmdName;
			}
			return "";
		}
		public static string GetFromXmlString(string command)
		{
			if (m_command == null)
			{
				Init();
			}
			if (command.Length < 10)
			{
				return "";
			}
			// Characters 5 to 8 of the command text are the tag. They are not uppercased here.
			string tag = command.Substring(5, 4);
			string cmdName = "";
			if (m_command.TryGetValue(tag, out cmdName))
			{
				return cmdName;
			}
			return "";
		}
		public static string GetFromInt(int opCode)
		{
			if (m_command == null)
			{
				Init();
			}
			// The tag is the upper 16 bits as four uppercase hex digits, for example 0x01A20000
			// gives "01A2".
			string tag = string.Format("{0:X4}", (opCode >> 16) & 0xFFFF);
			string cmdName = "";
			if (m_command.TryGetValue(tag, out cmdName))
			{
				return cmdName;
			}
			return "";
		}
	}
}

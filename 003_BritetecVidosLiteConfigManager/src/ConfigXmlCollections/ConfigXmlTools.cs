using System;
using System.Collections.Generic;
using System.Text;

using Britetec.VidosLite.ConfigManager.Utility;

using System.IO;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
	public class ConfigXmlTools
	{
		/// <summary>
		/// Name and ID must match; a match with equal attributes wins, otherwise the last name and
		/// ID match is returned.
		/// </summary>
		public static ConfigXmlPage FindPage(ConfigXmlPage page, ConfigXml configXml)
		{
			ConfigXmlPage result = null;
			foreach (ConfigXmlPage configXmlPage in configXml.ConfigXmlPages)
			{
				if (page.Name != configXmlPage.Name || page.ID != configXmlPage.ID)
				{
					continue;
				}
				result = configXmlPage;
				if (page.Attributes.Count != configXmlPage.Attributes.Count)
				{
					continue;
				}
				bool flag = true;
				foreach (KeyValuePair<string, string> attribute in page.Attributes)
				{
					string value;
					if (!configXmlPage.Attributes.TryGetValue(attribute.Key, out value) || value != attribute.Value)
					{
						flag = false;
						break;
					}
				}
				if (flag)
				{
					return configXmlPage;
				}
			}
			return result;
		}

		public static ConfigXmlGroup FindGroup(ConfigXmlGroup group, ConfigXmlPage page)
		{
			foreach (ConfigXmlGroup configXmlGroup in page.ConfigXmlGroups)
			{
				if (group.AbsoluteCID == configXmlGroup.AbsoluteCID)
				{
					return configXmlGroup;
				}
			}
			return null;
		}

		public static ConfigXmlNode FindNode(ConfigXmlNode element, ConfigXmlNode parent)
		{
			foreach (ConfigXmlNode configXmlChildNode in parent.ConfigXmlChildNodes)
			{
				if (element.AbsoluteCID == configXmlChildNode.AbsoluteCID)
				{
					return configXmlChildNode;
				}
			}
			return null;
		}

		/// <summary>
		/// Collects page, group and macro XML files, scans the config files for "ref=" entries, and
		/// reports the files that nothing references.
		/// </summary>
		public static string ListUnusedConfigFiles()
		{
			StringBuilder stringBuilder = new StringBuilder();
			Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
			Dictionary<string, bool> dictionary2 = new Dictionary<string, bool>();
			Dictionary<string, bool> dictionary3 = new Dictionary<string, bool>();
			DirectoryInfo directoryInfo = null;
			string path = "";
			path = Config.GetDeviceConfigPath() + "\\pages";
			// Trimming by length minus 5 keeps the "pages" folder name in the key, so keys look
			// like "pages/x.xml" to match ref values.
			GetFiles(path, dictionary, path.Length - 5);
			directoryInfo = new DirectoryInfo(path);
			DirectoryInfo[] directories = directoryInfo.GetDirectories();
			foreach (DirectoryInfo directoryInfo2 in directories)
			{
				GetFiles(directoryInfo2.FullName, dictionary, path.Length - 5);
			}

			path = Config.GetDeviceConfigPath() + "\\groups";
			GetFiles(path, dictionary2, path.Length - 6);
			directoryInfo = new DirectoryInfo(path);
			DirectoryInfo[] directories2 = directoryInfo.GetDirectories();
			foreach (DirectoryInfo directoryInfo3 in directories2)
			{
				if (!directoryInfo3.FullName.EndsWith("macros"))
				{
					GetFiles(directoryInfo3.FullName, dictionary2, path.Length - 6);
				}
			}
			path = Config.GetDeviceConfigPath() + "\\groups\\macros";
			// Macro keys are relative to the macros folder, with no folder prefix.
			GetFiles(path, dictionary3, path.Length + 1);
			MarkUsedFiles(Config.GetDeviceConfigPath(), dictionary, dictionary2, dictionary3);
			path = Config.GetDeviceConfigPath() + "\\pages";
			MarkUsedFiles(path, dictionary, dictionary2, dictionary3);
			directoryInfo = new DirectoryInfo(path);
			DirectoryInfo[] directories3 = directoryInfo.GetDirectories();
			foreach (DirectoryInfo directoryInfo4 in directories3)
			{
				MarkUsedFiles(directoryInfo4.FullName, dictionary, dictionary2, dictionary3);
			}
			MarkUsedFiles(Config.GetStorageConfigPath(), dictionary, dictionary2, dictionary3);
			path = Config.GetDeviceConfigPath() + "\\groups";
			MarkUsedFiles(path, dictionary, dictionary2, dictionary3);
			directoryInfo = new DirectoryInfo(path);
			DirectoryInfo[] directories4 = directoryInfo.GetDirectories();
			foreach (DirectoryInfo directoryInfo5 in directories4)
			{
				MarkUsedFiles(directoryInfo5.FullName, dictionary, dictionary2, dictionary3);
			}
			stringBuilder.AppendLine(dictionary.Count + " pages found.");
			stringBuilder.AppendLine("Unused pages:");
			foreach (KeyValuePair<string, bool> item in dictionary)
			{
				if (!item.Value)
				{
					stringBuilder.AppendLine(item.Key);
				}
			}
			stringBuilder.AppendLine("");
			stringBuilder.AppendLine(dictionary2.Count + " groups found.");
			stringBuilder.AppendLine("Unused groups:");
			foreach (KeyValuePair<string, bool> item2 in dictionary2)
			{
				if (!item2.Value)
				{
					stringBuilder.AppendLine(item2.Key);
				}
			}
			stringBuilder.AppendLine("");
			stringBuilder.AppendLine(dictionary3.Count + " macros found.");
			stringBuilder.AppendLine("Unused macros:");
			foreach (KeyValuePair<string, bool> item3 in dictionary3)
			{
				if (!item3.Value)
				{
					stringBuilder.AppendLine(item3.Key);
				}
			}
			dictionary.Clear();
			dictionary2.Clear();
			dictionary3.Clear();
			return stringBuilder.ToString();
		}

		public static string GetTempPath()
		{
			return Config.GetConfPathAppData() + "\\tmp_cm";
		}

		/// <summary>
		/// Weights each character by its index, so the first character never counts; the sum can
		/// overflow and wrap.
		/// </summary>
		public static int PseudoHash(string input)
		{
			int num = 0;
			for (int i = 0; i < input.Length; i++)
			{
				num += i * input[i] % int.MaxValue;
			}
			return num;
		}

		public static string ComposeTmpConfigXmlPath(string srcConfigXmlPath)
		{
			int num = srcConfigXmlPath.LastIndexOfAny(new[] { '\\', '/' });
			// Names the temp folder after the hash of the source's directory, as 8 hex digits.
			return GetTempPath() + "\\" + $"{PseudoHash(srcConfigXmlPath.Substring(0, num)):X8}";
		}

		public static string ComposeConfigXmlLibFileNameNoExtension(bool isLibrary, CollectionType collectionType, string tmpConfigXmlPath, string signature)
		{
			return ComposeFileNamePrefix(isLibrary, collectionType) + "_" + Cryptography.ComputeSHA1(tmpConfigXmlPath + signature);
		}

		public static string ComposeFileNamePrefix(bool isLibrary, CollectionType collectionType)
		{
			string text = ConfigXmlCollection.LibNames[collectionType];
			return (isLibrary ? "L_" : "") + text;
		}

		/// <summary>
		/// The key is the path after fileNameIndex with forward slashes, and every file starts out
		/// unused.
		/// </summary>
		private static void GetFiles(string path, Dictionary<string, bool> list, int fileNameIndex)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(path);
			FileInfo[] files = directoryInfo.GetFiles("*.xml");
			foreach (FileInfo fileInfo in files)
			{
				string key = fileInfo.FullName.Substring(fileNameIndex).Replace('\\', '/');
				if (!list.ContainsKey(key))
				{
					list.Add(key, value: false);
				}
			}
		}

		/// <summary>
		/// Errors are swallowed, so a missing directory or unreadable file just leaves files
		/// unmarked.
		/// </summary>
		private static void MarkUsedFiles(string path, Dictionary<string, bool> pages, Dictionary<string, bool> groups, Dictionary<string, bool> macros)
		{
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(path);
				FileInfo[] files = directoryInfo.GetFiles("*.xml");
				foreach (FileInfo fileInfo in files)
				{
					TextReader textReader = new StreamReader(fileInfo.FullName);
					string text = textReader.ReadLine();
					string text2 = "";
					while (text != null)
					{
						if (text.Length > 0)
						{
							int num = text.IndexOf("ref=");
							if (num >= 0)
							{
								// Skips "ref=" plus the opening quote, then cuts the text after
								// the last ".xml".
								text2 = text.Substring(num + 5).Trim();
								int num2 = text2.LastIndexOf(".xml");
								if (num2 > 0)
								{
									text2 = text2.Substring(0, num2 + 4);
								}
								if (text2.StartsWith("pages"))
								{
									if (pages.ContainsKey(text2))
									{
										pages[text2] = true;
									}
								}
								else if (text2.StartsWith("groups"))
								{
									if (groups.ContainsKey(text2))
									{
										groups[text2] = true;
									}
								}
								else if (text.Contains("macro") && macros.ContainsKey(text2))
								{
									macros[text2] = true;
								}
							}
						}
						text = textReader.ReadLine();
					}
					textReader.Close();
				}
			}
			catch (Exception)
			{
			}
		}
	}
}

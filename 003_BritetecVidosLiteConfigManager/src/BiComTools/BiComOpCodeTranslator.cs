/*
 * Maps BiCom command ids to parameter text read from a command list file under the configuration
 * root. The dictionary is built lazily on the first GetFromXmlString call. Later calls take an
 * eight-character id from the command string and look it up. An empty string is returned when the
 * command is too short or the id is unknown.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComOpCodeTranslator
    {
        /// <summary>
        /// Null until the first lookup. After Init it is always set, even when the file is missing
        /// or reading fails, so the file is tried only once; a failure keeps the entries read
        /// before it.
        /// </summary>
        private static Dictionary<string, string> m_command = null;

        private static void Init()
        {
            ReadCommands(Config.GetConfPathAppRoot() + "\\bicom_cmd_list.txt");
        }

        private static void ReadCommands(string fileName)
        {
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
                using (StreamReader rdr = new StreamReader(fileName))
                {
                    string line;
                    while ((line = rdr.ReadLine()) != null)
                    {
                        // Lines shorter than 15 characters or not starting with '0' are skipped.
                        // The first eight characters become the upper-cased key and the text from
                        // index 12 onward becomes the value, so characters 8 to 11 are not used.
                        if (line.Length < 15)
                        {
                            continue;
                        }
                        if (line.StartsWith("0") != true)
                        {
                            continue;
                        }
                        string id, param;
                        id = line.Substring(0, 8);
                        id = id.ToUpper();
                        param = line.Substring(12);
                        if (id.Length > 0 && param.Length > 0)
                        {
                            // For a duplicate id the first line wins.
                            if (!m_command.ContainsKey(id))
                            {
                                m_command.Add(id, param);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        public static string GetFromXmlString(string command)
        {
            if (m_command == null)
            {
                Init();
            }
            if (command.Length < 17)
            {
                return "";
            }
            // Takes the eight characters starting at index 6 as the key, and the match is
            // case-sensitive.
            string id = command.Substring(6, 8);
            string value;
            if(m_command.TryGetValue(id, out value))
            {
                return value;
            }
            return "";
        }
    }
}

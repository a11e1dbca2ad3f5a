/*
 * Keeps named network credentials in a static in-memory dictionary and saves them as an encoded
 * Vault element in the application config. Init attaches a write hook and loads any stored
 * entries. Set, Append and Delete change the dictionary and then blank the Vault element, and the
 * hook rebuilds that element from the dictionary just before each config write. Each entry is
 * three length-prefixed UTF-8 fields XORed with a fresh random 32-byte key, which is stored
 * base64-encoded in the element's key attribute. Init should run before the first change, because
 * without the hook the blanked element is written out empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.SystemData;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System.Security.Cryptography;

namespace Britetec.VidosLite.ConfigManager.Settings
{
    public class PasswordVault
    {
        #region Payload

        /// <summary>
        /// Maps entry name to credential and is shared by every caller. The write hook serializes
        /// all of it, so keys include numbered variants such as "Remote Portal_2" that Append
        /// creates.
        /// </summary>
        public static Dictionary<string, NetworkCredential> Items = new Dictionary<string, NetworkCredential>();
        #endregion

        #region Public

        public class Keys
        {
            public const string RemotePortal = "Remote Portal";
            public const string LicensingRemotePortal = "Licensing Remote Portal";
            public const string SST_Application_Store = "SST Application Store";
            public const string AddDeviceToSystem = "Add device to system";
            public static string ConfigurationFiles = "Configuration files";
            public static string ProjectAssistantApp = "Project Assistant App project files";
        }

        public static bool IsSet(string key)
        {
            return Items.ContainsKey(key);
        }

        public static NetworkCredential Get(string key)
        {
            NetworkCredential result;
            if (Items.TryGetValue(key, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Matches by prefix. It returns the base entry, its numbered variants, and any other entry
        /// whose name merely begins with the same text, in dictionary enumeration order.
        /// </summary>
        public static IEnumerable<NetworkCredential> GetAll(string key)
        {
            foreach (var item in Items)
            {
                if (item.Key.StartsWith(key))
                {
                    yield return item.Value;
                }
            }
        }

        public static Dictionary<string, NetworkCredential> GetAllDict(string keyPrefix)
        {
            var result = new Dictionary<string, NetworkCredential>();

            foreach (var item in Items)
            {
                if (item.Key.StartsWith(keyPrefix) && false == result.ContainsKey(item.Key))
                {
                    result.Add(item.Key, item.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Stores under key when no existing name starts with it. Otherwise it stores under key_N,
        /// where N is one above the highest numeric suffix found and is at least 2. Example: with
        /// "Remote Portal" and "Remote Portal_2" present, lastIdx becomes 2 and the new entry is
        /// saved as "Remote Portal_3".
        /// </summary>
        public static void Append(string key, NetworkCredential credentials)
        {
            var allkeys = Items.Keys.Where(x => x.StartsWith(key)).ToArray();
            if (allkeys.Count() == 0)
            {
                PasswordVault.Set(key, credentials);
                return;
            }

            int lastIdx = 1;
            foreach (var akey in allkeys)
            {
                int splitIdx = akey.IndexOf('_');
                if (splitIdx >= 0 && splitIdx < (akey.Length - 1))
                {
                    // Takes only the text after the first underscore, so a name that already
                    // contains underscores fails to parse here. The probing loop below still skips
                    // every name that is taken.
                    string sidx = akey.Split('_')[1];

                    if (Int32.TryParse(sidx, out var idx) && idx > lastIdx)
                    {
                        lastIdx = idx;
                    }
                }
            }

            // Increments before each probe, so the first candidate is lastIdx + 1 and the loop
            // stops at the first unused name.
            while (Items.ContainsKey(string.Format("{0}_{1}", key, ++lastIdx)))
            {
            }

            PasswordVault.Set(string.Format("{0}_{1}", key, lastIdx), credentials);
        }

        /// <summary>
        /// Replaces any entry with the same name, then blanks the stored Vault element so the write
        /// hook regenerates it from Items.
        /// </summary>
        public static void Set(string key, NetworkCredential credentials)
        {
            Items[key] = credentials;
            PasswordVault.UpdateConfig();
        }

        public static void Delete(string key)
        {
            Items.Remove(key);
            PasswordVault.UpdateConfig();
        }

        /// <summary>
        /// The hook is attached before the null checks, so it is in place even when no Vault
        /// element exists yet. Calling Init twice attaches it twice, and loading again merges into
        /// Items without clearing it.
        /// </summary>
        public static void Init()
        {
            ISystemData sd = Config.GetConfigFileRef(Config.ConfigFile.AppConfig);
            if (sd is SystemDataFileClient sdFile)
            {
                sdFile.onWrite += SdFile_onWrite;
            }

            if (sd == null)
            {
                return;
            }

            var vault = sd.GetElementAsNode("/config/ConfigManager/Vault");
            if (vault == null)
            {
                return;
            }

            string version = vault.Attributes["version"]?.Value;
            string keyString = vault.Attributes["key"]?.Value;
            // A missing key attribute gives an empty key. Decrypt then evaluates i % 0, which
            // throws, and its catch drops the entry, so nothing loads.
            byte[] key = keyString != null ? Convert.FromBase64String(keyString) : new byte[0];

            if (version != "1")
            {
                CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, $"Unsupported vault version {version}");
                return;
            }

            // Each child element is one entry. An entry that fails to decode is skipped silently,
            // and its text is then passed to Overwrite.
            foreach (XmlNode item in vault.ChildNodes)
            {
                Decrypt(key, item.InnerText);
                SecureStringTools.Overwrite(item.InnerText);
            }
        }

        /// <summary>
        /// Before a write, it replaces the Vault element with a freshly encoded snapshot of Items,
        /// using a new random 32-byte key on every save, so the stored text changes each time.
        /// After the write, it passes each stored entry's text to Overwrite. It always returns
        /// true.
        /// </summary>
        private static bool SdFile_onWrite(SystemDataXML.WriteConfigAction action, ISystemDataPriv target)
        {
            if (action == SystemDataXML.WriteConfigAction.Before)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<Vault version='1' key='");
                byte[] key = new byte[32];
                RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider();
                rngCsp.GetBytes(key);
                sb.Append(Convert.ToBase64String(key));
                sb.Append("'>");
                foreach (var item in Items)
                {
                    sb.Append("<entry>");
                    sb.Append(Encrypt(key, item.Key, item.Value));
                    sb.Append("</entry>");
                }
                sb.Append("</Vault>");
                string secureData = sb.ToString();
                ((ISystemData)target).SetElement("/config/ConfigManager/Vault", sb.ToString());
                Utility.SecureStringTools.Overwrite(secureData);
                sb.Clear();
            }

            if (action == SystemDataXML.WriteConfigAction.After && target != null)
            {
                var vault = target.GetElementAsNode("/config/ConfigManager/Vault");
                if (vault != null)
                {
                    foreach (XmlNode item in vault.ChildNodes)
                    {
                        SecureStringTools.Overwrite(item.InnerText);
                    }
                }
            }
            return true;
        }

        private static void UpdateConfig()
        {
            ISystemData sd = Config.GetConfigFileRef(Config.ConfigFile.AppConfig);

            sd.SetElement("/config/ConfigManager/Vault", "");
        }

        /// <summary>
        /// For the name, the user name and the password in turn, it writes BinaryWriter's 4-byte
        /// little-endian length followed by the UTF-8 bytes. Decrypt reads the fields back in the
        /// same order. Example: name "ab", user "u" and password "p" give 4+2+4+1+4+1 = 16 bytes.
        /// </summary>
        private static string Encrypt(byte[] t, string key, NetworkCredential cred)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                byte[] data;
                using (BinaryWriter binWriter = new BinaryWriter(memoryStream))
                {
                    var rkey = Encoding.UTF8.GetBytes(key);
                    binWriter.Write(rkey.Length);
                    binWriter.Write(rkey);

                    var user = Encoding.UTF8.GetBytes(cred.UserName);
                    binWriter.Write(user.Length);
                    binWriter.Write(user);

                    var pass = SecureStringTools.GetUTF8Array(cred.SecurePassword);
                    binWriter.Write(pass.Length);
                    binWriter.Write(pass);
                }
                data = memoryStream.ToArray();
                // Each byte is XORed with the key byte at its position modulo the key length, so
                // with a 32-byte key byte 32 reuses key byte 0. Running the same loop again
                // restores the input.
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] ^= t[i % t.Length];
                }
                return Convert.ToBase64String(data);
            }
        }

        /// <summary>
        /// Reverses Encrypt and stores the result in Items, replacing any entry with the same name.
        /// Any exception, such as bad base64 or a short read, is swallowed, so one bad entry does
        /// not stop the others.
        /// </summary>
        private static void Decrypt(byte[] t, string base64)
        {
            try
            {
                byte[] bytes = Convert.FromBase64String(base64);

                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] ^= t[i % t.Length];
                }

                List<string> entries = new List<string>();
                using (MemoryStream memoryStream = new MemoryStream(bytes))
                {
                    using (BinaryReader binReader = new BinaryReader(memoryStream))
                    {
                        // Reads length-prefixed strings until the stream ends or a length outside
                        // 0 to 2048 appears. Only a record of exactly three fields with a
                        // non-empty name is accepted.
                        while ((binReader.PeekChar() >= 0))
                        {
                            int length = binReader.ReadInt32();
                            if (length < 0 || length > 2048) { break; }
                            entries.Add(Encoding.UTF8.GetString(binReader.ReadBytes(length)));
                        }
                    }
                }
                if (entries.Count == 3)
                {
                    if (!string.IsNullOrEmpty(entries[0]))
                    {
                        Items[entries[0]] = new NetworkCredential(entries[1], SecureStringTools.SecureString(entries[2], true));
                    }
                }
            }
            catch { }
        }
        #endregion
    }
}

/*
 * Holds security settings in a static key-to-string table that starts with built-in defaults, and
 * exposes them as typed properties. Load, or Get with load set, reads values from the application
 * config under /config/ConfigManager/Security/ and overwrites a default only when the config value
 * is non-empty. All typed accessors read the cached table without reloading, so they reflect
 * whatever was last loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class SeciuritySettings
    {
        private const string XPathCA = "/config/ConfigManager/Security/";

        public sealed class KnownValues
        {
            public const string Network = "Network";
            public const string PhysACC = "PhysACC";
            public const string UpDate = "UpDate";
            public const string OpMode = "OpMode";
        }

        /// <summary>
        /// Defaults used until Load runs, and kept for any key the config leaves empty or missing.
        /// </summary>
        private static Dictionary<string, string> Values = new Dictionary<string, string>()
        {
            { KnownValues.Network, "dedicated" },
            { KnownValues.PhysACC, "1" },
            { KnownValues.UpDate, "0" },
            {KnownValues.OpMode, "Security" },
        };

        public enum NetworkType : uint
        {
            dedicated = 1,
            shared = 2,
            Internet = 3
        }

        public enum OpMode : int
        {
            Performance,
            Security
        }

        /// <summary>
        /// Falls back to Internet when the key is absent or its text is not a NetworkType name or
        /// number. The default "dedicated" parses to dedicated.
        /// </summary>
        public static NetworkType Network
        {
            get
            {
                var networkValue = NetworkType.Internet;
                var network = string.Empty;
                if(TryGet("Network", out network))
                {
                    if(!Enum.TryParse(network, out networkValue))
                    {
                        networkValue = NetworkType.Internet;
                    }
                }
                return networkValue;
            }
        }
        public static bool IssystemClosed => false;
        public static bool PhysicallAccess => GetBool("PhysACC");


        public static bool Updates => GetBool("UpDate");

        public static OpMode OperationMode
        {
            get
            {
                var networkValue = OpMode.Security;
                // If the stored text does not parse, Enum.TryParse leaves the default value,
                // Performance, not the Security set above.
                var mode = Get("OpMode", false);
                Enum.TryParse(mode, out networkValue);

                return networkValue;
            }
        }

        /// <summary>
        /// For example, Path("Network") gives "/config/ConfigManager/Security/Network".
        /// </summary>
        public static string Path(string key) => XPathCA + key;

        public static void Load()
        {
            // Keys are copied to a list first because the loop assigns into the same dictionary.
            foreach (var key in Values.Keys.ToList())
            {
                string tmpVal = Config.AppConfig.Get(Path(key), string.Empty);

                if (!string.IsNullOrEmpty(tmpVal))
                {
                    Values[key] = Config.AppConfig.Get(Path(key), string.Empty);
                }
            }
        }

        public static bool TryGet(string key, out string value)
        {
            return Values.TryGetValue(key, out value);
        }

        public static string Get(string key, bool load = false)
        {
            if (load)
            {
                string tmpVal = Config.AppConfig.Get(Path(key), string.Empty);

                if (!string.IsNullOrEmpty(tmpVal))
                {
                    Values[key] = tmpVal;
                }
            }
            string val = string.Empty;

            // An unknown key returns null, since TryGetValue overwrites val with the default.
            Values.TryGetValue(key, out val);
            return val;
        }

        public static int GetInt32(string key)
        {
            string val = Get(key, false);

            int iVal = 0;
            // Text that is missing or not an integer gives 0.
            int.TryParse(val, out iVal);
            return iVal;
        }

        /// <summary>
        /// Accepts "true" or "false" text. Otherwise falls back to the number, so the default "1"
        /// gives true and "0" or any non-number gives false.
        /// </summary>
        public static bool GetBool(string key)
        {
            string val = Get(key, false);
            bool bVal = false;
            if (!bool.TryParse(val, out bVal))
            {
                int ibVal = GetInt32(key);
                return ibVal == 1;
            }
            return bVal;
        }
    }
}

/*
 * Converts values from the E-Series arrays' REST interface into the program's enums and back. RAID
 * levels go both ways through one table, link status through a switch, and a device type's API
 * family through two type lists. An error response can also be turned into log text. The tables
 * are set once and only read, so the methods keep no state between calls.
 */
using System.Collections.Generic;
using System.Linq;
using Ixdalin.StoreManagerUI;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    /// <summary>
    /// Conversions between the E-Series arrays' REST (SANtricity) values and the program's enums.
    /// </summary>
    public static class NetAppTools
    {
        /// <summary>
        /// Both GetRaidState overloads use this table: the forward one looks up the key, the
        /// reverse one takes the first entry with a matching value. No enum value occurs twice, so
        /// "__UNDEFINED" and RaidUnknown map to each other.
        /// </summary>
        private static readonly Dictionary<string, RaidState> s_raidLevels = new Dictionary<string, RaidState>
        {
            { "raid0", RaidState.Raid0 },
            { "raid1", RaidState.Raid1 },
            { "raid3", RaidState.Raid3 },
            { "raid5", RaidState.Raid5 },
            { "raid6", RaidState.Raid6 },
            { "raidDiskPool", RaidState.RaidDiskPool },
            { "raidAll", RaidState.RaidAll },
            { "raidUnsupported", RaidState.Unsupported },
            { "__UNDEFINED", RaidState.RaidUnknown },
        };

        /// <summary> Arrays older than the E2800 are configured through the SYMbol SDK. </summary>
        private static readonly ISCSIDeviceType[] s_symbolTypes =
        {
            ISCSIDeviceType.NetApp_E2600, ISCSIDeviceType.NetApp_E2600_DC,
            ISCSIDeviceType.NetApp_E2700, ISCSIDeviceType.NetApp_E2700_DC, ISCSIDeviceType.NetApp_UnknownESeries
        };

        private static readonly ISCSIDeviceType[] s_santricityTypes =
        {
            ISCSIDeviceType.NetApp_E2800_DC, ISCSIDeviceType.NetApp_E2800FullDuplex,
            ISCSIDeviceType.NetApp_E4000, ISCSIDeviceType.NetApp_E4000FullDuplex
        };

        /// <summary> RAID level of a SANtricity raidLevel value, e.g. "raid5"; unknown values give RaidUnknown. </summary>
        public static RaidState GetRaidState(string raidLevel)
        {
            RaidState state;
            // Null is checked first because TryGetValue throws on a null key. Keys match
            // case-sensitively, so "RAID5" gives RaidUnknown.
            return raidLevel != null && s_raidLevels.TryGetValue(raidLevel, out state) ? state : RaidState.RaidUnknown;
        }

        /// <summary> SANtricity raidLevel value of a RAID level. </summary>
        public static string GetRaidState(RaidState raidState)
        {
            // With no matching entry, FirstOrDefault yields a default pair whose Key is null, so
            // the result falls back to "__UNDEFINED".
            return s_raidLevels.FirstOrDefault(entry => entry.Value == raidState).Key ?? "__UNDEFINED";
        }

        /// <summary> Link status of a SANtricity linkStatus value ("up", "down", "failed"). </summary>
        public static LinkStatus GetLinkStatus(string linkStatus)
        {
            // Matching is case-sensitive, so "Up" or "degraded" gives Undefinded, while null and
            // "" both give None.
            switch (linkStatus)
            {
                case null:
                case "":
                    return LinkStatus.None;
                case "up":
                    return LinkStatus.Up;
                case "down":
                    return LinkStatus.Down;
                case "failed":
                    return LinkStatus.Failed;
                default:
                    return LinkStatus.Undefinded;
            }
        }

        public static NetAppAPIType GetAPIType(ISCSIDeviceType type)
        {
            // The two lists share no type, so the check order does not change the result; any type
            // in neither list gives Unknown.
            if (s_santricityTypes.Contains(type))
                return NetAppAPIType.SANtricity;
            if (s_symbolTypes.Contains(type))
                return NetAppAPIType.SYMbol;
            return NetAppAPIType.Unknown;
        }

        public static string CreateLogMessage(SANErrorResponse error)
        {
            var lines = new List<string>
            {
                "errorMessage: " + error.errorMessage,
                "developerMessage: " + error.developerMessage,
                "localizedMessage: " + error.localizedMessage,
                "retcode: " + error.retcode,
                "codeType: " + error.codeType
            };
            // The invalidFields line is added only for a non-empty list. Without it the text is
            // exactly five lines joined by "\n", with no trailing newline, and a null field shows
            // as nothing after its label.
            if (error.invalidFieldsIfKnown != null && error.invalidFieldsIfKnown.Count > 0)
                lines.Add("invalidFields: " + string.Join(", ", error.invalidFieldsIfKnown));
            return string.Join("\n", lines);
        }
    }
}

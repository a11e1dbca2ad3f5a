using System;
using System.Globalization;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Firmware versions of the devices. A VideoJet firmware version is written as 8 hex digits,
    /// two for the major, two for the minor and four for the build number: "08000592" is 8.00.0592.
    /// Such strings compare by their value.
    /// </summary>
    public static partial class VersionTools
    {
        public enum VersionType
        {
            VideoJetFirmware,
            VideoJetFirmwareHumanReadable
        }

        public enum DeviceFamilyType
        {
            All,
            VIPX,
            VIPX_Sender,
            CPPxCamera,
            NBC,
            VRM_Proxy,
            VJ8000,
            VJ8004,
            VJ8008
        }

        /// <summary>
        /// The readable form of "08000592" is "8.00.0592"; without trimLeadingZero it is
        /// "08.00.0592", without withBuild "8.00". Other types, and text that is not an 8-digit
        /// version, are returned unchanged.
        /// </summary>
        public static string GetString(VersionType type, string version, bool trimLeadingZero = true, bool withBuild = true)
        {
            if (type != VersionType.VideoJetFirmwareHumanReadable || version == null || version.Length != 8 || !Ut.IsHexString(version))
                return version;
            string major = version.Substring(0, 2);
            if (trimLeadingZero && major[0] == '0')
                major = major.Substring(1);
            string text = major + "." + version.Substring(2, 2);
            return withBuild ? text + "." + version.Substring(4, 4) : text;
        }

        /// <summary>
        /// Less than 0 when a is older than b, 0 when equal, greater than 0 when newer. A version
        /// that cannot be read counts as 0.
        /// </summary>
        public static int Compare(VersionType type, string a, string b)
        {
            return ToValue(a).CompareTo(ToValue(b));
        }

        /// <summary>
        /// Tests "swVersion op version", op one of &lt; &lt;= &gt; &gt;= == != (or =).
        /// </summary>
        public static bool IsFirmwareVersion(string swVersion, string op, string version)
        {
            return IsFirmwareVersion(ToValue(swVersion), op, ToValue(version));
        }

        public static bool IsFirmwareVersion(this uint swVersion, string op, uint version)
        {
            switch (op.Trim())
            {
                case "<": return swVersion < version;
                case "<=": return swVersion <= version;
                case ">": return swVersion > version;
                case ">=": return swVersion >= version;
                case "=":
                case "==": return swVersion == version;
                case "!=": return swVersion != version;
                default: throw new ArgumentException("Unknown version operator: " + op);
            }
        }

        /// <summary>
        /// Major and minor of a dotted version as one number, "2.34" gives 234; 0 when it cannot
        /// be read.
        /// </summary>
        public static int ConvertToInt(string version)
        {
            string[] parts = (version ?? "").Split('.');
            int major, minor = 0;
            if (!int.TryParse(parts[0], out major) || (parts.Length > 1 && !int.TryParse(parts[1], out minor)))
                return 0;
            return major * 100 + minor;
        }

        private static uint ToValue(string version)
        {
            uint value;
            return uint.TryParse(version, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}

/*
 * Reads version strings from the executing assembly's attributes. ProductVersion prefers the
 * informational version when it has a pre-release dash and trims any '+' build suffix;
 * ShortVersion returns the file version; both fall back to a fixed placeholder when nothing is
 * found. BuildTime uses the assembly file's last write time in UTC.
 */
using System;
using System.IO;
using System.Reflection;

namespace Britetec.VidosLite.ConfigManager
{
    public struct VersionInfo
    {
        #region properties

        public static string ProductVersion
        {
            get
            {
                string productName = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title;

                string version = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
                string productVersion = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

                // The informational version replaces the file version only if it carries a dash,
                // such as 1.2.0-beta+abcdef123.
                if (!string.IsNullOrEmpty(productVersion) && productVersion.Contains("-"))
                    version = productVersion;

                int buildIndexStart = version?.IndexOf("+") ?? -1;
                if (buildIndexStart != -1 && version.Length > buildIndexStart + 7)
                {
                    try
                    {
                        // when xxx.xxx.xxx we should not use the build date to generate 3 digit
                        Version ver = new Version(version.Substring(0, buildIndexStart));

                        // With Build 0, e.g. 1.2.0+abcdef123, the '+' and six following characters
                        // are kept, giving 1.2.0+abcdef; otherwise the whole suffix is dropped.
                        if (ver.Build == 0)
                            version = version.Substring(0, buildIndexStart + 7);
                        else
                            version = version.Substring(0, buildIndexStart);
                    }
                    catch (Exception)
                    {
                        // A prefix that Version cannot parse, such as 1.2.0-beta, also keeps the
                        // six-character suffix.
                        version = version.Substring(0, buildIndexStart + 7);
                    }
                }

                if (string.IsNullOrEmpty(version))
                    version = "99.99.999";

                return version;
            }
        }
        public static string ShortVersion
        {
            get
            {
                string version = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;

                if (string.IsNullOrEmpty(version))
                    version = "99.99.999";

                return version;
            }
        }
        public DateTime BuildTime => File.GetLastWriteTimeUtc(Assembly.GetExecutingAssembly().Location);

        #endregion properties
    }
}

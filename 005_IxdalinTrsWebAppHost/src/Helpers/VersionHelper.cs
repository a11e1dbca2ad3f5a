using System;
using Iqsight.Config.Openface.Generated.Controllers;
using Newtonsoft.Json;
using Semver;
using Ixdalin.Trs.WebApp.Host.Models;

namespace Ixdalin.Trs.WebApp.Host.Helpers
{
    using System.Text.Json;

    /// <summary>
    /// Version helper.
    /// </summary>
    internal static class VersionHelper
    {
        public static SemVersion GetHostOpenfaceVersion()
        {
            // The host version comes from the assembly containing CameraApiController, so it
            // tracks that assembly's version.
            var version = typeof(CameraApiController).Assembly.GetName().Version;
            if (version == null)
            {
                throw new InvalidOperationException("Assembly version is null.");
            }

            return SemVersion.FromVersion(version);
        }

        /// <summary>
        /// Check version compatibility.
        /// </summary>
        /// <param name="version1">Semantic version 1.</param>
        /// <param name="version2">Semantic version 2.</param>
        /// <returns>True if the first parameter is compatible with the second parameter.</returns>
        public static bool IsCompatible(SemVersion version1, SemVersion version2)
        {
            // From major 1 upward, versions are compatible when the majors match. For example 2.1
            // and 2.9 are compatible, 2.x and 3.x are not.
            if (version1.Major >= 1 && version2.Major >= 1)
            {
                return version1.Major == version2.Major;
            }

            // Below 1.0 the minor must match as well. For example 0.3 and 0.3.7 are compatible,
            // while 0.3 and 0.4 are not, and neither is 0.x with 1.x.
            return version1.Major == 0 && version2.Major == 0 && version1.Minor == version2.Minor;
        }
    }
}

using System.Collections.Generic;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Semver;

namespace Ixdalin.Trs.WebApp.Host.Models
{
    /// <summary>
    /// A web app's manifest.json, e.g.
    /// { "webAppId": "demo", "webAppVersion": "1.0.0", "openfaceVersion": "1.0.0",
    ///   "hostInitialization": { "configurationManager": { "apiKey": "" } } }.
    /// </summary>
    public class WebAppManifest : IWebAppManifest
    {
        public string WebAppId { get; set; }

        public SemVersion WebAppVersion { get; set; }

        public SemVersion OpenfaceVersion { get; set; }

        /// <summary>
        /// Start parameters per host type.
        /// </summary>
        public Dictionary<string, HostInitializationParams> HostInitialization { get; set; } = new Dictionary<string, HostInitializationParams>();
    }

    /// <summary>
    /// The start parameters a web app asks its host for; each becomes a query parameter of its
    /// start URL.
    /// </summary>
    public class HostInitializationParams
    {
        [QueryParam("apiKey")]
        public string ApiKey { get; set; }
    }
}

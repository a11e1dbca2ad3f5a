/*
 * Extension-method form of WebAppManifestHelper.ConvertToQueryParamsDictionary, turning host
 * initialization parameters into names mapped to string arrays.
 */
using System.Collections.Generic;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Models;

namespace Ixdalin.Trs.WebApp.Host.Extensions
{
    internal static class HostInitializationParamsExtensions
    {
        public static IDictionary<string, string[]> ConvertToQueryParamsDictionary(this HostInitializationParams hostInitializationParams)
            => WebAppManifestHelper.ConvertToQueryParamsDictionary(hostInitializationParams);
    }
}

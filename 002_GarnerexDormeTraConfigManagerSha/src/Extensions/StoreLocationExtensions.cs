/*
 * Builds a lookup key from a store location and a store name, e.g. LocalMachine and My give
 * "LocalMachine_My".
 */
using System.Security.Cryptography.X509Certificates;

namespace Garnerex.DormeTra.ConfigManager.Shared.Extensions
{
    public static class StoreLocationExtensions
    {
        public static string GetTarget(this StoreLocation location, StoreName name)
        {
            return location + "_" + name;
        }
    }
}

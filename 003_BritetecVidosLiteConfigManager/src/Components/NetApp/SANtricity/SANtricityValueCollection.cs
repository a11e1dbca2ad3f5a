/*
 * Gathers JSON replies from the storage REST API into one typed snapshot of a storage array, then
 * turns that snapshot into an IESeriesIscsiStorageSystem. Add is called once per reply with the
 * request path template. It picks the target member by that path, reshapes the text to fit the
 * matching wrapper class, and stores the parsed result; the graph replies fill separate parts of
 * one shared Graph object. Once the replies are in, InitSAClasses hands everything to
 * ESeriesIscsiStorageSystemSA and sets Uptodate. The controller lookups depend on that step, and
 * Clear returns the collection to its empty state.
 */
using System;
using System.Text.Json;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp.SANtricity
{
    public class SANtricityValueCollection
    {
        /// <summary>
        /// Optional callback that receives every error message, without the log prefix, in addition
        /// to the log entry.
        /// </summary>
        public Action<string> error;
        /// <summary>
        /// Set only by InitSAClasses and reset by Clear; Add does not change it.
        /// </summary>
        public bool Uptodate { get; set; }
        public StorageSystem StorageSystem { get; set; }
        public SSControllers Controllers { get; set; }
        public SSDrives Drives { get; set; }
        public SSStoragePools StoragePools { get; set; }
        public SSVolumes Volumes { get; set; }
        /// <summary>
        /// Starts non-null, and Clear replaces it with a new instance, because the graph cases
        /// assign into its fields instead of replacing it.
        /// </summary>
        public SSGraph Graph { get; set; } = new SSGraph();

        public SSVolumeCandidates VolumeCandidates { get; set; }

        public IESeriesIscsiStorageSystem ESeriesIscsiStorageSystem { get; set; }

        public bool IsDualControllerSystem
        {
            get
            {
                // False until InitSAClasses has built the storage system, and false again after
                // Clear.
                if (ESeriesIscsiStorageSystem == null) return false;
                return ESeriesIscsiStorageSystem.IsDualControllerSystem;
            }
        }

        public bool SupportsMultipathing
        {
            get
            {
                if (ESeriesIscsiStorageSystem == null) return false;
                return ESeriesIscsiStorageSystem.SupportsMultipathing;
            }
        }

        public bool Add(string apiPathSuffix, string[] _params, string data)
        {
            // Null is turned into an empty string so the string calls below cannot fail on it. An
            // empty reply for a known path then fails to parse and returns false.
            if (String.IsNullOrEmpty(data))
            {
                data = "";
            }

            // Matching is on the exact path template string, including the {0} placeholder and the
            // encoded query. A path written any other way falls to the default case and is
            // accepted without being stored. Only JsonException is caught below, so other
            // exceptions reach the caller.
            switch (apiPathSuffix)
            {
                case "/storage-systems":
                    {
                        // The reply is a JSON array, and stripping the brackets leaves the object
                        // inside, which works for a one-element array. TrimStart and TrimEnd
                        // remove every leading '[' and trailing ']', not just one of each.
                        string dataFix = data.TrimStart('[')
                            .TrimEnd(']');

                        try
                        {
                            StorageSystem = JsonSerializer.Deserialize<StorageSystem>(dataFix);
                        }
                        catch (JsonException jex)
                        {
                            Log(LoggingCategory.Error, $"Error parsing StorageSystem json data: {jex.Message}. Data: {Utility.StringTools.GetStringPrefix(dataFix, 50, true)}");
                            return false;
                        }
                        return true;
                    }
                case "/storage-systems/{0}/controllers":
                    {
                        try
                        {
                            // A bare array cannot bind to SSControllers, so it is wrapped as an
                            // object whose key matches the property name; with default options
                            // that match is case-sensitive. For example, "[{...},{...}]" becomes a
                            // Controllers list with two entries. The drives, storage-pools and
                            // volumes cases below use the same wrapping.
                            Controllers = JsonSerializer.Deserialize<SSControllers>("{ \"Controllers\": " + data + "}");
                        }
                        catch (JsonException jex)
                        {
                            Log(LoggingCategory.Error, $"Error parsing Controllers json data: {jex.Message}. Data: {Utility.StringTools.GetStringPrefix(data, 50, true)}");
                            return false;
                        }
                        return true;
                    }
                case "/storage-systems/{0}/drives":
                    {
                        try
                        {
                            Drives = JsonSerializer.Deserialize<SSDrives>("{ \"Drives\": " + data + "}");
                        }
                        catch (JsonException jex)
                        {
                            Log(LoggingCategory.Error, $"Error parsing Drives json data: {jex.Message}. Data: {Utility.StringTools.GetStringPrefix(data, 50, true)}");
                            return false;
                        }
                        return true;
                    }
                case "/storage-systems/{0}/storage-pools":
                    {
                        try
                        {
                            StoragePools = JsonSerializer.Deserialize<SSStoragePools>("{ \"StoragePools\": " + data + "}");
                        }
                        catch (JsonException jex)
                        {
                            Log(LoggingCategory.Error, $"Error parsing StoragePools json data: {jex.Message}. Data: {Utility.StringTools.GetStringPrefix(data, 50, true)}");
                            return false;
                        }
                        return true;
                    }
                case "/storage-systems/{0}/volumes":
                    {
                        try
                        {
                            Volumes = JsonSerializer.Deserialize<SSVolumes>("{ \"Volumes\": " + data + "}");
                        }
                        catch (JsonException jex)
                        {
                            Log(LoggingCategory.Error, $"Error parsing Volumes json data: {jex.Message}. Data: {Utility.StringTools.GetStringPrefix(data, 50, true)}");
                            return false;
                        }
                        return true;
                    }
                case "/storage-systems/{0}/symbol/getVolumeCandidates":
                    {
                        try
                        {
                            // This reply is a single object, not an array, and it is placed under
                            // a VolumeCandidates key to bind to SSVolumeCandidatesR.
                            SSVolumeCandidatesR vc = JsonSerializer.Deserialize<SSVolumeCandidatesR>("{ \"VolumeCandidates\": " + data + "}");

                            // A parse with no VolumeCandidates object leaves it null; that is
                            // treated as a failed reply.
                            if (vc.VolumeCandidates == null)
                            {
                                Log(LoggingCategory.Error, $"Error parsing VolumeCandidates json data: no candidates. Data: {Utility.StringTools.GetStringPrefix(data, 50, true)}");
                                return false;
                            }
                            // Any return code other than "ok" is a failure. VolumeCandidates is
                            // then left as it was, so an earlier value is kept.
                            if (vc.VolumeCandidates.returnCode != "ok")
                            {
                                Log(LoggingCategory.Error, $"Error getting volume candidates: {vc.VolumeCandidates.returnCode}");
                                return false;
                            }
                            VolumeCandidates = vc.VolumeCandidates;


                        }
                        catch (JsonException jex)
                        {
                            Log(LoggingCategory.Error, $"Error parsing VolumeCandidates json data: {jex.Message}. Data: {Utility.StringTools.GetStringPrefix(data, 50, true)}");
                            return false;
                        }
                        return true;
                    }
                case "/storage-systems/{0}/graph/xpath-filter?query=%2Fsa":
                    {
                        // For example, "[{x}]" becomes { "sa": {x}}, so the single element lands
                        // in Graph.sa. An empty array "[]" trims to nothing, gives { "sa": } and
                        // fails to parse.
                        string dataFix = data.TrimStart('[').TrimEnd(']').Insert(0, "{ \"sa\": ") + "}";

                        try
                        {
                            var g1 = JsonSerializer.Deserialize<SSGraphSA>(dataFix);

                            // Only sa is replaced; the storage-pool bundle and volume groups from
                            // other graph replies stay in place.
                            Graph.sa = g1.sa;

                        }
                        catch (JsonException jex)
                        {
                            Log(LoggingCategory.Error, $"Error parsing GraphSA json data: {jex.Message}. Data: {Utility.StringTools.GetStringPrefix(dataFix, 50, true)}");
                            return false;
                        }
                        return true;
                    }
                case "/storage-systems/{0}/graph/xpath-filter?query=%2FstoragePoolBundle%2Ftarget":
                    {
                        // Unlike the sa case, the elements are re-wrapped in brackets to form the
                        // target list. For example, "[{a},{b}]" yields a two-element target list,
                        // and "[]" yields an empty list rather than an error.
                        string dataFix = data.TrimStart('[').TrimEnd(']').Insert(0, "{ \"storagePoolBundle\": { \"target\": [") + "] } }";

                        try
                        {
                            var gs = JsonSerializer.Deserialize<SSGraphStoragePoolBundleS>(dataFix);

                            // The bundle is created on first use, so the target and lunMapping
                            // replies may arrive in either order and each keeps the other's list.
                            if (Graph.storagePoolBundle == null)
                            {
                                Graph.storagePoolBundle = new SSGraphStoragePoolBundle();
                            }

                            Graph.storagePoolBundle.target = gs.storagePoolBundle.target;

                        }
                        catch (JsonException jex)
                        {
                            Log(LoggingCategory.Error, $"Error parsing storagePoolBundle/target json data: {jex.Message}. Data: {Utility.StringTools.GetStringPrefix(dataFix, 50, true)}");
                            return false;
                        }
                        return true;
                    }
                case "/storage-systems/{0}/graph/xpath-filter?query=%2FstoragePoolBundle%2FlunMapping":
                    {
                        // Reshaped the same way as the target case, and only lunMapping is
                        // replaced.
                        string dataFix = data.TrimStart('[').TrimEnd(']').Insert(0, "{ \"storagePoolBundle\": { \"lunMapping\": [") + "] } }";

                        try
                        {
                            var gs = JsonSerializer.Deserialize<SSGraphStoragePoolBundleS>(dataFix);

                            if (Graph.storagePoolBundle == null)
                            {
                                Graph.storagePoolBundle = new SSGraphStoragePoolBundle();
                            }

                            Graph.storagePoolBundle.lunMapping = gs.storagePoolBundle.lunMapping;

                        }
                        catch (JsonException jex)
                        {
                            Log(LoggingCategory.Error, $"Error parsing storagePoolBundle/lunMapping json data: {jex.Message}. Data: {Utility.StringTools.GetStringPrefix(dataFix, 50, true)}");
                            return false;
                        }
                        return true;
                    }
                case "/storage-systems/{0}/graph/xpath-filter?query=%2FvolumeGroup":
                    {
                        try
                        {
                            // Here the whole array, brackets included, becomes the volumeGroup
                            // value, and the result replaces any earlier Graph.volumeGroups.
                            var vg = JsonSerializer.Deserialize<SSVolumeGroups>("{ \"volumeGroup\": " + data + "}");
                            Graph.volumeGroups = vg;
                        }
                        catch (JsonException jex)
                        {
                            Log(LoggingCategory.Error, $"Error parsing GraphVolumeGroup json data: {jex.Message}. Data: {Utility.StringTools.GetStringPrefix(data, 50, true)}");
                            return false;
                        }
                        return true;
                    }

                default:  // If we don't know the type of data we don't cause an error
                    return true;
            }
        }

        public void InitSAClasses(string managementAddress)
        {
            // Passes each member as it stands, including any still null because its reply was
            // never added or failed to parse. Uptodate is set only after Init returns.
            ESeriesIscsiStorageSystem = new ESeriesIscsiStorageSystemSA();
            ((ESeriesIscsiStorageSystemSA)ESeriesIscsiStorageSystem).Init(managementAddress, StorageSystem, Controllers, Drives, Volumes, StoragePools, VolumeCandidates, Graph);
            Uptodate = true;
        }

        public void Clear()
        {
            // Resets to the state of a new instance, except that the error callback is kept.
            Uptodate = false;
            StorageSystem = null;
            Controllers = null;
            Drives = null;
            StoragePools = null;
            Volumes = null;
            VolumeCandidates = null;
            Graph = new SSGraph();
            ESeriesIscsiStorageSystem = null;
        }

        /// <summary>
        /// Returns the connected controller from the base class. There are two Controllers (A + B), one is connected to the system, the other is redundant.
        /// </summary>
        /// <returns></returns>
        public SSController GetCurrentController()
        {
            // Needs InitSAClasses to have run, because ESeriesIscsiStorageSystem is read without a
            // null check once controllers exist. Returns the first controller whose physical slot
            // equals the current slot, or null if none does.
            if (Controllers == null || Controllers.Controllers == null) return null;

            foreach (var c in Controllers.Controllers)
            {
                if (ESeriesIscsiStorageSystem.CurrentControllerSlot == c.physicalLocation.slot)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the second Controller from the base class. There are two Controllers (A + B), the none connected one is the alternate.
        /// </summary>
        /// <returns></returns>
        public SSController GetAlternateController()
        {
            if (Controllers == null || Controllers.Controllers == null) return null;

            // Same search as GetCurrentController, matched against AlternateControllerSlot.
            foreach (var c in Controllers.Controllers)
            {
                if (ESeriesIscsiStorageSystem.AlternateControllerSlot == c.physicalLocation.slot)
                {
                    return c;
                }
            }
            return null;
        }

        private void Log(LoggingCategory category, string message)
        {
            // Each message is written to the application log with a fixed prefix. Only Error
            // messages also go to the callback, and every message logged in this class is an
            // error.
            CmLog.Log(category, $"NetApp SANtricity: {message}");

            if (category == LoggingCategory.Error && error != null)
            {
                error(message);
            }
        }
    }
}

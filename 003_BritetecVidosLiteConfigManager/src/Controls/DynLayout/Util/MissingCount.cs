/*
 * Collects, per device, the distinct commands whose values were missing from the cache, sorted
 * into commands prefixed "rcpp:" and commands prefixed "bicom:", and counts every miss reported.
 * OnValueMissing is shaped as a handler for a device's cache-miss event. The Rcpp and Bicom
 * properties hand out snapshot copies built under the same lock that guards the writes, so callers
 * can iterate while misses keep arriving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util
{
    public class MissingCount
    {
        /// <summary>
        /// Counts every call to OnValueMissing, including duplicates and commands with neither
        /// prefix, so it can be above zero while both maps are empty.
        /// </summary>
        private int cacheMissingCount;
        public int CacheMissingCount { get { return cacheMissingCount; } }
        /// <summary>
        /// Copies both the map and each command list, so later misses do not change a snapshot
        /// already returned.
        /// </summary>
        public IReadOnlyDictionary<IDevice, List<string>> Rcpp
        {
            get
            {
                Dictionary<IDevice, List<string>> clone = new Dictionary<IDevice, List<string>>();
                lock (rcpp)
                {
                    foreach (KeyValuePair<IDevice, List<string>> kvp in rcpp)
                        clone.Add(kvp.Key, new List<string>(kvp.Value));
                }
                return clone;
            }
        }
        public IReadOnlyDictionary<IDevice, List<string>> Bicom
        {
            get
            {
                Dictionary<IDevice, List<string>> clone = new Dictionary<IDevice, List<string>>();
                lock (bicom)
                {
                    foreach (KeyValuePair<IDevice, List<string>> kvp in bicom)
                        clone.Add(kvp.Key, new List<string>(kvp.Value));
                }
                return clone;
            }
        }
        private Dictionary<IDevice, List<string>> rcpp = new Dictionary<IDevice, List<string>>();
        private Dictionary<IDevice, List<string>> bicom = new Dictionary<IDevice, List<string>>();
        /// <summary>
        /// Two misses for the same device and "rcpp:" command increment the counter twice but store
        /// the command once.
        /// </summary>
        public void OnValueMissing(IDevice d, string cmd)
        {
            cacheMissingCount++;
            if (cmd.StartsWith("rcpp:"))
            {
                lock (rcpp)
                {
                    List<string> deviceRcpp;
                    if (!rcpp.TryGetValue(d, out deviceRcpp))
                    {
                        deviceRcpp = new List<string>();
                        rcpp.Add(d, deviceRcpp);
                    }
                    if (!deviceRcpp.Contains(cmd))
                        deviceRcpp.Add(cmd);
                }
            }
            else if (cmd.StartsWith("bicom:"))
            {
                lock (bicom)
                {
                    List<string> deviceBicom;
                    if (!bicom.TryGetValue(d, out deviceBicom))
                    {
                        deviceBicom = new List<string>();
                        bicom.Add(d, deviceBicom);
                    }
                    if (!deviceBicom.Contains(cmd))
                        deviceBicom.Add(cmd);
                }
            }
        }
    }
}

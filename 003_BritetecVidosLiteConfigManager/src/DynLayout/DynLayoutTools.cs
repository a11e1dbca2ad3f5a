/*
 * Provides the static helpers that dynamic layout code uses to decide whether an element is shown.
 * They translate texts, evaluate attribute rules such as visible, visibleif, showif and hideif,
 * parse attribute strings and absolute positions, and resolve named placeholder values for the
 * selected devices. A placeholder lookup goes to the shared name-to-delegate map first and
 * otherwise to GetPlaceholderValueByReflection. The GPV_ methods and the availability checks work
 * out such values from device capabilities, firmware versions, settings and RCP+ device values,
 * and the GPV_ methods match the call shape that map entries are invoked with. The map is static
 * shared state: SetFilters, AddPlaceholderValues, RemovePlaceholderValues and Clear change it for
 * every later lookup, and exclude filters keep the delegates they replace in a backup map so the
 * next SetFilters call can restore them.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Windows.Forms;
using Britetec;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using IDevice = Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    using DevComponents.DotNetBar.Metro;
    using IPAddress = System.Net.IPAddress;

    /// <summary>
    /// DynLayoutTools.
    /// </summary>
    public partial class DynLayoutTools
    {
        /// <summary>
        /// Translates under the fixed "DynLayoutTools" context; the two-argument overload lets
        /// callers choose another context.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("DynLayoutTools", text);
        }

        public static string tr(string context, string text)
        {
            return Translator.Translate(context, text);
        }

        /// <summary>
        /// Set the exclude filter.
        /// </summary>
        /// <param name="filter">A string seperated by comas of placeholder values to exclude.</param>
        public static void SetFilters(string filter)
        {
            // Restoring first means the backup map only records delegates that were in place
            // before any filter. Without it, a second call would back up the substituted GPV_True
            // delegates, and the originals could not be brought back.
            ClearExcludeFilters();
            // A null or empty filter just leaves the map restored, with nothing excluded.
            if (!string.IsNullOrEmpty(filter))
            {
                SetExcludeFilter(filter);
            }
        }

        /// <summary>
        /// Undoes SetExcludeFilter. A null backup means the filter added the name, so the name is
        /// removed; otherwise the saved delegate is put back. Names no longer in the map, for
        /// example after Clear, are skipped and not re-added.
        /// </summary>
        private static void ClearExcludeFilters()
        {
            foreach (KeyValuePair<string, GetPlaceholderValueDelegate> backup in delegatesBackup)
            {
                if (m_getPlaceholderValue.ContainsKey(backup.Key))
                {
                    if (backup.Value == null)
                    {
                        m_getPlaceholderValue.Remove(backup.Key);
                    }
                    else
                    {
                        m_getPlaceholderValue[backup.Key] = backup.Value;
                    }
                }
            }
            // Emptying the backups after restoring keeps the next clear from restoring entries
            // that are already restored.
            delegatesBackup.Clear();
        }

        /// <summary>
        /// Each comma-separated name is lower-cased but not trimmed, so "a, b" gives "a" and " b".
        /// Each name is forced to GPV_True. The previous delegate, or null when the name was
        /// absent, goes into the backup map for ClearExcludeFilters.
        /// </summary>
        private static void SetExcludeFilter(string filter)
        {
            string[] filterArray = filter.ToLower().Split(',');
            foreach (string excludeAttribute in filterArray)
            {
                GetPlaceholderValueDelegate getPlaceholderValue = null;

                if (m_getPlaceholderValue.TryGetValue(excludeAttribute, out getPlaceholderValue))
                {
                    delegatesBackup.Add(excludeAttribute, getPlaceholderValue);
                    m_getPlaceholderValue[excludeAttribute] = GPV_True;
                }
                else
                {
                    delegatesBackup.Add(excludeAttribute, null);
                    m_getPlaceholderValue.Add(excludeAttribute, GPV_True);
                }
            }
        }

        /// <summary>
        /// Clear.
        /// </summary>
        public static void Clear ()
        {
            // Removes every entry, built-in ones included, and leaves the backups alone; a later
            // ClearExcludeFilters then finds none of those keys and restores nothing.
            m_getPlaceholderValue.Clear();
        }

        /// <summary>
        /// Add placeholder values
        /// </summary>
        /// <param name="val">Comma-separated list of attribute names.</param>
        public static void AddPlaceholderValues(string val)
        {
            // Parsed like the exclude filter: lower-cased, split on commas, not trimmed. For
            // example "Foo,bar" registers "foo" and "bar".
            string[] placeholderArray = val.ToLower().Split(',');
            foreach(string placeholder in placeholderArray)
            {
                // Existing entries keep their delegate; only unknown names are mapped to GPV_True.
                if (!m_getPlaceholderValue.ContainsKey(placeholder))
                {
                    m_getPlaceholderValue.Add(placeholder, DynLayoutTools.GPV_True);
                }
            }
        }

        /// <summary>
        /// Remove placeholder values
        /// </summary>
        /// <param name="val">Comma-separated list of attribute names.</param>
        public static void RemovePlaceholderValues(string val)
        {
            // Removes any matching entry, built-in delegates included. Lookups of that name then
            // fall back to reflection in GetPlaceholderValue. Names that are not present are
            // ignored.
            string[] placeholderArray = val.ToLower().Split(',');
            foreach (string placeholder in placeholderArray)
            {
                if (m_getPlaceholderValue.ContainsKey(placeholder))
                {
                    m_getPlaceholderValue.Remove(placeholder);
                }
            }
        }

        /// <summary>
        /// Hashtable.Add throws when two entries share a key, so a repeated key in the collection
        /// makes the whole parse fail.
        /// </summary>
        public static Hashtable ParseAttributes(StringCollection attributes)
        {
            Hashtable filterAttributes = new Hashtable();
            for (int i = 0; i < attributes.Count; i++)
            {
                int index = attributes[i].IndexOf('=');
                // Skips entries with no '=' (index -1) and entries that start with it, such as
                // "=5". Only the first '=' splits, so "a=b=c" gives key "a" and value "b=c".
                if (index > 0)
                {
                    // The key is the text before '='. For "abc=1" the key is "abc" and the value
                    // is "1".
                    filterAttributes.Add(attributes[i].Substring(0, index), attributes[i].Substring(index + 1));
                }
            }
            return filterAttributes;
        }

        /// <summary>
        /// Checks a WebApp from resource attributes.
        /// </summary>
        public static bool CheckWebApp (string webapp, Controls.IResourceView iResourceView)
        {
            // The web server host must exist and be running, and the app name must be registered
            // with it; either failure returns false before any license is checked.
            var wah = MainStartup.Options.WebAppHost.WebServer;
            bool isWebAppServiceRunning =
                wah != null &&
                wah.Status == WebServerStatus.Running;
            if (isWebAppServiceRunning == false)
            {
                return false;
            }
            if (wah.WebApps.TryGetValue(webapp, out SecureString webappEndpoint) == false)
            {
                return false;
            }
            // Only the analytics configuration app can pass; any other registered name ends at the
            // final false.
            if (webapp == WebAppAnalyticsConfiguration)
            {
                // This host option allows the app without checking licenses.
                if (MainStartup.Options.WebAppHost.AllowForAllCameras == true)
                {
                    return true;
                }
                // Not only one license must be available for all selected objects
                foreach (IDevice selectedDevice in iResourceView.Targets.Devices)
                {
                    bool baseLicenseAvailable = HasLicense(selectedDevice, Components.CBSLicensing.CBSLicensing.CBSLicenseType.IVA_Pro_Context);
                    bool tunnelLicenseAvailable = HasLicense(selectedDevice, Components.CBSLicensing.CBSLicensing.CBSLicenseType.IVA_Pro_Tunnel);
                    if (baseLicenseAvailable == false && tunnelLicenseAvailable == false)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public static bool Visible(Attributes attributes, Controls.IResourceView iResourceView)
        {
            // The Visible overloads narrow down to the ArrayList form, passing the view's target
            // devices.
            return Visible(attributes, iResourceView.Targets, iResourceView);
        }

        public static bool Visible(Attributes attributes, IIoTarget target, Controls.IResourceView iResourceView)
        {
            ArrayList list = target.Devices.ToArrayList();
            return Visible(attributes, list, iResourceView);
        }

        public static bool Visible(Attributes attributes, ArrayList devices, Controls.IResourceView iResourceView)
        {
            string attribute;
            // "visible" takes precedence. A parsable value is returned as is; an unparsable one
            // falls through to true, and because of the else, "visibleif" is not checked then.
            if (attributes.TryGetValue("visible", out attribute))
            {
                bool bStatus;
                if (bool.TryParse(attribute, out bStatus))
                    return bStatus;
            }
            else if (attributes.TryGetValue("visibleif", out attribute))
            {
                // Evaluated against the devices with no parent control. Any result other than the
                // string "0" counts as visible.
                FastExpressionProvider fastExpressionProvider = new FastExpressionProvider(devices, iResourceView, null);
                FastExpression xpr = new FastExpression(fastExpressionProvider);
                return (xpr.EvaluateSecure(attribute) != "0");
            }

            // An element with no visibility rule is visible.
            return true;
        }

        /// <summary>
        /// Parses the attributes of an absolute location to the location and the corresponding anchor style; e.g. "bottomleft 320 290"
        /// </summary>
        public static bool TryParseAbsoluteLocation (string alignstyle, out AnchorStyles anchor, out Point location)
        {
            // Both outputs are set before the try, so callers get empty values when false is
            // returned.
            location = Point.Empty;
            anchor = AnchorStyles.None;
            try
            {
                // Exactly three space-separated parts are needed; "topright 10 20" gives Top|Right
                // at (10, 20). Any other first word, "bottomleft" included, hits the default and
                // anchors top-left. Any exception, including one from a null input or from ToInt,
                // is swallowed and gives false.
                string[] alignStyles = alignstyle.Split(' ');
                if (alignStyles.Length == 3)
                {
                    switch (alignStyles[0])
                    {
                        case "topleft":
                        default:
                            anchor = AnchorStyles.Top | AnchorStyles.Left;
                            break;
                        case "topright":
                            anchor = AnchorStyles.Top | AnchorStyles.Right;
                            break;
                    }
                    location = new Point(ToInt(alignStyles[1]), ToInt(alignStyles[2]));
                    return true;
                }
            }
            catch { }
            return false;
        }

        public static bool Permitted(Attributes attributes, Controls.IResourceView iResourceView, IIoTarget iotarget, PermmitedLevels level)
        {
            // Stays empty unless showOnTargetMode is exactly "all" or "videoinputs"; any other
            // value is ignored.
            string showOnTargetMode = ""; // all videoinputs devices
            string showOnTargetModeValue;
            if (attributes.TryGetValue("showOnTargetMode", out showOnTargetModeValue))
            {
                if (showOnTargetModeValue.Equals("all") || showOnTargetModeValue.Equals("videoinputs"))
                {
                    showOnTargetMode = showOnTargetModeValue;
                }
            }

            // In device mode, only "videoinputs" blocks the element. In video input mode, unless
            // the mode is "all" or "videoinputs", the element needs a target attribute equal to
            // "videoinput" in any case. Other selection modes go straight to the device checks.
            switch (iotarget.SelectionMode)
            {
                case Britetec.VidosLite.ConfigManager.Controls.TargetMode.Devices:
                    if (showOnTargetMode.Length > 0 && !showOnTargetMode.Equals("all") && !showOnTargetMode.Equals("devices"))
                    {
                        return false;
                    }
                    break;
                case Britetec.VidosLite.ConfigManager.Controls.TargetMode.VideoInputs:
                    if (!showOnTargetMode.Equals("all") && !showOnTargetMode.Equals("videoinputs"))
                    {
                        if (!attributes.ContainsKey("target"))
                        {
                            return false;
                        }
                        if (!attributes["target"].Equals("videoinput", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return false;
                        }
                    }
                    break;
            }
            // After the target-mode gates, the showif and hideif rules are applied to the target's
            // devices.
            return Permitted(attributes, iotarget.Devices.ToArrayList(), iResourceView, level);
        }

        public static bool Permitted(Attributes attributes, Controls.IResourceView iResourceView, PermmitedLevels level)
        {
            return Permitted(attributes, iResourceView, iResourceView.Targets, level);
        }

        public static bool Permitted(Attributes attributes, Resources.Devices.IDevice device, Controls.IResourceView iResourceView)
        { 
            // A single-device check defaults to PermmitedLevels.Other.
            return Permitted(attributes, device, iResourceView, PermmitedLevels.Other);
        }

        public static bool Permitted(Attributes attributes, Resources.Devices.IDevice device, Controls.IResourceView iResourceView, PermmitedLevels level)
        {
            // Wraps the one device in a list so the list-based rules apply unchanged.
            ArrayList list = new ArrayList();
            list.Add(device);
            return Permitted(attributes, list, iResourceView, level);
        }

        public static bool Permitted(Attributes attributes, ArrayList devices, Controls.IResourceView iResourceView)
        { 
            return Permitted(attributes, devices, iResourceView, PermmitedLevels.Other);
        }

        public static bool Permitted(Attributes attributes, ArrayList devices, Controls.IResourceView iResourceView, PermmitedLevels level, IDynControl parentControl)
        {
            string attribute = "";
            if (attributes.TryGetValue("showif", out attribute))
            {
                // These keywords are checked before any expression is built: "expert" hides
                // outside expert mode, and "debug" always hides.
                if (attribute == "expert" && !Settings.Settings.ExpertMode)
                {
                    return false;
                }
                if (attribute == "debug")
                {
                    return false;
                }
            }
            FastExpressionProvider fastExpressionProvider = new FastExpressionProvider(devices, iResourceView, parentControl);
            FastExpression xpr = new FastExpression(fastExpressionProvider);

            // showif hides when its result is "0", and hideif hides when its result is anything
            // else. Both can be present, and either one alone can hide; for example, showif giving
            // "1" and hideif giving "0" leaves the element shown.
            if (attributes.TryGetValue("showif", out attribute))
            {
                string val = xpr.EvaluateSecure(attribute);
                if (val == "0")
                {
                    return false;
                }
            }
            if (attributes.TryGetValue("hideif", out attribute))
            {
                string val = xpr.EvaluateSecure(attribute);
                if (val != "0")
                {
                    return false;
                }
            }
            return true;
        }

        public static bool Permitted(Attributes attributes, ArrayList devices, Controls.IResourceView iResourceView, PermmitedLevels level)
        {
            // Passes no parent control to the expression provider.
            return Permitted(attributes, devices, iResourceView, level, null);
        }

        private static bool ReplaceFunctionIsFirmwareVersion(ArrayList devices, string _params)
        {
            // Backs an expression function with two arguments: an operator and a version. For
            // "&gt;=","1600", the quotes are stripped and the first argument is XML-unescaped to
            // ">=". The result is true as soon as any device's SWVersion matches, and false for an
            // empty list. Arguments past the second are ignored, and each list element is cast to
            // Device.
            var p = _params.Split(',');
            // Both arguments must be present and non-empty. Surrounding quotes are stripped, and
            // the first argument is also XML-unescaped, e.g. "&gt;=".
            if (p == null || p.Length < 2 || p[0].Length == 0||p[1].Length==0) return false; //if not parameters, return false
            p[0] = StringTools.ConvertFromXML(p[0].Trim('"'));
            p[1] = p[1].Trim('"');
            bool isFirmwareVersion = false;
            foreach (Device device in devices)
            {
                if (VersionTools.IsFirmwareVersion(device.SWVersion, p[0], p[1]))
                {
                    isFirmwareVersion = true;
                    break;
                }
            }
            return isFirmwareVersion;
        }

        /// <summary>
        /// Gets the placeholder value.
        /// </summary>
        /// <param name="devices">Selected device.</param>
        /// <param name="iResourceView">IResourceView</param>
        /// <param name="key">The attribute name.</param>
        /// <param name="val">The output value.</param>
        /// <returns><c>true</c> or <c>false</c></returns>
        public static bool GetPlaceholderValue(
            ArrayList devices, 
            Controls.IResourceView iResourceView, 
            string key, 
            ref string val)
        {
            // Map entries win over reflection. A mapped key always returns true and puts the
            // delegate's string in val; otherwise reflection's own result decides the return
            // value.
            if (m_getPlaceholderValue.ContainsKey(key) == false)
            {
                return GetPlaceholderValueByReflection(devices, iResourceView, key, ref val);
            }
            val = m_getPlaceholderValue[key].Invoke(devices, iResourceView, key);
            return true;
        }

        /// <summary>
        /// Gets the placeholder value.
        /// </summary>
        /// <param name="iResourceView">IResourceView</param>
        /// <param name="key">The attribute name.</param>
        /// <returns>The placeholder value.</returns>
        public static string GetPlaceholderValue(Controls.IResourceView iResourceView, string key)
        {
            // Unlike the ref overload, a failed lookup returns null instead of false.
            if (m_getPlaceholderValue.ContainsKey(key) == false)
            {
                string val = "";
                if (GetPlaceholderValueByReflection(iResourceView.Targets.Devices.ToArrayList(), iResourceView, key, ref val))
                {
                    if (val == null)
                        return null;
                    return val.ToString();
                }
                return null;
            }
            return m_getPlaceholderValue[key].Invoke(iResourceView.Targets.Devices.ToArrayList(), iResourceView, key);
        }

        /// <summary>
        /// Gets the placeholder value of devices.
        /// </summary>
        /// <param name="key">The attribute name.</param>
        /// <returns>The placeholder value.</returns>
        public static string GetPlaceholderValue(string key)
        {
            // Looks up with an empty device list and, through the next overload, a null view.
            return GetPlaceholderValue(new ArrayList(), key);
        }

        /// <summary>
        /// Gets the placeholder value of devices.
        /// </summary>
        /// <param name="key">The attribute name.</param>
        /// <returns>The placeholder value.</returns>
        public static string GetPlaceholderValue(ArrayList devices, string key)
        {
            // Delegates called here get a new ArrayList copied from the caller's list and a null
            // view; GPV_onecameraselected, for example, then returns "False".
            if (m_getPlaceholderValue.ContainsKey(key) == false)
            {
                string val = "";
                if(GetPlaceholderValueByReflection(new ArrayList(devices), null, key, ref val))
                {
                    if (val == null)
                        return null;
                    return val.ToString();
                }
                return null;
            }
            return m_getPlaceholderValue[key].Invoke(new ArrayList(devices), null, key);
        }

        /// <summary>
        /// Always "False", whatever the selection; GPV_updates_disabled and GPV_debug do the same.
        /// </summary>
        private static string GPV_gartevo (ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            return "False";
        }

        /// <summary>
        /// "True" only when the OEM name is exactly "rtec"; the comparison is case-sensitive.
        /// </summary>
        private static string GPV_rtec(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            if (string.IsNullOrEmpty(CommonDefs.OemName))
                return "False";
            if (CommonDefs.OemName != "rtec")
                return "False";
            return "True";
        }

        private static string GPV_expert(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // bool.ToString gives the capitalised "True"/"False" form that most of these delegates
            // return.
            return Settings.Settings.ExpertMode.ToString();
        }

        private static string GPV_updates_disabled(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            return "False";
        }

        private static string GPV_debug(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            return "False";
        }

        private static string GPV_TesterMode(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            return Settings.Settings.TesterMode.ToString();
        }

        private static string GPV_onedeviceselected(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // Exactly one device; zero or several give "False".
            if (devices.Count == 1)
                return "True";
            else
                return "False";
        }

        private static string GPV_multipledeviceselected(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // Two or more devices; this is never true together with onedeviceselected.
            if (devices.Count > 1)
                return "True";
            else
                return "False";
        }

        private static string GPV_onecameraselected(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // Counts the cameras of the view's targets, not the devices argument; a missing view
            // or targets gives "False".
            if (iResourceView == null || iResourceView.Targets == null)
                return "False";

            return (iResourceView.Targets.Cameras.Count() == 1).ToString();
        }

        private static string GPV_configmanager (ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            return CommonDefs.IsConfigManager.ToString();
        }

        private static string GPV_majorOS (ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            OperatingSystem os = Environment.OSVersion;
            // Only NT platforms report a version: 6.1 gives "6". Any other platform gives "0".
            if (os != null && os.Platform == PlatformID.Win32NT)
            {
                return os.Version.Major.ToString();

            }
            return "0";
        }

        private static string GPV_cluster_id(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // An empty selection gives "". Only RcppDevice entries feed the container, and when it
            // reports more than one value the result is also ""; otherwise it is the container's
            // string form.
            if (devices.Count == 0)
                return "";

      
            Collections.ValueContainer.UInt32ValueContainer cluster_id = new Collections.ValueContainer.UInt32ValueContainer();
            foreach (IDevice device in devices)
            {
                if (device is RcppDevice)
                    cluster_id.Value = (device as RcppDevice).ClusterID;
            }

            if (cluster_id.MultipleValue)
                return "";
            else  
                return cluster_id.String;
        }

        private static string GPV_cluster_id_0(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // These three report, as "True"/"False", IsClusterId's result for one fixed ID each.
            return IsClusterId(devices, 0).ToString();
        }

        private static string GPV_cluster_id_1(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            return IsClusterId(devices, 1).ToString();
        }

        private static string GPV_cluster_id_2(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            return IsClusterId(devices, 2).ToString();
        }

        /// <summary>
        /// Determines whether VCA is available.
        /// </summary>
        /// <param name="devices">All selected devices.</param>
        /// <param name="iResourceView">IResourceView</param>
        /// <param name="key">ID of placeholder value</param>
        /// <returns>
        ///   <c>true</c> if VCA is available; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsVCAAvailable(ArrayList devices, Controls.IResourceView iResourceView = null, string key = null)
        {
            // An empty selection counts as unavailable. Otherwise every device must pass, so one
            // failing device gives false.
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                if (IsVCAAvailable(device, iResourceView, key) == false)
                    return false;
            }
            return true;
        }

        public static bool IsVCAAvailable(IDevice device, Controls.IResourceView iResourceView, string key)
        {
            // The two dome types also need BiCom capabilities that report VCA. Every type, these
            // two included, must carry the VCA feature flag.
            if (device.Type == DeviceType.RcppAutodomeIpStarLight7000 || device.Type == DeviceType.RcppUltraAutodomeStarLight8000)
            {
                BiComDeviceProperties bcp;
                if (!device.Capabilities.TryGetBiCom(out bcp))
                {
                    return false;
                }
                else
                {
                    if (!bcp.IsVCAAvailable())
                    {
                        return false;
                    }
                }
            }
            return device.TypeInfo.FeatureSet.HasFlag(Resources.Devices.DeviceFeature.VCA);
        }

        public static bool IsAudioAvailable(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // An empty selection gives false. Each device needs at least one audio input or
            // output, so 0 inputs and 1 output passes.
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                if (device.Capabilities.AudioInputCount == 0 && device.Capabilities.AudioOutputCount == 0)
                    return false;
            }
            return true;
        }

        public static bool IsIpMatrixAvailable(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return false;
            }

            RcpPlusValue rcppValue = null;
            foreach (IDevice device in devices)
            {
                // The opcode depends on SWVersionInt: 1587 or higher reads STREAM_MUX_CONFIG, and
                // anything lower reads the deprecated opcode.
                if (device.SWVersionInt >= 1587)
                {
                    rcppValue = device.GetDeviceValue(RCPP.STREAM_MUX_CONFIG);
                }
                else
                {
                    rcppValue = device.GetDeviceValue(RCPP.STREAM_MUX_CONFIG_DEPRECATED);
                }
                byte[] rcppByteResponse = rcppValue.GetByteArray();
                // A null or empty reply from any device makes the whole selection fail.
                if (rcppByteResponse == null || rcppByteResponse.Length == 0)
                {
                    return false;
                }

                // Only the last byte of the reply is tested, and bit 0x20 must be set. A last byte
                // of 0x25 passes (0x25 & 0x20 = 0x20); 0x05 fails.
                byte smcVal = rcppByteResponse[rcppByteResponse.Length - 1];
                if ((smcVal & 0x20) != 0x20)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool DeviceIsOnline(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // An empty selection gives false. Every device must report StatusAvailable.
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                if (device.StatusAvailable == false)
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Expression 'vipx' checks for the VIPX device family.
        /// </summary>
        private static string GPV_vipx(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // The VIPX variants differ only in the extra number passed to RcppUtil.IsDeviceFamily;
            // this one passes none.
            return RcppUtil.IsDeviceFamily(devices, VersionTools.DeviceFamilyType.VIPX).ToString();
        }

        private static string GPV_vipx_v2(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            return RcppUtil.IsDeviceFamily(devices, VersionTools.DeviceFamilyType.VIPX, 512).ToString();
        }

        private static string GPV_vipx_v25(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            return RcppUtil.IsDeviceFamily(devices, VersionTools.DeviceFamilyType.VIPX, 592).ToString();
        }

        private static string GPV_vipx_v3(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            return RcppUtil.IsDeviceFamily(devices, VersionTools.DeviceFamilyType.VIPX, 768).ToString();
        }

        private static string GPV_vipx_v4(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            return RcppUtil.IsDeviceFamily(devices, VersionTools.DeviceFamilyType.VIPX, 1024).ToString();
        }

        private static string GPV_vrm_proxy(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // Reads the view's target devices rather than the devices argument, so it needs a
            // non-null view.
            return (DeviceTools.CommonPlatform(iResourceView.Targets.Devices) == DTPlatform.VRM_Proxy).ToString();
        }

        private static string GPV_vrm_version_be_v3(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // For storage manager configurations, the config server's device firmware is checked;
            // otherwise the lowest firmware of the selection is compared with VIPX_FW_VER_768.
            // Returns lowercase "true"/"false", not the bool.ToString forms.
            if (iResourceView.CurrentISystemConfig != null && iResourceView.CurrentISystemConfig.IsStorageManagerFamily)
            {
                ArrayList l = new ArrayList();
                l.Add((iResourceView.CurrentISystemConfig as SystemConfig.SystemConfigServer).Device);
                if (l.GetMinimalFirmwareVersion() < RcppUtil.VIPX_FW_VER_768)
                {
                    return "false";
                }
                return "true";
            }
            else
            {
                if (devices.GetMinimalFirmwareVersion() < RcppUtil.VIPX_FW_VER_768)
                {
                    return "false";
                }
                return "true";
            }
        }

        private static string GPV_vrm_version_be_v370(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // Same layout as the v3 check. The storage manager branch compares with
            // VIPX_FW_VER_768, and the selection branch compares with VIPX_FW_VER_880.
            if (iResourceView.CurrentISystemConfig != null && iResourceView.CurrentISystemConfig.IsStorageManagerFamily)
            {
                ArrayList l = new ArrayList();
                l.Add((iResourceView.CurrentISystemConfig as SystemConfig.SystemConfigServer).Device);
                if (l.GetMinimalFirmwareVersion() < RcppUtil.VIPX_FW_VER_768)
                {
                    return "false";
                }
                return "true";
            }
            else
            {
                if (devices.GetMinimalFirmwareVersion() < RcppUtil.VIPX_FW_VER_880)
                {
                    return "false";
                }
                return "true";
            }
        }

        private static string GPV_hasSDCard(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // Every device must report an SD entry, and a device without an RCP+ device class
            // fails at once. An empty selection returns "True".
            foreach (IDevice device in devices)
            {
                if (device.RcppDeviceClass == null)
                    return bool.FalseString;
                
                RcpPlusValue value = device.GetDeviceValue(RCPP.STORAGE_MAP);
                Boolean sdFound = false;

                byte[] rcppValue = value.GetByteArray();
                if (rcppValue != null)
                {
                    foreach (byte val in rcppValue)
                    {
                        // Zero bytes are skipped. Each other byte n becomes the flag 1 << n, so a
                        // byte of 3 becomes 8, and the flag is compared with the four SD members
                        // of StorageMap.
                        if (val == 0)
                            continue;

                        Controls.DynLayout.SpecialControls.StorageManagement.StorageList.StorageDescriptor.StorageMap valFlag = 
                            (Controls.DynLayout.SpecialControls.StorageManagement.StorageList.StorageDescriptor.StorageMap)(1 << val);

                        switch (valFlag)
                        {
                            case Controls.DynLayout.SpecialControls.StorageManagement.StorageList.StorageDescriptor.StorageMap.SD:
                            case Controls.DynLayout.SpecialControls.StorageManagement.StorageList.StorageDescriptor.StorageMap.SECOND_SD:
                            case Controls.DynLayout.SpecialControls.StorageManagement.StorageList.StorageDescriptor.StorageMap.SD_NOT_INSERTED:
                            case Controls.DynLayout.SpecialControls.StorageManagement.StorageList.StorageDescriptor.StorageMap.SECOND_SD_NOT_INSERTED:
                                sdFound = true;
                                break;
                        }
                        // The first SD match ends the scan of that device's map.
                        if (sdFound)
                            break;
                    }
                }
                if (sdFound == false)
                    return bool.FalseString;
            }
            return bool.TrueString;
        }

        /// <summary>
        /// Determines whether the selection contains thermal camera(s). 
        /// Used e.g. to check for supporting of the "Gas detection" page.
        /// </summary>
        private static string GPV_containsThermalCamera(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // "True" if any device carries the Thermal feature; an empty selection gives "False".
            foreach (IDevice device in devices)
            {
                if (device.TypeInfo.FeatureSet.HasFlag(Resources.Devices.DeviceFeature.Thermal))
                    return "True";
            }
            return "False";
        }

        public static string GPV_hideVcaPages (ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // Returns "True" to hide the VCA pages; a protected view always hides them.
            if (iResourceView.Protected)
                return bool.TrueString;
            IEnumerable<Resources.Devices.Camera> cameras = Cameras(iResourceView);
            Dictionary<Resources.Devices.Camera, Dictionary<OpCode,RcpPlusValue>> values = 
                new Dictionary<Resources.Devices.Camera, Dictionary<OpCode, RcpPlusValue>>();
            // The three RCP+ values of every camera's device are read into the cache before the
            // target-device check below can return.
            foreach (Resources.Devices.Camera camera in cameras)
            {
                if (!values.ContainsKey(camera))
                    values[camera] = new Dictionary<OpCode, RcpPlusValue>();
                values[camera].Add (RCPP.SERIAL_TO_TUNNEL_DECODER_USED, camera.Device.GetDeviceValue(RCPP.SERIAL_TO_TUNNEL_DECODER_USED));
                values[camera].Add (RCPP.IVA_PACK_PRESENT             , camera.Device.GetDeviceValue(RCPP.IVA_PACK_PRESENT             ));
                values[camera].Add (RCPP.VCA_CLASSIFICATION_MODE_AVAIL , camera.Device.GetDeviceValue(RCPP.VCA_CLASSIFICATION_MODE_AVAIL ));
            }
            // An available LPR pack on any target device hides the pages without looking at the
            // cameras.
            if (iResourceView.Targets.Devices != null)
            {
                foreach (IDevice d in iResourceView.Targets.Devices)
                {
                    ConfDeviceCapabilities cdc;
                    if (d.Capabilities.TryGetRcpp(out cdc))
                        if (cdc.IVAPackList.LPRPackAvailable)
                            return true.ToString();
                }
            }

            // Collects each camera's supported classification modes; the MultipleValue check after
            // the loop tells whether the cameras disagree.
            Collections.ValueContainer.ByteValueContainer cm = new Collections.ValueContainer.ByteValueContainer();
            foreach (Resources.Devices.Camera camera in cameras)
            {
                Dictionary<OpCode, RcpPlusValue> cachedValues;
                RcpPlusValue tunnelDecoderUsed;
                RcpPlusValue ivaPackPresent;
                RcpPlusValue classificationModes;
 
                if (values.TryGetValue(camera, out cachedValues) && 
                    cachedValues.TryGetValue(RCPP.SERIAL_TO_TUNNEL_DECODER_USED, out tunnelDecoderUsed) &&
                    cachedValues.TryGetValue(RCPP.IVA_PACK_PRESENT, out ivaPackPresent) &&
                    cachedValues.TryGetValue(RCPP.VCA_CLASSIFICATION_MODE_AVAIL, out classificationModes))
                {
                    object outObj;
                    tunnelDecoderUsed.TryGetValue((ushort)camera.ID, out outObj);
                    object outObj2;
                    ivaPackPresent.TryGetValue(0, out outObj2);
                    object outObj3;
                    // Modes are read only when the value holds an entry for this camera's ID.
                    if (classificationModes.TryGetValue((ushort)camera.ID, out outObj3))
                    {
                        byte supportedModes = (byte)classificationModes.GetInt((ushort)camera.ID);
                        bool inPTZVCD;
                        ConfDeviceCapabilities cdc;
                        inPTZVCD = camera.Device.Capabilities.TryGetRcpp(out cdc) &&
                                      cdc.IsPTZInVCD;
                        // A zero mode byte is replaced by 0xFC when the device firmware is at
                        // least VIPX_FW_VER_1600 and its RCP+ capabilities report PTZ in VCD.
                        if (supportedModes == 0 && RcppUtil.IsDeviceFirmwareVersion(camera.Device, ">=", RcppUtil.VIPX_FW_VER_1600) && inPTZVCD)
                            supportedModes = 0xFC;
                        cm.Value = supportedModes;
                    }
                    // An IVA pack present at index 0, together with a tunnel decoder value of 0
                    // for this camera, hides the pages at once.
                    if (ivaPackPresent.GetBool(0) && tunnelDecoderUsed.GetInt((ushort)camera.ID) == 0)
                        return true.ToString();
                }
            }
            // Pages are hidden when the cameras' modes differ or when the collected value is 0 or
            // 253; two cameras that both report 0xFC give "False".
            if (cm.MultipleValue || cm.Value == 0 || cm.Value == 253)
            {
                // forcibly hide the pages
                return true.ToString();
            }
            return false.ToString();            
        }

        public static string GPV_supportReferenceOrientation(ArrayList devices, Controls.IResourceView iResourceView, string key)
        {
            // The lowest firmware of the devices must reach VIPX_FW_VER_1888 before any camera is
            // looked at.
            string orientation = devices.GetMinimalFirmwareVersion() >= RcppUtil.VIPX_FW_VER_1888 ? bool.TrueString : bool.FalseString;

            if (orientation == bool.FalseString)
                return false.ToString();

            Collections.ValueContainer.ByteValueContainer cm = new Collections.ValueContainer.ByteValueContainer();
            // Every camera of the view must have RCP+ capabilities that support reference
            // orientation; with no cameras the result is "True".
            foreach (Resources.Devices.Camera camera in DynLayoutTools.Cameras(iResourceView))
            {
                ConfDeviceCapabilities cdc;
                if (!camera.Device.Capabilities.TryGetRcpp(out cdc))
                    return false.ToString();
                if (!cdc.SupportReferenceOrientation)
                    return false.ToString();
            }
            return true.ToString();
        }
    }
}

/*
 * Opens the devices named on the command line and selects them in the device view. RestoreFromUrl
 * parses each URL and takes its "line" query parameter off as a camera number, leaving the rest of
 * the suffix on the URL. It then clears the device tree, makes sure the root config is a
 * FixedRootSystemConfig and groups camera numbers by device ID. It hands the rest to
 * LoadInitialValuesAsync on a thread-pool task and returns at once. That task creates one
 * RcppDevice per distinct ID and waits until each has reported its initial values. It then builds
 * an IoTarget, adds the devices to the config, sets the tab page filter and selects the target on
 * the UI thread.
 */
using DevComponents.AdvTree;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources.Iscsi;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.WebAppsHost;
using Britetec.VidosLite.ConfigManager.Controls;


namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class ExternalResource
    {
        /// <summary>
        /// Page IDs accepted in options.Page; pageMap turns them into absolute CIDs for the tab
        /// page filter.
        /// </summary>
        internal const string VCA_PAGE_ID = "vca";
        internal const string CALIBRATION_PAGE_ID = "calibration";
        internal const string IVA_PRO_CONTEXT_PAGE_ID = "ivaprocontext";

        /// <summary>
        /// Page-IDs to absoluteCIDs. 
        /// </summary>
        private static Dictionary<string, string> pageMap = new Dictionary<string, string>
        {
            { ExternalResource.VCA_PAGE_ID, "/Main_Operation" },
            { ExternalResource.CALIBRATION_PAGE_ID, "/Camera_Calibration" },
            { ExternalResource.IVA_PRO_CONTEXT_PAGE_ID, "/Analytics/IQSIGHTAnalytics" },
        };

        /// <summary>
        /// Returns the mapped CID for a known ID, otherwise the ID itself, with a leading slash in
        /// both cases. Example: "vca" gives "/Main_Operation", and "Foo/Bar" gives "/Foo/Bar".
        /// </summary>
        private static string GetPageAbsoluteCID(string pageID)
        {
            string ret = "";
            // A failed TryGetValue sets ret to null, so the fallback to the raw ID is required
            // before StartsWith is called.
            if (!pageMap.TryGetValue(pageID, out ret))
            {
                ret = pageID;
            }

            if (!ret.StartsWith("/"))
            {
                ret = "/" + ret;
            }

            return ret;
        }

        public static bool RestoreFromUrl(CommandLineOptions options)
        {
            List<Url> urls = new List<Url>();
            
            if(options.Devices != null)
            {
                urls.AddRange(options.Devices.Select(url => new Url(url)));
            }

            // With no device URLs nothing in the UI or config is touched and false is returned.
            if (urls.Count() == 0)
            {
                return false;
            }

            FormsSystemDeviceResourceView deviceResourceView = GlobalState.Instance.MainViewResource.GetSelectedIResourceView() as FormsSystemDeviceResourceView;
            if (deviceResourceView != null)
            {
                // Any assignment to TreeUnplugged queues a clear of the visible tree, so stale
                // entries go before the new devices arrive.
                deviceResourceView.TreeUnplugged = true;
            }

            FixedRootSystemConfig config = SystemConfigCollection.RootSystemConfig as FixedRootSystemConfig;
            if (config == null)
            {
                config = new FixedRootSystemConfig();
                // If the current root config is of another type, a fresh FixedRootSystemConfig
                // replaces it and is connected; the devices are added to it only after loading.
                SystemConfigCollection.ReplaceRootServerAndConnect(config, true);
            }

            Dictionary<string, List<int>> selection = new Dictionary<string, List<int>>();
            List<Url> cleanUrls = new List<Url>();
            foreach (Url url in urls)
            {
                if (url != null)
                {
                    NameValueCollection parameters = null;
                    String suffix = url.Suffix;

                    // parse parameters.
                    if (!String.IsNullOrEmpty(url.Suffix))
                    {
                        // Example: suffix "/page?line=2&x=1" splits into suffix "/page" and
                        // parameters line=2, x=1.
                        int i = url.Suffix.IndexOf('?');
                        if (i >= 0)
                        {
                            string parametersStr = url.Suffix.Substring(i + 1);
                            parameters = HttpUtility.ParseQueryString(parametersStr);
                            suffix = url.Suffix.Substring(0, i);
                        }
                    }

                    int cameraID = 0;
                    if (parameters != null && parameters["line"] != null)
                    {
                        // A value that does not parse leaves cameraID at 0, which is treated later
                        // as "whole device, no camera".
                        Int32.TryParse(parameters["line"], out cameraID);
                        parameters.Remove("line");

                        if (parameters.Count > 0)
                        {
                            // The parameters left over are re-encoded, so the example above ends
                            // as "/page?x=1" with cameraID 2.
                            suffix = suffix+"?"+parameters.ToString();
                        }
                    }

                    url.Suffix = suffix;

                    cleanUrls.Add(url);

                    if (!selection.ContainsKey(url.ID))
                    {
                        selection[url.ID] = new List<int>();
                    }
                    selection[url.ID].Add(cameraID);
                    // Camera numbers are merged per ID without duplicates. Example: two URLs for
                    // the same ID with line=1 and line=3 give [1, 3].
                    selection[url.ID] = selection[url.ID].Distinct().ToList();

                }
            }

            if (cleanUrls.Count == 0)
            {
                return false;
            }

            // Fire-and-forget: true is returned before any device has loaded, and the rest
            // finishes later on a pool thread.
            Task.Run(async () => {
                await LoadInitialValuesAsync(options.Page, selection, cleanUrls, config);
            });

            return true;
        }

        private static async Task LoadInitialValuesAsync(string selectedPage, Dictionary<string, List<int>> selection, List<Url> cleanUrls, FixedRootSystemConfig config)
        {
            Dictionary<string, IDevice> devices = new Dictionary<string, IDevice>();
            Dictionary<IDevice, TaskCompletionSource<bool>> deviceTasks = new Dictionary<IDevice, TaskCompletionSource<bool>>();

            // unsubscribe method for awaiting initial values
            Device.InitialValuesReceivedEvent onInitialValuesReceived = null;
            // The handler detaches itself, so each device completes its TaskCompletionSource at
            // most once; TrySetResult ignores any repeat.
            onInitialValuesReceived = (d, success) => {
                d.initialValuesReceived -= onInitialValuesReceived;
                if (deviceTasks.TryGetValue(d, out var tcs))
                {
                    tcs.TrySetResult(success);
                }
            };

            IoTarget target = new IoTarget();
            target.SelectionMode = TargetMode.Devices;

            foreach (Url url in cleanUrls)
            {
                if (devices.ContainsKey(url.ID))
                {
                    continue;
                }

                RcppDevice device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, url.IpAddress, url);
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                deviceTasks[device] = tcs;

                device.initialValuesReceived += onInitialValuesReceived;
                // The TaskCompletionSource is stored and the handler attached before loading
                // starts, so an early event still finds its entry.
                device.LoadInitialValues(LoadInitialValuesMode.All);

                // Each ID is added once; further addresses for the same device are skipped above.
                // The selection map is already merged by ID, but the address list is not.
                devices.Add(url.ID, device);
            }

            if (deviceTasks.Count > 0)
            {
                // Continues only after every created device has raised initialValuesReceived,
                // whether it succeeded or not.
                await Task.WhenAll(deviceTasks.Values.Select(tcs => tcs.Task));
            }

            HashSet<string> targetedIDs = new HashSet<string>();
            foreach (Url url in cleanUrls)
            {
                // Selection is already merged by ID, so only the first URL of each ID is used
                // here.
                if (!targetedIDs.Add(url.ID))
                {
                    continue;
                }

                IDevice device;
                List<int> cameras;
                if (devices.TryGetValue(url.ID, out device) &&
                    selection.TryGetValue(url.ID, out cameras))
                {
                    target.AddDevice(device);

                    // An empty list or just [0] selects the whole device. Example: [0, 2] goes to
                    // the camera loop, where 0 is looked up like any other number.
                    if (cameras.Count == 0 || (cameras.Count == 1 && cameras.FirstOrDefault() == 0))
                    {
                        target.Update();
                        continue;
                    }
                    else
                    {
                        foreach (int cameraID in cameras)
                        {
                            ISubDevice item;
                            // Numbers with no matching camera are skipped, leaving the device in
                            // the target without that input.
                            if (device.Camera.TryGetValue(cameraID, out item))
                            {
                                target.AddCamera(item);
                                // Once any camera is added, the whole target switches to
                                // video-input mode, including devices added afterwards.
                                target.SelectionMode = TargetMode.VideoInputs;
                            }
                        }
                    }
                }

            }

            config.AddDevices(devices.Values.ToList());

            FormsSystemDeviceResourceView systemView = GlobalState.Instance.MainViewResource.GetSelectedIResourceView() as FormsSystemDeviceResourceView;

            // If the selected view is not the system device view, the devices are still added to
            // the config, but nothing is selected.
            if (systemView == null)
            {
                return;
            }

            if (!String.IsNullOrEmpty(selectedPage))
            {
                string absoluteCID = GetPageAbsoluteCID(selectedPage);
                if (!absoluteCID.StartsWith("/"))
                {
                    absoluteCID = "/" + absoluteCID;
                }

                // PageFilter is static, so the filter applies to the tab control globally, not
                // just to this selection.
                LogicDynTabControl.PageFilter = absoluteCID;
            }

            // Selection touches controls, so it is queued on the device manager's synchronizing
            // object instead of running on this pool thread.
            DeviceManager.SynchronizingObject.BeginInvoke(new Action(() => 
            {
                systemView.Select(target, config.ID, true);
                
            }));
        }
    }
}

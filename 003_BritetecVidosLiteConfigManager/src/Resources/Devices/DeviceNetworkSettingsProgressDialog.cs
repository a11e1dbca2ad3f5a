/*
 * Runs a progress dialog that applies a prepared network-settings task to each listed device and
 * shows every device's current and target IP address and status in a tree. The constructor pairs
 * each tree node with its task, widens ONVIF unicast discovery to the given scan range, and starts
 * an RCP+ network scan that repeats every 30 seconds. The base dialog then calls CreateTask for
 * each node, up to 50 at a time, once the window handle exists. Closing the dialog stops the
 * rescans, clears the extended scan range and reloads the main forms view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevComponents.AdvTree;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Utility.Comparer;
using System.Timers;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class DeviceNetworkSettingsProgressDialog : HttpTransferDialog
    {
        /// <summary>
        /// Tasks keyed by device; its keys are the devices the dialog lists.
        /// </summary>
        Dictionary<IDevice, DeviceNetworkSettingsDialog.TaskInfo> m_tasks;
        /// <summary>
        /// Error text shown for a node with no task: the default message of a new
        /// ArgumentNullException.
        /// </summary>
        static string NotFoundMessage = new System.ArgumentNullException().Message;


        static string tr(string text)
        {
                return Translator.Translate("DeviceNetworkSettingsProgressDialog", text);
        }

        public override string ModeName
        {
            get { return tr("IP addresses assignment"); }
        }
        protected override string RunningMessage
        {
            get
            {
                return tr("IP addresses assignment in progress.") + "\n" +
                       tr("If you abort the upload device(s) will stand in inconsistent state.") + "\n\n" +
                       tr("Do you want to abort the IP addresses assignment?");
            }
        }

        /// <summary>
        /// Builds the column list once and caches it in m_headers. The IP columns get their own
        /// headers whose comparers take column indexes 2 and 3, matching their positions in the
        /// list; sorting on them is still switched off.
        /// </summary>
        protected override List<Header> Headers
        {
            get
            {
                if (m_headers != null)
                    return m_headers;

                m_headers = new List<Header>();
                AdvTreeColumnHeader ipHeader = new AdvTreeColumnHeader();
                ipHeader.SortingEnabled = false;
                ipHeader.SortComparer = new IpAddressAdvTreeComparer(ipHeader, 2); 
                AdvTreeColumnHeader ipTargetHeader = new AdvTreeColumnHeader();
                ipTargetHeader.SortingEnabled = false;
                ipTargetHeader.SortComparer = new IpAddressAdvTreeComparer(ipTargetHeader, 3);

                m_headers.Add(new Header(DBProperty.Name, tr("Name"), 225, false, GetHeader(0)));
                m_headers.Add(new Header(DBProperty.MacAddress, tr("MAC address"), 110, false, GetHeader(1)));
                m_headers.Add(new Header(TreeViewCol.IpAddress, tr("Current IP address"), 200, true, ipHeader));
                m_headers.Add(new Header(TreeViewCol.IpAddressTarget, tr("Target IP address"), 200, true, ipTargetHeader));
                m_headers.Add(new Header(TreeViewCol.Status, tr("Status"), 205, false, GetHeader(4)));
                return m_headers;
            }
        }

        /// <summary>
        /// Interval in milliseconds, so the RCP+ scan repeats every 30 seconds while the dialog is
        /// open.
        /// </summary>
        System.Timers.Timer m_scanTimer = new System.Timers.Timer(30000);

        public DeviceNetworkSettingsProgressDialog(Dictionary<IDevice, DeviceNetworkSettingsDialog.TaskInfo> tasks, OnvifDiscoveryUnicast.ScanRange scanRange)
            : base(tasks.Keys.ToList())
        {
            m_scanTimer.Elapsed += OnTimer;
            m_scanTimer.Start();
            NetworkScanRcpPlusDevices.Scan();
            OnvifDiscoveryUnicast.Instance.ExtendedScanRange = scanRange;
            m_tasks = tasks;
            Text = tr("Network settings");

            foreach (var deviceNode in m_treeView.DeviceNodes)
            {
                var oldIp = tr("Unknown");
                var ip = tr("Unknown");
                DeviceNetworkSettingsDialog.TaskInfo t;
                // A node whose device has no task keeps both IP texts as "Unknown" and is marked
                // with an error.
                if (m_tasks.TryGetValue(deviceNode.Device, out t))
                {
                    oldIp = t.OldIP;
                    ip = t.IP;
                    // Links the task to its node and this dialog.
                    t.SetParent(deviceNode, this);
                    deviceNode.SetColumnValue(TreeViewCol.IpAddress, oldIp);
                    deviceNode.SetColumnValue(TreeViewCol.IpAddressTarget, ip);
                }
                else
                {
                    SetError(deviceNode, NotFoundMessage, null);
                }
            }

            m_taskstoRunAtOnce = 50;
            BrowseType = BrowseType.None;
            m_closeOnDone = false;
            // Starts the run only once the window handle exists.
            HandleCreated += DeviceNetworkSettingsProgressDialog_HandleCreated;
            m_suspendNetworkScan = false;
        }

        /// <summary>
        /// Raised by System.Timers.Timer, so with no synchronizing object it runs on a thread-pool
        /// thread, not the UI thread.
        /// </summary>
        private void OnTimer(object sender, ElapsedEventArgs e)
        {
            NetworkScanRcpPlusDevices.Scan();
        }

        /// <summary>
        /// Detaches and disables the timer first, so no rescan fires after the dialog closes.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            m_scanTimer.Elapsed -= OnTimer;
            m_scanTimer.Enabled = false;
            OnvifDiscoveryUnicast.Instance.ExtendedScanRange = null;
            // The main forms view is reloaded, if one exists, after the assignment run ends.
            IFormsResourceView wiew = GlobalState.Instance.MainViewResource.GetFormsIResourceView();
            if (wiew != null)
            {
                wiew.Reload();
            }
            base.OnClosed(e);
        }

        protected override void CreateTask(DeviceNode deviceNode)
        {
            SetStatus(deviceNode, DeviceNode.StatusEn.Dequeued);

            DeviceNetworkSettingsDialog.TaskInfo localTask;
            // A task that is present but null is handled the same way as a missing one.
            if (m_tasks.TryGetValue(deviceNode.Device, out localTask) && localTask != null)
            {
                localTask.Start();
            }
            else
                SetError(deviceNode, NotFoundMessage, null);
        }

        void DeviceNetworkSettingsProgressDialog_HandleCreated(object sender, EventArgs e)
        {
            // Unsubscribes before starting, so the run cannot start again if the handle is created
            // again.
            HandleCreated -= DeviceNetworkSettingsProgressDialog_HandleCreated;
            OnStart(this, new EventArgs());
        }
    }
}

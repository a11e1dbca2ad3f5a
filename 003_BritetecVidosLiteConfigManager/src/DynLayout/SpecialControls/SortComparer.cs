using DevComponents.AdvTree;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Utility;


namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Represents a log level comparer used for comparing log levels between two DBTreeListViewNode objects.
    /// </summary>
    public class LogLevelComparer : IComparer
    {
        private DevComponents.AdvTree.ColumnHeader m_columnHeader;
        private int m_col;

        public LogLevelComparer(DevComponents.AdvTree.ColumnHeader columnHeader, int col)
        {
            this.m_columnHeader = columnHeader;
            this.m_col = col;
        }

        /// <summary>
        /// Rows are ordered by their status icon index only; a descending header flips the sign of
        /// the result. A null on either side compares as equal, so such rows keep no defined place
        /// in the order.
        /// </summary>
        public int Compare(object x, object y)
        {
            int direction = m_columnHeader.SortDirection == DevComponents.AdvTree.eSortDirection.Ascending ? 1 : -1;
            if (x == null || y == null)
            {
                return 0;
            }
            // A row that is not a DBTreeListViewNode keeps -1, so in ascending order it sorts
            // before every node that has an image.
            var leftImageIndex = -1;
            var rightImageIndex = -1;

            if (x is DBTreeListViewNode leftRow)
            {
                leftImageIndex = leftRow.ImageIndex;
            }
            if (y is DBTreeListViewNode rightRow)
            {
                rightImageIndex = rightRow.ImageIndex;
            }
            return direction * leftImageIndex.CompareTo(rightImageIndex);
        }
    }

  

    /// <summary>
    /// Gets and sets the monitor order of the decoder video outputs
    /// </summary>
    public class CmMonitorSwapping : DynControlManager<object>
    {
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // The slave flag is cleared and the change is recorded on this manager, which is saved
            // as a whole.
            iDynControl.IsValueChanged = false;
            IsValueChanged = true;
            CmTarget t = ControlManagerTools.Parse(iDynControl);
            switch (t.Name)
            {
                case CIDs.Monitor:
                    // The control value is the monitor number picked for output t.Index.
                    SwapMonitor(t.Index, GuardedConvert.ToInt32(iDynControl.ValueString));
                    break;
                default:
                    // Do nothing here other mandatory attributes
                    break;
            }
        }
        /// <summary>
        /// CIDs of this Class
        /// </summary>
        public class CIDs
        {
            public const string Output = "Output";
            public const string Monitor = "Monitor";
        }
        protected static ClassInfo m_classInfo;
        /// <summary>
        /// Provides information about the class.
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }
        /// <summary>
        /// Creates a dynamic control based on the specified attributes.
        /// </summary>
        /// <param name="a">The attributes used to create the control.</param>
        /// <returns>An instance of the dynamic control.</returns>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmMonitorSwapping();
        }
        /// <summary>
        /// Creates a new instance of the CmMonitorSwapping class.
        /// </summary>
        /// <returns>A new instance of the CmMonitorSwapping class.</returns>
        public static IDynControl CreateDynControlParams()
        {
            return new CmMonitorSwapping();
        }
        /// <summary>
        /// Returns information about the class "CmMonitorSwapping".
        /// </summary>
        /// <returns>The class information.</returns>
        public static ClassInfo GetClassInfo()
        {
            // The class info is created once and shared by all instances.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("CmMonitorSwapping");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }
        /// <summary>
        /// Loads the monitor order from the device via a value forwarder.
        /// </summary>
        public override void LoadValues()
        {

            // Check if the Devices are not null
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
            {
                return;
            }

            // Perform loading operations
            Reset();
            BeginLoad();

            m_device = Info.IDynParentControl.IResourceView.Targets.Devices.FirstOrDefault();
            if (m_device == null)
            {
                EndLoad();
                return;
            }

            // The monitor count comes from the device type, not from the device answer; both the
            // GUI rows and the saved array use this count.
            m_deviceValueCollection.MonitorCount = DynLayoutTools.MaxDecoderVideoOutputCount(m_device.Type);

            var l = new List<Resources.Devices.ForwarderValue>()
            {
                new Resources.Devices.ForwarderValue(RcpPlus.OpCode.T_VIPX_MONITOR_ORDER_IN_DEC, 0, 1, 5000, 0)
            };
            new Resources.Devices.ValueForwarderLoadTask(this, m_device, l, ValueForwarderDoneRead);
            EndLoad();
        }
        private Resources.Devices.IDevice m_device;
        /// <summary>
        /// Saves the values to the device.
        /// </summary>
        public override void SaveValues()
        {

            // Perform save operations
            BeginSave();

            // Byte i-1 carries the monitor chosen for output i, so the array is one-based output
            // order packed from index zero. With three outputs showing 2, 1, 3 the device receives
            // {2, 1, 3}.
            var monitorOrder = new byte[m_deviceValueCollection.MonitorCount];

            for (int i = 1; i <= m_deviceValueCollection.MonitorCount; i++)
            {
                monitorOrder[i - 1] = GuardedConvert.ToByte(GetSlave(ControlManagerTools.ComposeTarget(i.ToString(), CIDs.Monitor)).ValueString);
            }        

            // Counts the outstanding write request before it is sent.
            m_requestCount++;

            m_device.WriteDeviceValue(RcpPlus.OpCode.T_VIPX_MONITOR_ORDER_IN_CMD, (ushort)0, monitorOrder, GetValueOptions());

            EndSave();
        }
        /// <summary>
        /// Resets the control and clears all relevant data.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_deviceValueCollection.Clear();
        }
        /// <summary>
        /// Adds a value to the device value collection.
        /// </summary>
        /// <param name="id">The target name.</param>
        /// <param name="val">The value to be added.</param>
        /// <param name="vo">The value options.</param>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            // Values without device options, a tag or a value are dropped without being counted.
            if (vo == null || vo.Device == null || vo.Tag == null || val == null)
            {
                return;
            }

            var dvc = m_deviceValueCollection.CreateAddValueCollection(vo.Device);
            ReceivedCount++;

            CheckReceiveStatus();
        }
        /// <summary>
        /// Handles the values read by the value forwarder and reports receive errors.
        /// </summary>
        void ValueForwarderDoneRead(Resources.Devices.IDevice device, Resources.Devices.ValueForwarderEventArgs args)
        {
            // A frozen control ignores late forwarder answers.
            if (State == ControlState.Freeze)
            {
                return;
            }

            AddErrorMessages(args);
            ReceivedCount++;

            // The load requests a single forwarder value, so only the first answer is processed;
            // later answers are counted but ignored.
            if (ReceivedCount == 1)
            {
                bool hasError = false;
                foreach (var value in args.Values)
                {
                    // Any receive error leaves the controls unfilled and shows the error on the
                    // parent group instead.
                    if (value.Value.RcpPlusValueStatus.ReceiveError > 0)
                    {
                        ReadWriteError = true;
                        hasError = true;
                    }
                }

                if (hasError)
                {
                    SetErrorMessageInGroup(ParentControl);
                    return;
                }

                ProcessReceivedValuesFromValueForwarder();
            }
        }

        private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        /// <summary>
        /// Represents a collection of device values.
        /// </summary>
        public class DeviceValueCollection : RcppTools.DeviceValueCollectionBase<ValueCollection>
        {
            /// <summary>
            /// Number of monitors
            /// </summary>
            public int MonitorCount;
            
            /// <summary>
            /// MonitorCount and the order map are reset together with the base data so a reload
            /// does not mix two devices.
            /// </summary>
            public override void Clear()
            {
                base.Clear();
                MonitorCount = 0;
                MonitorOrder.Clear();
            }

            public Dictionary<int,int> MonitorOrder = new Dictionary<int, int>();
        }
        /// <summary>
        /// Represents a collection of device values.
        /// </summary>
        public class ValueCollection : RcppTools.ValueCollectionBase
        {
            /// <summary>
            /// Provides the monitor order read from the device
            /// </summary>
            public byte[] MonitorOrderConfig { get; set; }
            
        }
        private static string tr(string text) => Translator.Translate($"{nameof(CmMonitorSwapping)}",text);
        /// <summary>
        /// Initializes a new instance of the CmMonitorSwapping class.
        /// </summary>
        public CmMonitorSwapping() : base()
        {
            m_control = new object();
            // The control is reset before every load.
            m_needReset = true;
        }
      
        /// <summary>
        /// Processes received values from the value forwarder and sets the values in the device value collection.
        /// </summary>
        void ProcessReceivedValuesFromValueForwarder()
        {
            var dvc = m_deviceValueCollection.CreateAddValueCollection(m_device);

            // Reads the cached value of the monitor order the forwarder loaded; if the device
            // returned nothing, MonitorOrderConfig stays null and the controls keep their default
            // mapping.
            var rpv = m_device.GetDeviceValue((ushort)57863);
            if(rpv != null)
            {
                dvc.MonitorOrderConfig = rpv.GetByteArray(0);
            }

            InitGUI();
        }
        void InitGUI()
        {
            var vmc = new ValueMapCreator();
            for (int i = 1; i <= m_deviceValueCollection.MonitorCount; i++)
            {
                vmc.Add(i.ToString());
            }
            var values = vmc.Create(1);
           
            SuspendLayout();
            // The value map is cleared first so the controls drop the choices of a previously
            // loaded device before getting the new list.
            SetValmapControls("");
            SetValmapControls(values);

            for (int m = 1; m <= m_deviceValueCollection.MonitorCount; m++)
            {
                // Each row starts with output m on monitor m, which stays in place when the device
                // order is missing or has the wrong length.
                GetSlave(ControlManagerTools.ComposeTarget(m.ToString(), CIDs.Output)).ValueString = m.ToString();
                GetSlave(ControlManagerTools.ComposeTarget(m.ToString(), CIDs.Monitor)).SetAttribute("valuemap", values);
            }

            foreach (var dvc in m_deviceValueCollection.Values)
            {
                // An order whose length differs from the monitor count is ignored, so a device
                // answer never fills only part of the rows or overflows them.
                if (dvc.MonitorOrderConfig != null &&
                dvc.MonitorOrderConfig.Length == m_deviceValueCollection.MonitorCount)
                {
                    var monitorOrder = 1;
                    foreach (var a in dvc.MonitorOrderConfig)
                    {             

                        GetSlave(ControlManagerTools.ComposeTarget(monitorOrder.ToString(), CIDs.Monitor)).ValueString = a.ToString();
                        monitorOrder++;
                    }
                }
            }

            // The map must mirror the controls before the first swap, since SwapMonitor reads the
            // current monitor from it.
            UpdateMonitorOrderMap();
            ResumeLayout();
            SendEventValueReceived();


        }
        /// <summary>
        /// Sets the value maps for the controls.
        /// </summary>
        /// <param name="valueMap">The value map to set.</param>
        protected void SetValmapControls(string valueMap)
        {
            List<AttributeInfo> l;
            if (m_registredAttibutesByKey.TryGetValue("ValmapControls", out l))
            {
                foreach (var ad in l)
                {
                    // Set valuemap for the dynamic controls
                    if (ad.AttributeName == "valuemap")
                    {
                        ad.TargetIDynControl.SetAttribute(ad.AttributeName, valueMap);
                    }
                }
            }
        }
        void UpdateMonitorOrderMap()
        {
            m_deviceValueCollection.MonitorOrder.Clear();
            for (int m = 1; m <= m_deviceValueCollection.MonitorCount; m++)
            {
                m_deviceValueCollection.MonitorOrder.Add(m, GuardedConvert.ToInt32(GetSlave(ControlManagerTools.ComposeTarget(m.ToString(), CIDs.Monitor)).ValueString));
            }
        }
        /// <summary>
        /// Swaps monitors between two outputs so each monitor stays assigned exactly once. If
        /// output 2 has monitor 3 and is set to monitor 1, the output that showed 1 gets 3. The map
        /// still holds the old value for the changed output, which is why it is read before the
        /// loop.
        /// </summary>
        void SwapMonitor(int output, int newMonitor)
        {
            int currentMonitor;
            // An output missing from the map means InitGUI has not run yet, so nothing is swapped.
            if (!m_deviceValueCollection.MonitorOrder.TryGetValue(output, out currentMonitor))
            {
                return;
            }

            for (int m = 1; m <= m_deviceValueCollection.MonitorCount; m++)
            {
                // The changed output already shows the new monitor, so it is skipped to find the
                // other output that holds it.
                if (m != output)
                {
                    var c = GetSlave(ControlManagerTools.ComposeTarget(m.ToString(), CIDs.Monitor));
                    if (c.ValueString == newMonitor.ToString())
                    {
                        c.ValueString = currentMonitor.ToString();
                        // Only one other output can hold the new monitor while the assignment
                        // stays a permutation, so the search stops at the first match.
                        break;
                    }
                }
            }

            // The map is rebuilt after the swap so the next change reads the current assignment of
            // every output.
            UpdateMonitorOrderMap();

        }

    }


}

/*
 * Reads a streaming-gateway device configuration from every target camera and turns its ONVIF
 * entries into VADevice records. It lets the user assign each entry's digital inputs or relays to
 * numbered slots in a two-tree editor, then writes the configuration back. LoadValues resets
 * state, sets up the editor once and starts one value-forwarder read per camera.
 * ValueForwarderDoneRead counts the replies, and once the last one arrives without any error,
 * ProcessReceivedValuesFromValueForwarder parses each camera's data and calls InitGUI. Derived
 * classes fill the trees through the virtual hooks, using LoadInitialValues, LoadDeviceValues and
 * AddDeviceToLeftTree. Drag-drop and Delete handlers move TreeNodeData between the trees, and
 * SaveValues rebuilds the ONVIF entries from the right tree before writing every camera.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// m_control is a plain placeholder object; the visible UI is the double-tree slave that
    /// InitTreeEditor looks up.
    /// </summary>
    public class CmVSGDeviceAssignment : DynControlManager<object>
    {
        /// <summary>
        /// DoubleTree must match the ID of the double-tree slave in the layout; otherwise
        /// m_doubleTreeControl stays null and the tree handlers return at once.
        /// </summary>
        public class CIDs
        {
            public const string DoubleTree = "DoubleTree";
        }

        /// <summary>
        /// Every branch below tests only for DigitalInputs, so None and Relays both take the relay
        /// path: relay column texts, DigitalOutputCount and VSGDevice.Relays. m_mode is not
        /// assigned in this class.
        /// </summary>
        public enum ModeEn
        {
            None,
            DigitalInputs,
            Relays
        }

        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
            public DeviceValueCollection()
            { }
        }

        /// <summary>
        /// Per-camera data. StreamingGatewayDevices stays null when the camera returned no value,
        /// and InitGUI and SaveValues then skip that camera.
        /// </summary>
        public class ValueCollection : ValueCollectionBase
        {
            public ConfStreamingGatewayDevices StreamingGatewayDevices;
            public ValueCollection()
            {}
        }

        /// <summary>
        /// One ONVIF gateway entry, keyed by the entry's ID. Device is filled in later by
        /// LoadInitialValues or by the connector callback, and CreateNodeLeft and LoadDeviceValues
        /// both dereference it.
        /// </summary>
        public class VADevice
        {
            private int m_id;
            private VSGDevice m_vsgDevice;
            private IDevice m_device;

            public int ID { get { return m_id; } }

            public VSGDevice VSGDevice { get { return m_vsgDevice; } }

            public IDevice Device { get { return m_device; } set { m_device = value; } }

            public List<TreeNodeData> TreeNodeData
            { get { return m_treeNodeData; } }
            protected  List<TreeNodeData> m_treeNodeData = new List<TreeNodeData>();

            /// <summary>
            /// Item tokens in the order the parse methods met them. AddDeviceToLeftTree pairs index
            /// i with the i-th input or relay and uses an empty token where the list is shorter.
            /// </summary>
            public List<string> OnvifToken = new List<string>();

            public VADevice(VSGDevice vsgDevice)
            {
                m_vsgDevice = vsgDevice;
                m_id = vsgDevice.ID;
            }

            /// <summary>
            /// Appends the token attribute of every node whose local name is DigitalInputs.
            /// Comparing LocalName ignores any namespace prefix. Nodes without a token are skipped,
            /// and a null list adds nothing.
            /// </summary>
            public void ParseOnvifInputToken(XmlNodeList xmlNodes)
            {
                if (xmlNodes == null) return;
                foreach (XmlNode xmlNode in xmlNodes)
                {
                    if (xmlNode.LocalName == "DigitalInputs")
                    {
                        XmlNode xn_token = xmlNode.Attributes.GetNamedItem("token");
                        if (xn_token != null)
                            OnvifToken.Add(xn_token.Value);
                    }
                }
            }
            /// <summary>
            /// Same as ParseOnvifInputToken, but it collects tokens from RelayOutputs nodes into
            /// the same OnvifToken list.
            /// </summary>
            public void ParseOnvifRelayToken(XmlNodeList xmlNodes)
            {
                if (xmlNodes == null) return;
                foreach (XmlNode xmlNode in xmlNodes)
                {
                    if (xmlNode.LocalName == "RelayOutputs")
                    {
                        XmlNode xn_token = xmlNode.Attributes.GetNamedItem("token");
                        if (xn_token != null)
                            OnvifToken.Add(xn_token.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Tag of every node in both trees. In the right tree, a null VADevice marks an empty slot,
        /// and ItemID holds the 1-based slot number that SaveValues uses as the input or relay key.
        /// </summary>
        public class TreeNodeData
        {
            /// <summary>
            /// Comes from CreateTreeItemGuid. The counter is not reset by Reset, so values keep
            /// rising across reloads. Left-tree nodes created for new items use it as their node
            /// ID.
            /// </summary>
            public int GUID;
            public VADevice VADevice;
            public int ItemID; // 0 = not allocated
            public string ItemToken = "";

            /// <summary>
            /// Item of a device that is not yet placed; ItemID stays 0 until it is dropped onto a
            /// slot.
            /// </summary>
            public TreeNodeData(int guid, VADevice vaDevice)
            {
                GUID = guid;
                VADevice = vaDevice;
            }

            /// <summary>
            /// Empty right-tree slot with no device and an empty token, so SaveValues skips it.
            /// </summary>
            public TreeNodeData(int guid, int itemID)
            {
                GUID = guid;
                ItemID = itemID;
            }
        }

        protected ModeEn m_mode;
        protected bool m_reloadResourceView;
        /// <summary>
        /// Set once by InitTreeEditor. It stays null when the slave is missing.
        /// </summary>
        protected DynDoubleTreeControl m_doubleTreeControl;
        /// <summary>
        /// Makes the editor setup and event subscriptions run at most once, even if the slave
        /// lookup failed.
        /// </summary>
        private bool m_treeInitialized;
        protected List<IDevice> m_devices = new List<IDevice>();
        protected DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        /// <summary>
        /// Starts true, so connector and initial-value callbacks are ignored until Freeze(false) is
        /// called.
        /// </summary>
        protected bool m_freeze = true;
        /// <summary>
        /// Keyed by the VSGDevice ID. The same key is passed as tag to the connector and to
        /// ValueOptions, so callbacks can find their record.
        /// </summary>
        protected Dictionary<int, VADevice> m_vaDevices = new Dictionary<int, VADevice>();
        protected CMDeviceConnector m_deviceConnector;
        private int m_treeItemGuid;
        /// <summary>
        /// Sticky over all read callbacks of one load; only Reset clears it.
        /// </summary>
        private bool m_readError;

        public CmVSGDeviceAssignment()
        {
            m_control = new object();
            // A single connector is kept for the control's lifetime; Freeze adds and removes its
            // result handler.
            m_deviceConnector = new CMDeviceConnector();
        }

        public override void LoadValues()
        {
            // Returns before Reset when there is no target list, so data from the previous load
            // stays in place.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null) return;
            Reset();
            InitTreeEditor();
            m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();
            BeginLoad(1);

            List<ForwarderValue> valueForwarderValues = new List<ForwarderValue>();
            // The same one-entry request list is handed to every camera's load task, and each task
            // reports to ValueForwarderDoneRead.
            valueForwarderValues.Add(new ForwarderValue((OpCode)0xD1100C30u, 0, 1, 5000, 0));
            foreach (IDevice device in m_devices)
            {
                new ValueForwarderLoadTask(this, device, valueForwarderValues, ValueForwarderDoneRead);
            }
            EndLoad();
        }

        public override void SaveValues()
        {
            BeginSave();

            // fill all onvif devices with the given values of the doubleTreeControl and create a dictionary with all values to save
            List<CNode> treeNodes = m_doubleTreeControl.Editor.TreeControlRight.GetNodes();
            // Groups assigned items by VADevice ID. Empty slots (no VADevice) and items with an
            // empty token are left out.
            Dictionary<int, List<TreeNodeData>> dict = new Dictionary<int, List<TreeNodeData>>();
            foreach (CNode node in treeNodes)
            {
                if (node.Tag != null)
                {
                    TreeNodeData treeNodeData = (TreeNodeData)node.Tag;
                    if (treeNodeData != null)
                        if (treeNodeData.VADevice != null)
                            if (!string.IsNullOrEmpty(treeNodeData.ItemToken))
                            {
                                List<TreeNodeData> vaList = null;
                                if (!dict.TryGetValue(treeNodeData.VADevice.ID, out vaList))
                                {
                                    vaList = new List<TreeNodeData>();
                                    dict.Add(treeNodeData.VADevice.ID, vaList);
                                }
                                vaList.Add(treeNodeData);
                            }
                }
            }
            // write the data back to all onvif devices
            foreach (KeyValuePair<int, VADevice> vaDevice in m_vaDevices)
            {
                // Non-ONVIF entries are left untouched. Clearing first means an ONVIF entry with
                // no item in the right tree ends up with an empty list for the current mode, while
                // the list for the other mode is kept.
                if (vaDevice.Value.VSGDevice.Protocol == VSGDeviceProtocolEn.Onvif)
                {
                    if (m_mode == ModeEn.DigitalInputs)
                        vaDevice.Value.VSGDevice.Inputs.Clear();
                    else
                        vaDevice.Value.VSGDevice.Relays.Clear();
                    List<TreeNodeData> vaList = null;
                    if (dict.TryGetValue(vaDevice.Value.ID, out vaList))
                    {
                        foreach (TreeNodeData treeNodeData in vaList)
                        {
                            if (m_mode == ModeEn.DigitalInputs)
                            {
                                VSGInput vsgInput = new VSGInput(treeNodeData.ItemID, treeNodeData.ItemToken);
                                // Keyed by the slot number. For example, a token dropped on slot 3
                                // is saved as input 3.
                                vaDevice.Value.VSGDevice.Inputs.Add(treeNodeData.ItemID, vsgInput);
                            }
                            else
                            {
                                VSGRelay vsgRelay = new VSGRelay(treeNodeData.ItemID, treeNodeData.ItemToken);
                                vaDevice.Value.VSGDevice.Relays.Add(treeNodeData.ItemID, vsgRelay);
                            }
                        }
                    }
                }
            }

            // write config streaming gateway devices to all cameras
            foreach (IDevice device in m_devices)
            {
                // Cameras without parsed data are skipped and not counted, so m_requestCount
                // covers only the writes actually sent.
                ValueCollection vc = m_deviceValueCollection.CreateAddValueCollection(device);
                if (vc.StreamingGatewayDevices == null)
                    continue;
                m_requestCount++;
                device.WriteDeviceValue((OpCode)0xD1100C31u, 0, vc.StreamingGatewayDevices.GetByteArray(), GetValueOptions(null));
            }
            EndSave();
        }

        public override void Reset()
        {
            // Clears loaded data and the error flag. The trees, the GUID counter and
            // m_treeInitialized are not touched here.
            base.Reset();
            m_deviceValueCollection.Clear();
            m_vaDevices.Clear();
            m_readError = false;
        }

        public override void Freeze(bool on)
        {
            // Ties the connector subscription to the freeze state: unfreezing adds the handler and
            // freezing removes it.
            base.Freeze(on);
            m_freeze = on;
            if (m_freeze)
                m_deviceConnector.connectResult -= DeviceConnector_connectResult;
            else
                m_deviceConnector.connectResult += DeviceConnector_connectResult;
        }

        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            // Replies that arrive while frozen return before they are counted.
            if (State == ControlState.Freeze) return;
            AddErrorMessages(args);
            foreach (KeyValuePair<ushort, ForwarderValue> forwarderValuePair in args.Values)
            {
                // A receive error in any value marks both the control and this load as failed.
                if (forwarderValuePair.Value.RcpPlusValueStatus.ReceiveError > 0)
                {
                    ReadWriteError = true;
                    m_readError = true;
                }
            }
            // Earlier replies only record errors; the work below runs once ReceivedCount reaches
            // RequestCount. For example, with three cameras, the third reply triggers it.
            ReceivedCount++;
            if (ReceivedCount != RequestCount)
                return;

            // An error recorded by any earlier reply already forces the error path; the loop
            // checks this last reply's values again.
            bool readError = m_readError;
            foreach (IDevice devicex in m_devices)
            {
                if (!readError)
                    foreach (KeyValuePair<ushort, ForwarderValue> forwarderValuePair in args.Values)
                    {
                        if (forwarderValuePair.Value.RcpPlusValueStatus.ReceiveError > 0)
                        {
                            ReadWriteError = true;
                            readError = true;
                        }
                    }
            }
            if (readError)
            {
                // On error, the message goes to the parent group, and neither VADevices nor trees
                // are built.
                SetErrorMessageInGroup(ParentControl);
                return;
            }
            ProcessReceivedValuesFromValueForwarder();
        }

        private void ProcessReceivedValuesFromValueForwarder()
        {
            // read the device datasets, and fill all `vadevices` with the given values from the cameras
            foreach (IDevice device in m_devices)
            {
                ValueCollection vc = m_deviceValueCollection.CreateAddValueCollection(device);
                // A null value means the camera delivered nothing, and its collection keeps a null
                // StreamingGatewayDevices.
                RcpPlusValue configStreamingGatewayDevicesValue = device.GetDeviceValue((ushort)0xD110);
                if (configStreamingGatewayDevicesValue != null)
                {
                    // Parsed from the value's first byte array, at index 0.
                    vc.StreamingGatewayDevices = new ConfStreamingGatewayDevices(configStreamingGatewayDevicesValue.GetByteArray(0));
                }
            }
            // Virtual, so derived classes continue from here once every camera's data is parsed.
            InitGUI();
        }

        private void InitTreeEditor()
        {
            // Returns when the tree is already bound, or when setup was already tried once.
            if (m_doubleTreeControl != null) return;
            if (m_treeInitialized) return;
            m_treeInitialized = true;
            FormsDynDoubleTree doubleTreeCtrTemp = GetSlave(CIDs.DoubleTree) as FormsDynDoubleTree;
            if (doubleTreeCtrTemp == null)
                return;
            m_doubleTreeControl = doubleTreeCtrTemp.DControl;
            // Both handlers return early while m_doubleTreeControl is null, which cannot happen
            // after this point.
            m_doubleTreeControl.Editor.dragDropHandleNodes += Editor_dragDropHandleNodes;
            m_doubleTreeControl.Editor.treeKeyUp += Editor_treeKeyUp;
            // left tree
            m_doubleTreeControl.Editor.TreeControlLeft.TreeView.MultiSelect = true;
            m_doubleTreeControl.Editor.TreeControlLeft.AllowDrop = true;
            // Left tree: it accepts drops from the right tree only, because drops into itself and
            // onto child nodes are refused.
            m_doubleTreeControl.Editor.TreeControlLeft.DragDropEnabled = false;
            m_doubleTreeControl.Editor.TreeControlLeft.NoDropToOwnTree = true;
            m_doubleTreeControl.Editor.TreeControlLeft.NoDropToChildNodes = true;
            m_doubleTreeControl.Editor.LabelLeft.Text = tr("Available devices");

            List<KeyValuePair<string, int>> columns = new List<KeyValuePair<string, int>>();
            columns.Add(new KeyValuePair<string, int>(tr("Device name"), -40));
            columns.Add(new KeyValuePair<string, int>(tr("URL"), -22));
            // Column texts follow m_mode at setup time; because setup runs once, a later change of
            // m_mode does not relabel them.
            columns.Add(new KeyValuePair<string, int>(m_mode == ModeEn.DigitalInputs ? tr("Input") : tr("Relay"), -30));
            m_doubleTreeControl.Editor.TreeControlLeft.AddColumnHeads(columns);
            // right tree
            m_doubleTreeControl.Editor.TreeControlRight.TreeView.MultiSelect = true;
            m_doubleTreeControl.Editor.TreeControlRight.AllowDrop = true;
            m_doubleTreeControl.Editor.TreeControlRight.DragDropEnabled = false;
            // NoDropToOwnTree is not set here, so slots can be dragged within the right tree,
            // which the drop handler treats as moving an item between slots.
            m_doubleTreeControl.Editor.TreeControlRight.NoDropToChildNodes = true;
            m_doubleTreeControl.Editor.LabelRight.Text = m_mode == ModeEn.DigitalInputs ? tr("Allocated digital inputs") : tr("Allocated relays");
            columns.Clear();
            columns.Add(new KeyValuePair<string, int>(tr("ID"), -10));
            columns.Add(new KeyValuePair<string, int>(tr("URL"), -40));
            columns.Add(new KeyValuePair<string, int>(m_mode == ModeEn.DigitalInputs ? tr("Input") : tr("Relay"), -40));
            m_doubleTreeControl.Editor.TreeControlRight.AddColumnHeads(columns);
        }

        protected int CreateTreeItemGuid()
        {
            // Post-increment, so the first GUID is 0 and each call returns the next value.
            return m_treeItemGuid++;
        }

        /// <summary>
        /// The base version only builds m_vaDevices. It creates no tree nodes and loads no device
        /// values; overrides add that.
        /// </summary>
        protected virtual void InitGUI()
        {
            // fill `vadevices` with the given values from the cameras
            foreach (ValueCollection vc in m_deviceValueCollection.Values)
            {
                if (vc.StreamingGatewayDevices == null)
                    continue;
                foreach (KeyValuePair<int, VSGDevice> vsgDevices in vc.StreamingGatewayDevices.Devices)
                {
                    // Only ONVIF entries become VADevices. When two cameras report the same
                    // entry ID, the first one is kept.
                    if (vsgDevices.Value.Protocol == VSGDeviceProtocolEn.Onvif && !m_vaDevices.ContainsKey(vsgDevices.Value.ID))
                    {
                        VADevice vaDevice = new VADevice(vsgDevices.Value);
                        m_vaDevices.Add(vaDevice.ID, vaDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Sends one batched async request per VADevice, one entry per path. Each entry carries
        /// RequestAsyncResponse and the VADevice key. Device must already be set on every entry, so
        /// this belongs after LoadInitialValues has finished.
        /// </summary>
        protected void LoadDeviceValues(List<string> OpPath)
        {
            foreach (KeyValuePair<int, VADevice> vaDevice in m_vaDevices)
            {
                List<DeviceValueRequest> deviceValueRequests = new List<DeviceValueRequest>();
                foreach (string op_path in OpPath)
                {
                    deviceValueRequests.Add(new DeviceValueRequest(op_path, new ValueOptions(new Device.ValueResponseEvent(RequestAsyncResponse), vaDevice.Key)));
                }
                vaDevice.Value.Device.OnvifDeviceClass.RequestAsync(deviceValueRequests);
            }
        }

        /// <summary>
        /// Resolves each entry's URL without its suffix. A known, authenticated device completes at
        /// once; a known but unauthenticated one loads its initial values first. An unknown one is
        /// connected through the connector, with the entry key as tag.
        /// </summary>
        protected void LoadInitialValues()
        {
            foreach (KeyValuePair<int, VADevice> vaDevice in m_vaDevices)
            {
                Url url = new Url(vaDevice.Value.VSGDevice.URL);
                url.Suffix = string.Empty;
                IDevice device = DeviceManager.GetDeviceByUrlID(url.ID);
                if (device != null)
                {
                    vaDevice.Value.Device = device;
                    if (device.Status == DeviceStatus.Authenticated)
                        LoadInitialValuesDone(vaDevice.Value);
                    else
                    {
                        // The handler removes itself when it fires.
                        device.initialValuesReceived += Device_initialValuesReceived;
                        device.LoadInitialValues(LoadInitialValuesMode.All, null);
                    }
                }
                else
                {
                    ConnectToDevice(url, DeviceClassType.Onvif, vaDevice.Key);
                }
            }
        }

        protected void ConnectToDevice(Url url, DeviceClassType devClassType, object tag)
        {
            // The result comes back through DeviceConnector_connectResult, carrying the tag.
            url.UseUnsafe(_url => m_deviceConnector.Connect(_url, devClassType, tag));
        }

        private void DeviceConnector_connectResult(IDevice device, bool succeeded, object tag)
        {
            // The tag is the VADevice key. Results for keys that are no longer present, for
            // example after a Reset, are dropped.
            if (m_freeze || tag == null) return;
            VADevice vaDevice = null;
            if (!m_vaDevices.TryGetValue((int)tag, out vaDevice)) return;
            vaDevice.Device = device;
            IDevice check = DeviceManager.GetDeviceByUrlID(device.URL.ID);
            // Registers the new device when its URL ID is unknown, so a later LoadInitialValues
            // finds it through DeviceManager.
            if (check == null)
                DeviceManager.Add(device);
            LoadInitialValuesDone(vaDevice);
        }

        private void Device_initialValuesReceived(IDevice device, bool succeeded)
        {
            // Unsubscribes before the freeze check, so each subscription fires at most once even
            // while frozen.
            device.initialValuesReceived -= Device_initialValuesReceived;
            if (m_freeze) return;
            foreach (KeyValuePair<int, VADevice> vaDevice in m_vaDevices)
            {
                // Matches by URL ID. If several entries share one device, only the first one found
                // is completed because of the break.
                if (device.URL.ID == vaDevice.Value.Device.URL.ID)
                {
                    LoadInitialValuesDone(vaDevice.Value);
                    break;
                }
            }
        }

        /// <summary>
        /// Hook called once an entry has an authenticated or newly connected device. The base does
        /// nothing.
        /// </summary>
        protected virtual void LoadInitialValuesDone(VADevice vaDevice)
        {
        }

        /// <summary>
        /// Receives the results of LoadDeviceValues; vo carries the VADevice key set there. The
        /// base does nothing.
        /// </summary>
        protected virtual void RequestAsyncResponse(string id, object value, ValueOptions vo)
        {
        }


        /// <summary>
        /// Needs VADevice.Device to be set. An item without a token shows N/A and is disabled, and
        /// the drop handler also refuses such items.
        /// </summary>
        protected CNode CreateNodeLeft(TreeNodeData treeNodeData, string nodeID)
        {
            CNode nodeDevice = new CNode(treeNodeData.VADevice.Device.Name);
            nodeDevice.AddColumn(1, treeNodeData.VADevice.Device.URL.ID);
            if (!string.IsNullOrEmpty(treeNodeData.ItemToken))
                nodeDevice.AddColumn(2, treeNodeData.ItemToken);
            else
            {
                nodeDevice.AddColumn(2, tr("N/A"));
                nodeDevice.Enabled = false;
            }
            nodeDevice.Tag = treeNodeData;
            nodeDevice.ID = nodeID;
            return nodeDevice;
        }

        protected CNode CreateNodeRight(TreeNodeData treeNodeData)
        {
            // Both the text and the node ID are the slot number. For example, ItemID 3 gives the
            // text "3" and the ID "3", which the drop handler looks up.
            CNode nodeDevice = new CNode(treeNodeData.ItemID.ToString());
            if (treeNodeData.VADevice != null)
            {
                Url url = new Url(treeNodeData.VADevice.VSGDevice.URL);
                nodeDevice.AddColumn(1, url.ID);
            }
            else
                nodeDevice.AddColumn(1, "");
            nodeDevice.AddColumn(2, treeNodeData.ItemToken);
            nodeDevice.Tag = treeNodeData;
            nodeDevice.ID = treeNodeData.ItemID.ToString();
            return nodeDevice;
        }

        protected void AddDeviceToLeftTree(VADevice vaDevice)
        {
            if (m_doubleTreeControl == null) return;
            List<CNode> nodes = new List<CNode>();
            // go through all channels and create nodes
            int maxNrDigitalInputs = m_mode == ModeEn.DigitalInputs ? vaDevice.Device.Capabilities.DigitalInputCount : vaDevice.Device.Capabilities.DigitalOutputCount;
            for (int i = 0; i < maxNrDigitalInputs; i++)
            {
                string onvifToken = "";
                if (i < vaDevice.OnvifToken.Count)
                    onvifToken = vaDevice.OnvifToken[i];
                
                // At this point, the outer device assignemt is already done (done in TreeControlRight)
                // so now we have to look for x in vaDevice.TreeNodeData FROM TreeControlRight which fulfils the condition x.ItemToken == vaDevice.OnvifToken[i]
                // If there is already an x with that ItemToken value, skip this step in the for loop

                bool exists = GetRightTreeNodeData(vaDevice, onvifToken) != null;


                if (!exists)
                {
                    TreeNodeData treeNodeData = new TreeNodeData(CreateTreeItemGuid(), vaDevice);
                    treeNodeData.ItemToken = onvifToken;
                    CNode nodeDevice = CreateNodeLeft(treeNodeData, treeNodeData.GUID.ToString());
                    nodes.Add(nodeDevice);
                }
            }

            // Skips the tree call when there is nothing to add.
            if (nodes.Count > 0)
                m_doubleTreeControl.Editor.TreeControlLeft.AddNodes(nodes, false);
        }

        /// <summary>
        /// Linear search over the right tree. It compares VADevice by reference and the token by
        /// string equality, and returns the first match or null. It needs m_doubleTreeControl to be
        /// set.
        /// </summary>
        protected TreeNodeData GetRightTreeNodeData(VADevice vaDevice, string itemToken)
        {
            List<CNode> treeNodes = m_doubleTreeControl.Editor.TreeControlRight.GetNodes();
            foreach (CNode node in treeNodes)
            {
                if (node.Tag != null && node.Tag is TreeNodeData)
                {
                    TreeNodeData nodeData = (TreeNodeData)node.Tag;
                    if(nodeData.VADevice == vaDevice && nodeData.ItemToken == itemToken)
                        return (TreeNodeData)node.Tag;
                }
                
            }
            return null;
        }

        /// <summary>
        /// Builds one result per source node for the editor to apply. Drops on the right tree fill
        /// slots, and drops on the left tree return items to the available list.
        /// </summary>
        protected virtual List<DragDropHandleNodesResult> Editor_dragDropHandleNodes(DoubleTreeEditor.DragDropHandleNodesEventArgs e)
        {
            if (m_doubleTreeControl == null) return new List<DragDropHandleNodesResult>();
            List<DragDropHandleNodesResult> NodeResult = new List<DragDropHandleNodesResult>();
            // -1 when the drop hit no node; drops like that into the right tree are ignored.
            int destinationRelNode = -1;
            if (e.DestinationNode != null)
                destinationRelNode = e.DestinationNode.Index;
            foreach (CNode sourceNode in e.SourceNodes)
            {
                DragDropHandleNodesResult ddhNodeResult = new DragDropHandleNodesResult(sourceNode);
                NodeResult.Add(ddhNodeResult);

                TreeNodeData treeNodeData = (TreeNodeData) sourceNode.Tag;
                if (e.DestinationTree.Name == "TreeControlRight")
                {
                    if (destinationRelNode < 0)
                    {
                        ddhNodeResult.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                        continue;
                    }
                    // Right-tree node IDs are slot numbers, that is index + 1. For example, a drop
                    // on index 2 finds node "3".
                    CNode itemSwappedNode = e.DestinationTree.GetNode((destinationRelNode + 1).ToString());
                    if (itemSwappedNode == null)
                    {
                        ddhNodeResult.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                        continue;
                    }
                    TreeNodeData itemSwappedTreeNodeData = (TreeNodeData) itemSwappedNode.Tag;
                    if (e.SourceTree.Name == "TreeControlLeft")
                    {
                        if (string.IsNullOrEmpty(treeNodeData.ItemToken))
                        {
                            ddhNodeResult.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                            continue;
                        }

                        // From the left tree: the item takes the slot number and replaces the
                        // slot. A previous occupant with a token goes back to the left tree with
                        // ItemID 0.
                        treeNodeData.ItemID = destinationRelNode + 1;
                        ddhNodeResult.NewDestinationNode = CreateNodeRight(treeNodeData);
                        ddhNodeResult.ReplaceDestinationNode = itemSwappedNode;
                        if (!string.IsNullOrEmpty(itemSwappedTreeNodeData.ItemToken))
                        {
                            itemSwappedTreeNodeData.ItemID = 0;
                            m_doubleTreeControl.Editor.TreeControlLeft.AddNode(CreateNodeLeft(itemSwappedTreeNodeData, CreateTreeItemGuid().ToString()));
                        }
                    }
                    else
                    {
                        // Within the right tree, the item moves to the target slot number. A
                        // previous occupant goes back to the left tree, and the vacated slot
                        // becomes an empty slot with the old number. Example: dragging slot 5 onto
                        // slot 2 leaves the item in slot 2 and slot 5 empty.
                        int itemSwappedDestinationIndex = treeNodeData.ItemID;
                        treeNodeData.ItemID = itemSwappedTreeNodeData.ItemID;
                        ddhNodeResult.NewDestinationNode = CreateNodeRight(treeNodeData);
                        ddhNodeResult.ReplaceDestinationNode = itemSwappedNode;
                        if (!string.IsNullOrEmpty(itemSwappedTreeNodeData.ItemToken))
                        {
                            ddhNodeResult.NewSourceNode = CreateNodeRight(new TreeNodeData(CreateTreeItemGuid(), itemSwappedDestinationIndex));
                            ddhNodeResult.ReplaceSourceNode = sourceNode;
                            itemSwappedTreeNodeData.ItemID = 0;
                            m_doubleTreeControl.Editor.TreeControlLeft.AddNode(CreateNodeLeft(itemSwappedTreeNodeData, CreateTreeItemGuid().ToString()));
                        }
                        else
                        {
                            ddhNodeResult.NewSourceNode = CreateNodeRight(new TreeNodeData(CreateTreeItemGuid(), itemSwappedDestinationIndex));
                            ddhNodeResult.ReplaceSourceNode = sourceNode;
                        }
                    }
                    // Several dragged nodes fill consecutive slots. For example, three nodes
                    // dropped on index 1 land in slots 2, 3 and 4.
                    destinationRelNode++;
                }
                else
                {
                    // To the left tree: empty slots are ignored. An item is reset to ItemID 0 and
                    // listed again, and its slot is replaced by an empty slot with the same
                    // number.
                    if (treeNodeData.VADevice == null)
                    {
                        ddhNodeResult.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                        continue;
                    }
                    TreeNodeData treeNodeDataNew = new TreeNodeData(CreateTreeItemGuid(), treeNodeData.ItemID);
                    treeNodeData.ItemID = 0;
                    ddhNodeResult.NewDestinationNode = CreateNodeLeft(treeNodeData, CreateTreeItemGuid().ToString());
                    ddhNodeResult.NewSourceNode = CreateNodeRight(treeNodeDataNew);
                    ddhNodeResult.ReplaceSourceNode = sourceNode;
                }
            }
            // Marks the control changed after any drop, even when every result is Ignore.
            IsValueChanged = true;
            SendEventValueChanged();
            
            return NodeResult;
        }

        protected virtual void Editor_treeKeyUp(DoubleTreeEditor editor, DynTreeControl tree, KeyEventArgs e)
        {
            if (m_doubleTreeControl == null) return;
            // Only the Delete key in the right tree unassigns items.
            if (e.KeyCode != Keys.Delete) return;
            if (tree.Name != "TreeControlRight") return;
            List<CNode> treeNodes = tree.GetSelectedNodes();
            foreach (CNode node in treeNodes)
            {
                TreeNodeData allocatedData = node.Tag as TreeNodeData;
                if (allocatedData != null && allocatedData.VADevice != null)
                {
                    // Each selected assigned slot is replaced by an empty slot whose number is
                    // parsed from the node ID.
                    tree.ReplaceNode(node, CreateNodeRight(new TreeNodeData(CreateTreeItemGuid(), GuardedConvert.ToInt32(node.ID))));
                    TreeNodeData treeNodeData = (TreeNodeData) node.Tag;
                    // The removed node still carries its data, so the item is listed on the left
                    // again under a new GUID.
                    m_doubleTreeControl.Editor.TreeControlLeft.AddNode(CreateNodeLeft(treeNodeData, CreateTreeItemGuid().ToString()));
                }
            }
        }

        protected static string tr(string text)
        {
            // Uses the class name as the translation context.
            return Translator.Translate("CmVSGDeviceAssignment", text);
        }
    }
}

/*
 * Edits the camera table of an IP matrix decoder's keyboard configuration and lets the user pick
 * ONVIF streams for it. LoadValues and SaveValues move the table and an optional key mapping
 * through the base class. InitGUI builds one row of slave controls per entry of
 * m_valueCollection.KbdConfig.Cameras, and OnValueChanged writes row edits back into that entry.
 * Edit opens a two-tree dialog: scanned devices on the left, numbered slots on the right. Its
 * drag, double-click and delete handlers fill or clear slots, and ONVIF devices go through
 * GetStreamUriDialog. On OK the table is rebuilt, the mapping remapped and InitGUI run again;
 * device IDs not yet cached are read asynchronously and written into the rows afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows.Forms;

using DevComponents.AdvTree;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Collections;
using static Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Rows are reached through GetSlave with ControlManagerTools.ComposeTarget(row, column), where
    /// row is the position in KbdConfig.Cameras (0, 1, 2…) and not the camera key.
    /// </summary>
    public class CmIpMatrixCamera : CmIpMatrixBase
    {
        /// <summary>
        /// Every instance returns the same static registration, built on first use by GetClassInfo.
        /// </summary>
        public override ClassInfo ClassInfo => GetClassInfo();
        protected static ClassInfo m_classInfo = null;

        /// <summary>
        /// Devices whose value 0x0025 was not cached during InitGUI, mapped to the answer once it
        /// arrives. Rows that share a device share one entry, so each device is asked only once.
        /// </summary>
        System.Collections.Generic.Dictionary<IDevice, string> m_missingValues = new System.Collections.Generic.Dictionary<IDevice, string>();

        /// <summary>
        /// Carries a stream choice from GetStreamUriDialog, through CreateStreamURL, into
        /// CopyKbdConfigCamera.
        /// </summary>
        public class RtspStreamInfo
        {

            /// <summary>
            /// Stream address the device reported. TargetUrl is the address actually stored, which
            /// CreateStreamURL may set to the device's HTTP address instead.
            /// </summary>
            public string RtspUrl = "";
            public Url TargetUrl = null;
            /// <summary>
            /// Space-separated option string written with TargetUrl, always starting with
            /// "type=ONVIF".
            /// </summary>
            public string UrlOptions = "";

            public string ProfileName = "";
            public string ProfileToken = "";
            public string ProtocolName = "";
            public string Protocol = "";

            /// <summary>
            /// True when the device's own URL uses https. It decides which HTTP address
            /// CreateStreamURL tries first.
            /// </summary>
            public bool Secure = false;


            public bool IsValid
            {
                get
                {
                    // ProfileName and ProtocolName are display text only and are not required
                    // here.
                    return
                        !string.IsNullOrEmpty(RtspUrl) &&
                        !string.IsNullOrEmpty(ProfileToken) &&
                        !string.IsNullOrEmpty(Protocol);
                }
            }

            public RtspStreamInfo()
            {
            }
        }
        /// <summary>
        /// Polls every second for the first network scan while the edit dialog is open; it is null
        /// when no poll is running.
        /// </summary>
        private System.Timers.Timer m_updateNsListTimer = null;
        /// <summary>
        /// True only while Edit's dialog is shown; the timer callback does nothing outside that
        /// window.
        /// </summary>
        private bool m_editDialogLoaded = false;
        /// <summary>
        /// Device-ID reads still unanswered; the rows are refreshed when it drops back to 0.
        /// </summary>
        private int m_missingValuesRequestCount = 0;

        #region Class info

        public CmIpMatrixCamera()
        {
        }

        /// <summary>
        /// Handles a changed slave control. It returns early until InitGUI sets m_guiInitialized at
        /// its end, so the values written while filling the rows are not treated as user edits.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            if (!m_guiInitialized)
                return;

            base.OnValueChanged(iDynControl);

            // The target splits into a column Name and a row Index. The Index is a position in
            // KbdConfig.Cameras.
            CmTarget target = ControlManagerTools.Parse(iDynControl);

            switch (target.Name)
            {
                case "Edit":
                    {
                        // Cleared so that the button itself is not reported as a change. Edit
                        // calls SetValueChanged itself, and only when the dialog ends with OK.
                        iDynControl.IsValueChanged = false;

                        Edit();
                        break;
                    }
                default:
                    {
                        SetValueChanged();

                        // Rows with no camera at this index are marked changed but store nothing.
                        var camera = m_valueCollection.KbdConfig.GetCameraByIndex(target.Index);
                        if (null == camera)
                            return;
                        

                        switch (target.Name)
                        {
                            case "MapKey":
                                {
                                    // Stored under camera.Key, not the row. Without a mapping
                                    // collection the value is dropped; InitGUI disables the
                                    // control in that case.
                                    if (null != m_valueCollection.KbdConfigCameraMapping)
                                    {
                                        if (m_valueCollection.KbdConfigCameraMapping.Items.ContainsKey(camera.Key))
                                        {
                                            m_valueCollection.KbdConfigCameraMapping.Items[camera.Key] = iDynControl.ValueString.ToUInt16();
                                        }
                                        else
                                        {
                                            m_valueCollection.KbdConfigCameraMapping.Items.Add(camera.Key, iDynControl.ValueString.ToUInt16());
                                        }
                                    }
                                    break;
                                }
                            case "URL":
                                {
                                    camera.URL = iDynControl.ValueString;
                                    break;
                                }
                            case "Line":
                                {
                                    camera.Line = iDynControl.ValueString.ToByte();
                                    break;
                                }
                            case "Coder":
                                {
                                    camera.Coder = iDynControl.ValueString.ToByte();
                                    break;
                                }
                            case "Preset":
                                {
                                    camera.Preset = iDynControl.ValueString.ToByte();
                                    break;
                                }
                            case "Protocol":
                                {
                                    // The options are read as a dictionary, changed, and written
                                    // back whole after the inner switch. That way the protocol
                                    // value is kept even when it is neither "tcp" nor "udp".
                                    var urlOptions = camera.GetUrlOptions();

                                    SetUrlOption(urlOptions, "protocol", iDynControl.ValueString);

                                    switch (iDynControl.ValueString)
                                    {
                                        // TCP hides the multicast control and drops the option, so
                                        // no multicast setting stays in the URL.
                                        case "tcp":
                                            {
                                                var mci = GetSlave(ControlManagerTools.ComposeTarget(target.Index, "Multicast"));
                                                mci.Visible = false;

                                                if (urlOptions.ContainsKey("multicast"))
                                                    urlOptions.Remove("multicast");
                                            }
                                            break;
                                        // UDP shows the multicast control and resets it to "true",
                                        // both on screen and in the options.
                                        case "udp":
                                            {
                                                var mci = GetSlave(ControlManagerTools.ComposeTarget(target.Index, "Multicast"));
                                                mci.Visible = true;
                                                mci.ValueString = "true";
                                                SetUrlOption(urlOptions, "multicast", "true");
                                            }
                                            break;
                                    }

                                    camera.SetUrlOptions(urlOptions);
                                }
                                break;
                            case "Multicast":
                                {
                                    // The multicast value is stored as the control's text,
                                    // unchanged.
                                    var urlOptions = camera.GetUrlOptions();
                                    SetUrlOption(urlOptions, "multicast", iDynControl.ValueString);
                                    camera.SetUrlOptions(urlOptions);
                                }
                                break;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// The attributes are ignored. 'new' hides the base class factory of the same name.
        /// </summary>
        public new static IDynControl CreateDynControl(Attributes a)
        {
            return new CmIpMatrixCamera();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmIpMatrixCamera();
        }

        /// <summary>
        /// Built lazily on first call. The same factory serves both the desktop and the web control
        /// delegates.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (CmIpMatrixCamera.m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmipmatrixcamera");
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return CmIpMatrixCamera.m_classInfo;
        }

        #endregion

        #region Values handling

        /// <summary>
        /// Requests the camera table, the second entry and, for newer devices, the mapping table.
        /// Each request is an opcode plus a number that is passed on unchanged.
        /// </summary>
        public override void LoadValues()
        {
            List<KeyValuePair<Britetec.RcpPlus.OpCode, ushort>> rw = new List<KeyValuePair<OpCode, ushort>>();

            // Table of possible cameras
            rw.Add(new KeyValuePair<OpCode, ushort>((OpCode)0xE21A0C30u,
                (ushort)1)); //Selector

            rw.Add(new KeyValuePair<OpCode, ushort>((OpCode)0xE2230430u, (ushort)0)); //Selector

            // Numbers of licensed channels in the decoder group
            if (Info.IDynParentControl.IResourceView.Targets.Devices.Count() > 0 &&
                Info.IDynParentControl.IResourceView.Targets.Devices.First() != null &&
                Info.IDynParentControl.IResourceView.Targets.Devices.First().SWVersionInt >= 4192)
            {
                // Added only when the first target device exists and its SWVersionInt is at least
                // 4192. With 4191 only the first two requests are made.
                rw.Add(new KeyValuePair<OpCode, ushort>((OpCode)0xE2540C30u, (ushort)0)); //Selector
            }

            base.LoadValues(rw);
        }

        /// <summary>
        /// Always writes the camera table, serialized as ConfKbdConfig.TypeEn.Camera. The mapping
        /// is written only when a mapping collection exists.
        /// </summary>
        public override void SaveValues()
        {
            List<RWValueContainer> SetList = new List<RWValueContainer>();

            SetList.Add(new RWValueContainer((OpCode)0xE21A0C31u, //Cam-Id table
                (ushort)1, m_valueCollection.KbdConfig.GetByteArray(Britetec.VidosLite.ConfigManager.RcppTools.ConfKbdConfig.TypeEn.Camera)));

            if (null != m_valueCollection.KbdConfigCameraMapping)
            {
                SetList.Add(new RWValueContainer((OpCode)0xE2540C31u,
                    (ushort)0, m_valueCollection.KbdConfigCameraMapping.GetByteArray())); //Selector
            }

            base.SaveValues(SetList);
        }

        /// <summary>
        /// A mapping is valid when no nonzero key is used twice. Zero is skipped because InitGUI
        /// shows "0" for cameras without a key. Example: values {1, 2, 1, 0, 0} count key 1 twice
        /// and give false, while the repeated 0 is allowed.
        /// </summary>
        public override bool IsValidData()
        {
            bool bRes = true;
            if (null != m_valueCollection.KbdConfigCameraMapping)
            {
                // Create a dictionary to count occurrences of each index
                Dictionary<ushort, int> indexCount = new Dictionary<ushort, int>();

                // Count occurrences of each index
                foreach (ushort index in m_valueCollection.KbdConfigCameraMapping.Items.Values)
                {
                    if (index != 0)
                    {
                        if (indexCount.TryGetValue(index, out int count))
                        {
                            indexCount[index] = count + 1;
                        }
                        else
                        {
                            indexCount.Add(index, 1);
                        }
                    }
                }

                // Check if any index occurs more than once
                foreach (var entry in indexCount)
                {
                    if (entry.Value > 1)
                    {
                        bRes = false;
                        break;
                    }
                }
            }
            string sMsg = null;
            string sMsgDetail = sMsg;
            if (!bRes)
                sMsg = tr("Duplicate map keys are found. Keys need to be unique.");

            // Called for both outcomes; when all keys are unique the message is null.
            SetStatus(ControlStatus.Error, sMsg, sMsgDetail);

            return bRes;
        }
        #endregion

        // Should be used instead of (m_device.SWVersionInt >= 4353)
        private bool UseOnvifUrl
        {
            get
            {
                // False without a decoder device. Example: 4352 gives false and 4353 gives true.
                // AddNodesToNsTree already lists ONVIF devices from 4352, so at exactly 4352 ONVIF
                // entries keep the plain stream address.
                if (null == m_device)
                    return false;

                return (m_device.SWVersionInt >= 4353);
            }
        }

        #region GUI

        /// <summary>
        /// Draws nothing without a decoder device. The first pass only counts cameras, so
        /// SetValmapControls creates one row per entry. The second pass fills each row from its
        /// ConfKbdConfigCameraStr and the device its URL points to.
        /// </summary>
        protected override void InitGUI()
        {
            if (null == m_device)
                return;

            SuspendLayout();

            // Reset on every call, because Edit runs InitGUI again after the list is rebuilt.
            m_missingValues.Clear();
            m_missingValuesRequestCount = 0;

            ValueMapCreator vmc = new ValueMapCreator();
            int row = 0;
            foreach (ConfKbdConfigCameraStr iter in m_valueCollection.KbdConfig.Cameras)
            {
                vmc.Add(row.ToString());
                row++;
            }
            SetValmapControls(vmc.Create(1));

            row = 0;
            foreach (ConfKbdConfigCameraStr iter in m_valueCollection.KbdConfig.Cameras)
            {
                GetSlave(ControlManagerTools.ComposeTarget(row, "Key")).ValueString = iter.Key.ToString();

                // Shows the camera's mapped key, or "0" when it has none. Without a mapping
                // collection the column is "0" and locked.
                IDynControl iDynControl = GetSlave(ControlManagerTools.ComposeTarget(row, "MapKey"));
                if (null != m_valueCollection.KbdConfigCameraMapping)
                {

                    ushort cameraIndex;
                    if (m_valueCollection.KbdConfigCameraMapping.Items.TryGetValue(iter.Key, out cameraIndex))
                    {
                        iDynControl.ValueString = cameraIndex.ToString();
                    }
                    else
                    {
                        iDynControl.ValueString = "0";
                    }
                }
                else
                {
                    iDynControl.ValueString = "0";
                    iDynControl.AlwaysDisabled = true;
                }

                Url url = iter.GetUrl();
                GetSlave(ControlManagerTools.ComposeTarget(row, "URL")).ValueString = url.URL;

                // The device lookup uses a copy of the URL with Suffix cleared, so only the ID
                // without the suffix is compared.
                Url urlNew = new Url(url.URL);
                urlNew.Suffix = null;
                IDevice device = DeviceManager.GetDeviceByUrlID(urlNew.ID);

                if (null != device)
                {
                    string sName = "";
                    if (device.Camera.Count > 1)
                    {
                        ISubDevice cam = null;
                        if (device.Camera.TryGetValue(iter.Line, out cam) && null != cam)
                        {
                            sName = device.Name + " / " + cam.Name;
                        }
                    }
                    if (string.IsNullOrEmpty(sName))
                        sName = device.Name;

                    GetSlave(ControlManagerTools.ComposeTarget(row, "Name")).ValueString = sName;

                    string id = "";
                    // Only Rcpp devices get a device ID. If the value is not cached, the cell
                    // stays empty and the device is queued for LoadMissingValues.
                    if (device.DeviceClassType == DeviceClassType.Rcpp)
                    {
                        RcpPlusValue v = device.GetDeviceValue(0x0025);
                        if (null != v)
                        {
                            id = v.GetString(0);
                            if (string.IsNullOrEmpty(id))
                                id = "";
                        }
                        else
                        {
                            if (!m_missingValues.ContainsKey(device))
                                m_missingValues.Add(device, "");
                        }

                    }
                    GetSlave(ControlManagerTools.ComposeTarget(row, "DeviceID")).ValueString = id;
                    GetSlave(ControlManagerTools.ComposeTarget(row, "Type")).ValueString = device.TypeInfo.Name;
                    GetSlave(ControlManagerTools.ComposeTarget(row, "CTN")).ValueString = device.CTN;
                }
                GetSlave(ControlManagerTools.ComposeTarget(row, "Line")).ValueString = iter.Line.ToString();
                GetSlave(ControlManagerTools.ComposeTarget(row, "Coder")).ValueString = iter.Coder.ToString();
                // The check is a substring match on the raw option text, so any option containing
                // "ONVIF" locks the coder column.
                if (iter.URLOptions.Contains("ONVIF")) //In a perfect world should use ConfKbdConfigCameraStr.IsONVIF property. Bad for legacy config.
                    GetSlave(ControlManagerTools.ComposeTarget(row, "Coder")).AlwaysDisabled = true;
                GetSlave(ControlManagerTools.ComposeTarget(row, "Preset")).ValueString = iter.Preset.ToString();

                Dictionary<string, string> urlOptions = iter.GetUrlOptions();
                // ONVIF entries carry their transport in the options, so the protocol and
                // multicast columns are hidden.
                if (urlOptions.TryGetValue("type", out var type) && type == "ONVIF")
                {
                    GetSlave(ControlManagerTools.ComposeTarget(row, "Protocol")).Visible = false;
                    GetSlave(ControlManagerTools.ComposeTarget(row, "Multicast")).Visible = false;
                }
                else
                {
                    var vUrl = iter.GetUrl();
                    var proto = vUrl.Protocol;

                    urlOptions.TryGetValue("protocol", out var urlProtocol);

                    // Without a protocol option the default comes from the URL scheme: http and
                    // https give "tcp", rcpp gives "udp". Any other scheme leaves the protocol
                    // empty.
                    if (string.IsNullOrEmpty(urlProtocol))
                    {
                        if (proto == "http" || proto == "https")
                        {
                            urlProtocol = "tcp";
                        }
                        else if (proto == "rcpp")
                        {
                            urlProtocol = "udp";
                        }
                    }

                    GetSlave(ControlManagerTools.ComposeTarget(row, "Protocol")).ValueString = urlProtocol;

                    string multicast = "";
                    // Multicast is hidden and empty only for "tcp". For "udp", and also for an
                    // empty protocol, the stored option is used, or "true" when it is missing.
                    // Example: an rcpp URL with no options shows udp and multicast "true".
                    if (urlProtocol == "tcp")
                    {
                        GetSlave(ControlManagerTools.ComposeTarget(row, "Multicast")).Visible = false;
                    }
                    else
                    {
                        urlOptions.TryGetValue("multicast", out multicast);
                        if (string.IsNullOrEmpty(multicast))
                            multicast = "true";
                    }

                    GetSlave(ControlManagerTools.ComposeTarget(row, "Multicast")).ValueString = multicast;

                }
                row++;
            }

            ResumeLayout();

            // Set only after all rows are filled, which opens OnValueChanged to user edits.
            m_guiInitialized = true;

            if (m_missingValues.Count > 0)
            {
                // Started after the rows exist, since the answers are written into the DeviceID
                // column.
                LoadMissingValues();
            }

        }

        #endregion

        #region Edit handling

        /// <summary>
        /// Builds a left-tree node whose Tag is a default table entry for the device and line, with
        /// key 0. ONVIF devices get one node whose ID is the URL ID, and no CTN or line column.
        /// Other devices get one node per line with ID "urlID|line", the form ParseNodeTag splits.
        /// </summary>
        private CNode CreateNodeDevice(IDevice device, int line = 1)
        {
            if (null == device)
                return null;

            var camera = new ConfKbdConfigCameraStr((byte)line, 1, 0, (device as IDeviceBase).URL.URL, 0); // create as default configuration

            if (null != device.OnvifDeviceClass)
            {
                // Marks the entry so that dropping or double-clicking it opens the stream dialog.
                camera.IsONVIF = true;
            }

            CNode node = null;

            if (device.OnvifDeviceClass != null)
            {
                node = new CNode(device.Name, (device as IDeviceBase).URL.ID, camera)
                {
                    ColText = new SortedList<int, string>
                        {
                            {0, device.Name},
                            {1, (device as IDeviceBase).URL.ID},
                            {2, (device as IDeviceBase).TypeStringOEM},
                            {3, ""}
                        }
                };

            }
            else
            {
                node = new CNode(GetCameraName(device, line), (device as IDeviceBase).URL.ID + "|" + (line).ToString(), camera)
                {
                    ColText = new SortedList<int, string>
                        {
                            {0, GetCameraName(device, line)},
                            {1, (device as IDeviceBase).URL.ID},
                            {2, (device as IDeviceBase).TypeStringOEM},
                            {3, device.CTN},
                            {4, line.ToString()}
                        }
                };
            }

            return node;
        }

        /// <summary>
        /// Builds a right-tree slot node whose ID and first column are the slot number. Edit later
        /// takes the camera key from this ID.
        /// </summary>
        private CNode CreateNodeCamera(string id, ushort index, string name, object tag)
        {
            CNode node = new CNode(index.ToString(), id, tag)
            {
                ColText = new SortedList<int, string>
                    {
                        {0, index.ToString()},
                        {1, name}
                    }
            };

            return node;
        }

        /// <summary>
        /// An empty URL marks a free slot. Edit drops such entries, and the double-click handler
        /// looks for them.
        /// </summary>
        ConfKbdConfigCameraStr CreateDefaultKbdConfigCamera(ushort key)
        {
            return new ConfKbdConfigCameraStr(1, 1, 0, "", key); // create as default configuration
        }

        /// <summary>
        /// Fills TargetUrl and UrlOptions of a stream choice. Without useOnvifUrl the target is the
        /// RTSP address and the options are just "type=ONVIF". With it, the options become
        /// "type=ONVIF onvifTransportProtocol=P onvifProfileToken=T" and the target is the device's
        /// HTTP address, tried first with Secure and then without. The device's username and
        /// password are copied onto the target.
        /// </summary>
        public static void CreateStreamURL(IDevice device, RtspStreamInfo rtspInfo, bool useOnvifUrl)
        {
            var url = new Url(rtspInfo.RtspUrl);
            string urlOptions = "type=ONVIF";
            if (useOnvifUrl)
            {
                urlOptions = urlOptions + " " + string.Format("onvifTransportProtocol={0} onvifProfileToken={1}",
                                            rtspInfo.Protocol,
                                            rtspInfo.ProfileToken
                                    );
            }

            if (useOnvifUrl)
            {

                string url2 = device.OnvifDeviceClass.GetDeviceHttpURI(rtspInfo.Secure);
                if (string.IsNullOrEmpty(url2))
                    url2 = device.OnvifDeviceClass.GetDeviceHttpURI(!rtspInfo.Secure);

                url = new Url(url2);

            }

            if (null != device)
            {
                url.Username = (device as IDeviceBase).URL.Username;
                url.SecurePassword = (device as IDeviceBase).URL.SecurePassword;
            }

            rtspInfo.TargetUrl = url;
            rtspInfo.UrlOptions = urlOptions;

        }

        /// <summary>
        /// Gives the dialog its own copy of an entry, with the same values and key, so that nothing
        /// in m_valueCollection changes before OK. With a stream choice, the copy is marked ONVIF
        /// and its URL and options come from the choice.
        /// </summary>
        ConfKbdConfigCameraStr CopyKbdConfigCamera(IDevice device, ConfKbdConfigCameraStr camera, RtspStreamInfo rtspInfo = null)
        {
            ConfKbdConfigCameraStr kbdc = new ConfKbdConfigCameraStr(camera.ValueArray, camera.Key);

            if (null != rtspInfo && null != rtspInfo.TargetUrl)
            {
                kbdc.IsONVIF = true;
                rtspInfo.TargetUrl.UseUnsafe((u) =>
                {
                    kbdc.SetUrl(u, rtspInfo.UrlOptions);
                });
            }

            return kbdc;
        }

        /// <summary>
        /// Splits a "urlID|line" tag. It returns false for null, empty, or any text that does not
        /// give exactly two parts. Example: "abc|2" gives "abc" and "2"; "abc" and "a|b|c" give
        /// false.
        /// </summary>
        private bool ParseNodeTag(object oTag, ref string urlID, ref string line)
        {
            if (null == oTag)
                return false;

            string sNode = oTag.ToString();

            if (string.IsNullOrEmpty(sNode))
                return false;

            string[] split = sNode.Split("|".ToCharArray());

            if (split.Length != 2)
                return false;

            urlID = split[0];
            line = split[1];

            return true;
        }

        /// <summary>
        /// Returns null for devices without ONVIF support and when the user cancels the dialog.
        /// </summary>
        RtspStreamInfo GetRtspStream(IDevice device)
        {
            if (null == device || null == device.OnvifDeviceClass)
                return null;

            GetStreamUriDialog dlgStreamUri = new GetStreamUriDialog(device, m_device, UseOnvifUrl);
            IxdalinDialog.SetStartPosition(dlgStreamUri);

            if (DialogResult.OK != dlgStreamUri.ShowDialog())
                return null;

            return dlgStreamUri.RtspInfo;
        }

        /// <summary>
        /// Inserts the key or overwrites its value, so each option appears once.
        /// </summary>
        private void SetUrlOption(Dictionary<string, string> urlOptions, string key, string val)
        {
            if (urlOptions.ContainsKey(key))
            {
                urlOptions[key] = val;
            }
            else
            {
                urlOptions.Add(key, val);
            }
        }

        /// <summary>
        /// Shows the list editor, then rebuilds the camera table from the right tree if the user
        /// presses OK. Slots are keyed by their number, and the handlers registered below do all
        /// changes inside the dialog.
        /// </summary>
        private void Edit()
        {
            DoubleTreeEditorDialog dlg = new DoubleTreeEditorDialog(
                new InitialParams(ControlCapabilitiesEn.IsSorted | ControlCapabilitiesEn.Enabled | ControlCapabilitiesEn.Rename, null),
                new InitialParams(ControlCapabilitiesEn.CreateLabel, null))
            {
                Width = 1050,
                Text = tr("Edit camera list")
            };
            dlg.Editor.SplitContainer.SplitterDistance = 750;
            dlg.Editor.LabelLeft.Text = tr("Available devices");
            dlg.Editor.LabelRight.Text = tr("Allocated devices");

            dlg.Editor.dragDropHandleNodes += new DragDropHandleNodesDelegate(Editor_dragDropHandleNodes);
            dlg.Editor.treeKeyUp += new TreeKeyUpDelegate(Editor_treeKeyUp);
            dlg.Editor.treeMouseDoubleClick += new TreeMouseDoubleClickDelegate(Editor_treeMouseDoubleClick);

            // Left Tree
            List<KeyValuePair<string, int>> columns;
            dlg.Editor.TreeControlLeft.TreeView.MultiSelect = true;
            dlg.Editor.TreeControlLeft.AllowDrop = true;
            dlg.Editor.TreeControlLeft.DragDropEnabled = false;
            dlg.Editor.TreeControlLeft.NoDropToOwnTree = true;
            dlg.Editor.TreeControlLeft.NoDropToChildNodes = true;
            columns = new List<KeyValuePair<string, int>>
                {
                    new KeyValuePair<string, int>(tr("Name"),-35),
                    new KeyValuePair<string, int>(tr("URL"),-20),
                    new KeyValuePair<string, int>(tr("Type"),-35),
                    new KeyValuePair<string, int>(tr("CTN"),-10),
                    new KeyValuePair<string, int>(tr("Line"),-9)
                };
            dlg.Editor.TreeControlLeft.AddColumnHeads(columns);
            // Sorted by the URL column, column 1, with the IP address comparer.
            dlg.Editor.TreeControlLeft.AddSortComparer("IpAddressAdvTreeComparer", 1);

            //Right Tree
            dlg.Editor.TreeControlRight.TreeView.MultiSelect = true;
            dlg.Editor.TreeControlRight.AllowDrop = true;
            dlg.Editor.TreeControlRight.DragDropEnabled = false;
            dlg.Editor.TreeControlRight.NoDropToChildNodes = true;
            columns = new List<KeyValuePair<string, int>>
                {
                    new KeyValuePair<string, int>(tr("No"),-20),
                    new KeyValuePair<string, int>(tr("Name"),-80)
                };
            dlg.Editor.TreeControlRight.AddColumnHeads(columns);

            // Fill Tree
            List<CNode> nodes = new List<CNode>();

            // Scans keys 1 to 128. Existing cameras are always listed, with "<Out of range>" above
            // the licensed channel count; free slots are only added up to that count. Example: 16
            // licensed channels and a camera at key 20 give slots 1–16 plus 20.
            for (ushort i = 1; i <= 128; i++)
            {
                var iter = m_valueCollection.KbdConfig.GetCameraByKey(i);

                if (null != iter)
                    {
                        string name = GetCameraName(iter);
                        if (i > m_valueCollection.LicensedChannelsInDecoderGroup)
                            name += " " + tr("<Out of range>");

                        nodes.Add(CreateNodeCamera(i.ToString(), i, name, CopyKbdConfigCamera(null, iter)));
                }
                else if (i <= m_valueCollection.LicensedChannelsInDecoderGroup)
                {
                    nodes.Add(CreateNodeCamera(i.ToString(), i, "", CreateDefaultKbdConfigCamera(i)));
                }
            }

            dlg.Editor.TreeControlRight.AddNodes(nodes, true);

            AddNodesToNsTree(dlg.Editor.TreeControlLeft);

            // Set before the timer starts, so its first tick already proceeds.
            m_editDialogLoaded = true;

            // Polls only when no scan has finished yet and no poll is running. System.Timers.Timer
            // ticks on a pool thread, so the tree is rebuilt through Invoke once a scan time
            // appears, and the timer is stopped and dropped first.
            if (NetworkScanRcpPlusDevices.DateTimeOfLastScan == DateTime.MinValue && null == m_updateNsListTimer)
            {
                m_updateNsListTimer = new System.Timers.Timer(1000);

                m_updateNsListTimer.Elapsed += (object s, ElapsedEventArgs e) =>
                {
                    if (!m_editDialogLoaded)
                        return;

                    if (NetworkScanRcpPlusDevices.DateTimeOfLastScan != DateTime.MinValue)
                    {
                        m_updateNsListTimer.Stop();
                        m_updateNsListTimer.Dispose();
                        m_updateNsListTimer = null;

                        dlg.Editor.Invoke(new MethodInvoker(() =>
                        {
                            dlg.Editor.TreeControlLeft.RemoveNodes();
                            AddNodesToNsTree(dlg.Editor.TreeControlLeft);
                        }));
                    }

                };

                m_updateNsListTimer.Start();
            }

            List<CNode> camNodeList = null;
            DialogResult result;
            // Only OK hands the slots back; cancel leaves the configuration untouched.
            result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                camNodeList = dlg.Editor.TreeControlRight.GetNodes();
            }

            // Cleared after the dialog closes, so a timer tick that still arrives does nothing.
            m_editDialogLoaded = false;
            dlg.Dispose();

            if (null == camNodeList)
                return;

            // Rebuilt in slot order, skipping free slots, with each key taken from the node ID.
            // Example: slot 1 free and slot 2 holding a URL give one camera with key 2.
            m_valueCollection.KbdConfig.Cameras.Clear();

            foreach (var node in camNodeList)
            {
                ConfKbdConfigCameraStr camera = (ConfKbdConfigCameraStr)node.Tag;
                if (!string.IsNullOrEmpty(camera.URL))
                {
                    m_valueCollection.KbdConfig.Cameras.Add(new ConfKbdConfigCameraStr(camera.ValueArray, node.ID.ToUInt16()));
                }
            }

            if (null != m_valueCollection.KbdConfigCameraMapping)
            {
                List<UInt16> keyList = new List<UInt16>();
                foreach (var iter in m_valueCollection.KbdConfig.Cameras)
                {
                    keyList.Add(iter.Key);
                }

                // Brings the key mapping in line with the keys that remain.
                m_valueCollection.KbdConfigCameraMapping.Remap(keyList);
            }


            InitGUI();

            SetValueChanged();
        }

        /// <summary>
        /// Lists the devices DeviceManager knows, excluding only AudioCameraCAP devices that have
        /// cameras. ONVIF devices give one node, and only when the decoder version is at least
        /// 4352. Other devices give one node per camera, using the camera's ID as line, so a device
        /// with no cameras adds nothing.
        /// </summary>
        private void AddNodesToNsTree(DynTreeControl tree)
        {
            List<CNode> nodes = new List<CNode>();

            var scrps = DeviceManager.GetDevicesArr();

            foreach (IDevice device in scrps)
            {
                if (device.Camera.Count <= 0 || (device.Type != DeviceType.AudioCameraCAP))
                {

                    if (null != device.OnvifDeviceClass)
                    {
                        if (m_device.SWVersionInt >= 4352) //TCP over RTSP supported
                        {
                            nodes.Add(CreateNodeDevice(device, 1));
                        }
                    }
                    else
                    {
                        foreach (var cam in device.Camera)
                        {
                            nodes.Add(CreateNodeDevice(device, cam.Value.ID));
                        }
                    }
                }
            }

            tree.AddNodes(nodes, true);
            tree.Sort(1, eSortDirection.Ascending);
        }

        /// <summary>
        /// Returns one result per dragged node. On the right tree the nodes fill consecutive slots
        /// from the target slot. Example: three nodes dropped on slot 5 land in 5, 6 and 7, and any
        /// slot number with no node is ignored. Dropping onto the left tree empties the source
        /// slots.
        /// </summary>
        private List<DragDropHandleNodesResult> Editor_dragDropHandleNodes(DragDropHandleNodesEventArgs e)
        {
            List<DragDropHandleNodesResult> nodes = new List<DragDropHandleNodesResult>();

            int destNodeIndex = -1;
            if (null != e.DestinationNode)
            {
                destNodeIndex = e.DestinationNode.ID.ToUInt16();
            }

            foreach (CNode sourceNode in e.SourceNodes)
            {
                var node = new DragDropHandleNodesResult(sourceNode);
                nodes.Add(node);

                ConfKbdConfigCameraStr sourceCam = (ConfKbdConfigCameraStr)sourceNode.Tag;

                //Destination A: right tree
                if (e.DestinationTree.Name == "TreeControlRight")
                {
                    IDevice device = null;
                    RtspStreamInfo rtspInfo = null;

                    if (sourceCam.IsONVIF)
                    {
                        // ONVIF entries are accepted only when dragged alone, since each one needs
                        // its own stream dialog.
                        if (e.SourceNodes.Count != 1)
                        {
                            node.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                            continue;
                        }

                        device = DeviceManager.GetDeviceByUrlID(sourceCam.GetUrl().ID);

                        if (null != device && null != device.OnvifDeviceClass && sourceCam.IsONVIF)
                        {
                            rtspInfo = GetRtspStream(device);

                            if (null == rtspInfo)
                            {
                                node.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                                continue;
                            }
                        }
                    }

                    // A drop with no target node is ignored.
                    if (destNodeIndex < 0)
                    {
                        node.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                        continue;
                    }

                    CNode destNode = e.DestinationTree.GetNode(destNodeIndex.ToString());
                    if (null == destNode)
                    {
                        node.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                        continue;
                    }


                    if (null == device)
                    {
                        device = DeviceManager.GetDeviceByUrlID(sourceCam.GetUrl().ID);
                    }
                    // The name falls back to the URL ID when no device is found, when the name is
                    // empty, or when it is "Camera 1". A stream choice is named "profile,
                    // protocol".
                    string name = sourceCam.GetUrl().ID;

                    if (null != device)
                    {
                        if (null != rtspInfo)
                        {
                            name = rtspInfo.ProfileName + ", " + rtspInfo.ProtocolName;
                        }
                        else
                        {
                            name = GetCameraName(device, sourceCam.Line);
                        }
                        if (string.IsNullOrEmpty(name) || name == "Camera 1")
                            name = sourceCam.GetUrl().ID;
                    }

                    node.NewDestinationNode = CreateNodeCamera(destNode.ID, (ushort)destNodeIndex, name, CopyKbdConfigCamera(device, sourceCam, rtspInfo));
                    node.ReplaceDestinationNode = destNode;

                    // A move inside the right tree leaves a free slot behind. From the left tree
                    // the source stays, so a device can fill several slots.
                    if (e.SourceTree.Name == "TreeControlRight")
                    {
                        ushort sourceKeyCode = sourceNode.ID.ToUInt16();
                        //clear source node
                        node.NewSourceNode = CreateNodeCamera(sourceKeyCode.ToString(), sourceKeyCode, "", CreateDefaultKbdConfigCamera(sourceCam.Key));
                        node.ReplaceSourceNode = sourceNode;
                    }
                    else //source tree A: left table
                    {
                        node.RemoveSourceNode = false;
                    }

                    ++destNodeIndex;
                    continue;
                }
                else
                {
                    // Dragging a slot out to the left tree replaces it with a free slot under the
                    // same number.
                    ushort sourceKeyCode = sourceNode.ID.ToUInt16();

                    node.NewSourceNode = CreateNodeCamera(sourceKeyCode.ToString(), sourceKeyCode, "", CreateDefaultKbdConfigCamera(sourceCam.Key));
                    node.ReplaceSourceNode = sourceNode;
                }
            }


            return nodes;
        }

        /// <summary>
        /// Delete empties the selected right-tree slots and keeps their numbers. Nodes with a null
        /// or empty tag are skipped.
        /// </summary>
        private void Editor_treeKeyUp(Controls.DoubleTreeEditor editor, DynTreeControl tree, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Delete:
                    {
                        if (tree.Name != "TreeControlRight")
                            return;

                        List<CNode> nodes = tree.GetSelectedNodes();

                        foreach (var n in nodes)
                        {
                            if (null == n.Tag)
                                continue;

                            if (string.IsNullOrEmpty(n.Tag.ToString()))
                                continue;

                            ConfKbdConfigCameraStr cam = (ConfKbdConfigCameraStr)n.Tag;

                            CNode node = CreateNodeCamera(n.ID, n.ID.ToUInt16(), "", CreateDefaultKbdConfigCamera(cam.Key));

                            tree.ReplaceNode(n, node);

                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Puts the first selected left-tree entry into the first free slot on the right. ONVIF
        /// entries first need a stream choice, and nothing happens when no slot is free.
        /// </summary>
        private void Editor_treeMouseDoubleClick(Controls.DoubleTreeEditor editor, DynTreeControl tree, MouseEventArgs e)
        {
            switch (tree.Name)
            {
                case "TreeControlLeft":
                    {
                        List<CNode> nodes = tree.GetSelectedNodes();

                        if (nodes.Count == 0)
                            return;

                        CNode node = nodes[0];

                        ConfKbdConfigCameraStr cam = (ConfKbdConfigCameraStr)node.Tag;
                        IDevice device = DeviceManager.GetDeviceByUrlID(cam.GetUrl().ID);

                        RtspStreamInfo rtspInfo = null;
                        if (null != device && null != device.OnvifDeviceClass && cam.IsONVIF)
                        {
                            rtspInfo = GetRtspStream(device);

                            if (null == rtspInfo)
                                return;
                        }

                        List<CNode> nodesRight = editor.TreeControlRight.GetNodes();
                        foreach (var nRight in nodesRight)
                        {
                            ConfKbdConfigCameraStr camRight = (ConfKbdConfigCameraStr)nRight.Tag;

                            // The first slot with an empty URL takes the entry; the loop stops
                            // there.
                            if (string.IsNullOrEmpty(camRight.URL))
                            {
                                ushort index;
                                index = nRight.ID.ToUInt16();
                                string name = cam.GetUrl().ID;
                                if (null != device)
                                {
                                    if (null != rtspInfo)
                                    {
                                        name = rtspInfo.ProfileName + ", " + rtspInfo.ProtocolName;
                                    }
                                    else
                                    {
                                        name = GetCameraName(device, cam.Line);
                                    }
                                    if (string.IsNullOrEmpty(name) || name == "Camera 1")
                                        name = cam.GetUrl().ID;
                                }
                                CNode cnodeNew = CreateNodeCamera(nRight.ID, index, name, CopyKbdConfigCamera(device, cam, rtspInfo));

                                editor.TreeControlRight.ReplaceNode(nRight, cnodeNew);

                                break;
                            }
                        }
                        break;
                    }
            }
        }

        #endregion

        #region Load missing device info
        /// <summary>
        /// Asks each queued device once for its value, counting one open request per device.
        /// </summary>
        private void LoadMissingValues()
        {
            foreach (var kv in m_missingValues)
            {
                ++m_missingValuesRequestCount;
                kv.Key.ReadDeviceValue("rcpp:00251430n0", GetValueOptions(new Device.ValueResponseEvent(ValueResponseMissingValues)));
            }
        }

        /// <summary>
        /// Records a device ID answer. It ignores answers while frozen, from another session (0
        /// counts as any session), or with no Sync target. When the last open request is answered,
        /// a layout update is posted to the UI thread.
        /// </summary>
        public void ValueResponseMissingValues(string id, object val, Utility.ValueOptions vo)
        {
            if (State == ControlState.Freeze)
                return;

            if (vo.SessionID != 0 && vo.SessionID != Info.IDynParentControl.SessionID)
                return;

            if (null == Info.IDynParentControl.Sync)
                return;

            if (m_missingValues.ContainsKey(vo.Device))
            {
                // Counted down only for queued devices, so answers from other devices leave the
                // count unchanged. A null answer is stored as "".
                --m_missingValuesRequestCount;
                m_missingValues[vo.Device] = (null != val ? val.ToString() : "");
            }

            // Example: two queued devices give a count of 2, and the rows are refreshed once,
            // after the second answer.
            if (0 == m_missingValuesRequestCount)
            {
                EventHandler Buffer = delegate
                {
                    SuspendLayout();

                    int index = 0;
                    foreach (var cam in m_valueCollection.KbdConfig.Cameras)
                    {
                        Url urlOrg = cam.GetUrl();

                        // Finds the device the same way InitGUI does, so each index points at the
                        // same row.
                        Url urlNew = new Url(urlOrg.URL);
                        urlNew.Suffix = null;
                        IDevice device = DeviceManager.GetDeviceByUrlID(urlNew.ID);

                        string id;
                        if (null != device && m_missingValues.TryGetValue(device, out id))
                        {
                            GetSlave(ControlManagerTools.ComposeTarget(index, "DeviceID")).ValueString = id;
                        }

                        ++index;
                    }

                    ResumeLayout();
                };
                Info.IDynParentControl.Sync.BeginInvoke(Buffer, null);
            }

        }
        #endregion

    }
}

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    using Britetec.VidosLite.ConfigManager.Onvif;
    using RtspStreamInfo = Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.CmIpMatrixCamera.RtspStreamInfo;

    /// <summary>
    /// Lets the user pick the media profile and the transport of an ONVIF camera's stream for the
    /// IP matrix decoder. The stream address of a choice is asked from the camera; OK is possible
    /// once it is known, and RtspInfo then holds the choice with its target URL.
    /// </summary>
    public class GetStreamUriDialog : IxdalinDialog
    {
        /// <summary>
        /// The ONVIF camera whose stream is chosen.
        /// </summary>
        private readonly IDevice m_device;
        private readonly bool m_useOnvifUrl;
        private readonly System.Windows.Forms.ComboBox m_profiles = new System.Windows.Forms.ComboBox();
        private readonly System.Windows.Forms.ComboBox m_protocols = new System.Windows.Forms.ComboBox();
        private readonly System.Windows.Forms.Label m_status = new System.Windows.Forms.Label();

        /// <summary> The chosen stream; set when the dialog closes with OK. </summary>
        public RtspStreamInfo RtspInfo { get; private set; }

        /// <summary>
        /// Translation scope shared by all strings of this dialog.
        /// </summary>
        static string tr(string text) { return Translator.Translate("GetStreamUriDialog", text); }

        /// <summary>
        /// Lays out two label and combo rows 2.5 rem apart, with a status line below and the
        /// buttons under it. The combos show the Name of each item. Choosing an item reruns
        /// UpdateStreamUrl, which does nothing before the window exists; OnShown covers the first
        /// choice.
        /// </summary>
        public GetStreamUriDialog(IDevice device, IDevice decoder, bool useOnvifUrl)
        {
            m_device = device;
            m_useOnvifUrl = useOnvifUrl;

            this.SuspendLayout();
            Width = WinUtil.REM(28);
            Title = tr("Stream of") + " " + device.Name;

            var labels = new[] { tr("Profile"), tr("Transport") };
            var boxes = new[] { m_profiles, m_protocols };
            for (int i = 0; i < boxes.Length; i++)
            {
                Controls.Add(new System.Windows.Forms.Label { Text = labels[i], Bounds = new System.Drawing.Rectangle(REM_1_5, m_dividerY + REM_1 + i * REM_2_5, WinUtil.REM(7), REM_2) });
                boxes[i].DropDownStyle = ComboBoxStyle.DropDownList;
                boxes[i].DisplayMember = "Name";
                boxes[i].SetBounds(WinUtil.REM(9), m_dividerY + REM_1 + i * REM_2_5, WinUtil.REM(17.5), REM_2);
                boxes[i].SelectedIndexChanged += (s, e) => UpdateStreamUrl();
                Controls.Add(boxes[i]);
            }
            m_status.Bounds = new System.Drawing.Rectangle(REM_1_5, m_dividerY + REM_1 + 2 * REM_2_5, WinUtil.REM(25), REM_2);
            Controls.Add(m_status);
            Height = m_status.Bottom + REM_1 + m_buttonHigh + m_buttonMarginBottom;

            Dictionary<string, DialogResult> buttonMap = new Dictionary<string, DialogResult>();
            buttonMap.Add(tr("Cancel"), DialogResult.Cancel);
            buttonMap.Add(tr("OK"), DialogResult.OK);
            AddButtons(buttonMap);
            // Stays disabled until a stream address is known for the current choice.
            m_buttons[DialogResult.OK].Enabled = false;

            foreach (var profile in device.OnvifDeviceClass.MediaProfiles.GetProfiles())
                m_profiles.Items.Add(profile);
            foreach (var protocol in device.OnvifDeviceClass.GetStreamProtocols())
                m_protocols.Items.Add(protocol);
            // With no profiles, UpdateStreamUrl finds no selection, so OK stays disabled.
            if (m_profiles.Items.Count == 0)
                m_status.Text = tr("The device has no media profile.");
            else
                m_profiles.SelectedIndex = 0;
            if (m_protocols.Items.Count > 0)
                m_protocols.SelectedIndex = 0;

            this.ResumeLayout(true);
        }

        /// <summary>
        /// OK is enabled when the chosen profile and transport have a stream address; one not
        /// asked for yet is asked from the device, and this runs again when the answer is in.
        /// </summary>
        private void UpdateStreamUrl()
        {
            var profile = m_profiles.SelectedItem as OCNameToken;
            var protocol = m_protocols.SelectedItem as StringPairObject;
            // The first choice is looked up once the dialog is shown, so that the answer finds a
            // window to come back to.
            if (!IsHandleCreated || IsDisposed || profile == null || protocol == null)
                return;

            // A non-null result means the address is already known and the choice can be
            // confirmed.
            Url url = m_device.OnvifDeviceClass.GetStreamUrl(profile.Token, protocol.Value);
            m_buttons[DialogResult.OK].Enabled = url != null;
            if (url != null)
            {
                m_status.Text = "";
                return;
            }

            m_status.Text = tr("Receiving the stream address...");
            // The answer may come on another thread, so it is handled through BeginInvoke. It is
            // skipped if the window is gone. On success the address is looked up again for the
            // same choice.
            m_device.OnvifDeviceClass.LoadStreamUri(profile.Token, protocol.Value, (bool successfull) =>
            {
                if (IsDisposed || !IsHandleCreated)
                    return;
                BeginInvoke(new Action(() =>
                {
                    // The answer may belong to a choice the user has left meanwhile.
                    if (profile != m_profiles.SelectedItem || protocol != m_protocols.SelectedItem)
                        return;
                    if (successfull)
                        UpdateStreamUrl();
                    else
                        m_status.Text = tr("The device gave no stream address.");
                }));
            });
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Runs the lookup for the first selection, which was skipped while the window had no
            // handle.
            UpdateStreamUrl();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Builds RtspInfo only when closing with OK, which is possible only after GetStreamUrl
            // gave an address for the selected pair. On any other close RtspInfo stays null.
            if (DialogResult == DialogResult.OK)
            {
                var profile = (OCNameToken)m_profiles.SelectedItem;
                var protocol = (StringPairObject)m_protocols.SelectedItem;
                var info = new RtspStreamInfo
                {
                    RtspUrl = m_device.OnvifDeviceClass.GetStreamUrl(profile.Token, protocol.Value).URL,
                    ProfileName = profile.Name,
                    ProfileToken = profile.Token,
                    ProtocolName = protocol.Name,
                    Protocol = protocol.Value,
                    Secure = (m_device as IDeviceBase).URL.Protocol == "https",
                };
                // Adds the stored target address and the option string before the choice is handed
                // out.
                DynLayout.SpecialControls.CmIpMatrixCamera.CreateStreamURL(m_device, info, m_useOnvifUrl);
                RtspInfo = info;
            }
            base.OnFormClosing(e);
        }
    }
}

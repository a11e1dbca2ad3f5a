/*
 * Finds the storage on a microVRM for a client device through a chain of asynchronous steps.
 * Discover stores the address and password, and step 1 looks up the microVRM and reads its
 * remote-device slot. Step 2 checks whether the client's IP already holds that slot; if not, it
 * may ask the user on the GUI thread which device to replace, then authenticate and write the
 * client's IP into the slot. Step 4 runs an SM_IscsiDevice discovery and step 5 reads the managed
 * storage list, filtered by the microVRM's address. Fields set by earlier steps (m_device,
 * m_rDevices, m_replaceIp) are read by later callbacks, so the steps depend on this order, and
 * outcomes go out through DiscoveryFinished and DiscoveryFinished2.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;
using System.Security;
using System.Collections.Concurrent;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    // MicroVRM device class to discovery a microVRM device
    public class MicroVrmDevice
    {
        #region Rcpp-Commands
        // For reading the PWD for iSCSI from a VJ4 device
        private const Britetec.RcpPlus.OpCode CONF_ISCSI_TARGET_PWD_READ = (Britetec.RcpPlus.OpCode)0x09CE1030;
        // For checking the login at the microVRM
        private const Britetec.RcpPlus.OpCode CONF_LANGUAGE = (Britetec.RcpPlus.OpCode)0x028B1030;
        #endregion

        // number of remote devices (always 1 for VRM/iSCSI)
        public const int NUM_REMOTE_DEVICES = 1;
       
        // microVRM-Device
        private IDevice m_device;
        // currently selected device (VIP-X1)
        private IDevice m_client;

        // List of available MicroVrms
        private List<StorageList.StorageDescriptor> m_storage;

        // For setting the iSCSI-part of a MicroVRM
        private string m_replaceIp;
        private int m_received;
        /// <summary>
        /// Password passed to Discover; it is forwarded to the iSCSI discovery in step 4 and used
        /// as the dialog's initial password. The password entered in the dialog does not replace
        /// it.
        /// </summary>
        private string m_pwd;
        /// <summary>
        /// Address of the microVRM, used for the device lookup in step 1, the replace dialog and
        /// the iSCSI discovery in step 4.
        /// </summary>
        private string m_ip;
        /// <summary>
        /// Remote-device slots read in step 1. The array is null until OnRemoteDeviceReadDone
        /// succeeds, so CheckPermission and both ReplaceRemoteDevice overloads need step 1 to have
        /// finished. A slot whose RemoteDevice.Index is n is stored at position n-1.
        /// </summary>
        private RecSpanManager.RemoteDevice[] m_rDevices;
        /// <summary>
        /// Control used to run the replace dialog on the GUI thread; when it is null, step 2 skips
        /// the dialog and goes straight to step 4.
        /// </summary>
        private Control m_parent;


        /// <summary>
        /// Second result callback: it receives null for FAIL, PROTECTED and WRONGPWD and the built
        /// TargetList for OK. Discover also runs when only this one is set.
        /// </summary>
        public SM_IscsiDevice.DiscoveryFinishedHandler2 DiscoveryFinished2;
        
        #region public members
        // For accessing results
        public List<StorageList.StorageDescriptor> Storage
        {
            // Filled only by OnManagedStorageReadDone with descriptors that match the microVRM's
            // address; cleared at the start of every Discover.
            get { return m_storage; }
        }
        // For accessing results
        public string Password
        {
            // Returns the password given to Discover, not a password typed into the replace
            // dialog.
            get { return m_pwd; }
        }
        // For accessing results
        public RecSpanManager.RemoteDevice[] AssignedRemoteDevices
        {
            get
            {
                // Null until the remote-device read of step 1 has succeeded.
                return m_rDevices;
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// The device passed in is the client whose access is being set up; the microVRM itself is
        /// looked up later by IP in step 1.
        /// </summary>
        public MicroVrmDevice(IDevice device, Control parent)
        {
            m_storage = new List<StorageList.StorageDescriptor>();

            m_client = device;
            m_parent = parent;
        }
        #endregion

        #region Public
        public delegate void DiscoveryFinishedHandler(SM_IscsiDevice.DiscoveryState success, MicroVrmDevice device);
        public event DiscoveryFinishedHandler DiscoveryFinished;
        // entry point -> starts discovery
        public void Discover(string ip, string password)
        {
            // With no listener on either callback nothing could receive the result, so the method
            // returns before any device traffic.
            if (DiscoveryFinished == null&&DiscoveryFinished2 == null)
            {
                return;
            }
            m_ip = ip;
            m_pwd = password;
            // Cleared so that repeated discoveries on the same instance do not pile up descriptors
            // from earlier runs.
            m_storage.Clear();
            // start at step 1
            DiscoveryStep1();
        }

        // static method to determine whether a device is acceptable for a microVRM-discovery
        public static bool IsMicroVrm(IDevice d)
        {
            // Two-stage test: the device type must be in the list below, and then the device must
            // have the encoder feature and firmware that VersionTools.Compare ranks equal to or
            // newer than the given version (a result of 0 or more).
            bool isVrm = false;

            // rough check
            switch (d.Type)
            {
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.iscJpeg4Encoder:
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.iscJpeg4EncoderMulti:
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.iscJpeg4EncoderStereo:
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.ilcH264Encoder:
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.ilcH264EncoderMulti:
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.ilcH264EncoderStereo:
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.iscJpeg4DomeXectuire:
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VJIP6000:
                    isVrm = true;
                    break;
                default:
                    isVrm = false;
                    break;
            }

            if (isVrm)
            {
                // inspect features -> excludes gateways
                bool hasEnc = d.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Encoder);
                // and firmware version
                bool validSW = 0 <= VersionTools.Compare(VersionTools.VersionType.VideoJetFirmware, d.SWVersion, "07500400");
                isVrm = hasEnc & validSW;
            }
            return isVrm;
        }
        // create an iscsi device out of a descriptor
        public static SM_IscsiDevice.IscsiLun CreateIscsiLunFromDescriptor(StorageList.StorageDescriptor desc)
        {
            // The LUN is named after the descriptor's LUN number, and its parent target is built
            // from the descriptor's target index.
            SM_IscsiDevice.IscsiLun lun = new SM_IscsiDevice.IscsiLun();
            lun.Name = desc.lun.ToString();
            lun.Parent = new SM_IscsiDevice.SM_IscsiTarget(desc.targetIdx);

            // ip is appended by ":microvrm" so that other classes can identify a microvrm
            lun.Parent.Address = desc.IpAddress + ":microvrm";

            return lun;
        }

        public delegate void PermissionWrittenHandler(bool success, MicroVrmDevice device);
        public event PermissionWrittenHandler PermissionWritten;

        /// <summary>
        /// Returns true when any slot holds exactly the given address. Slots with an empty address
        /// are skipped, so an empty argument never matches an empty slot.
        /// </summary>
        public bool CheckPermission(string remoteDeviceIp)
        {
            foreach (RecSpanManager.RemoteDevice rd in m_rDevices)
            {
                if (rd.IpAddress.Length > 0 && rd.IpAddress == remoteDeviceIp)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        private void DiscoveryStep1()
        {
            // The microVRM must already be known to DeviceManager; an unknown address or a device
            // that fails IsMicroVrm ends discovery with FAIL.
            m_device = DeviceManager.GetDeviceByIpAddress(m_ip);
            // check whether found device is a microVRM
            if (m_device == null || !IsMicroVrm(m_device))
            {
                if (DiscoveryFinished != null)
                {
                    DiscoveryFinished(SM_IscsiDevice.DiscoveryState.FAIL, this);
                }
                if (DiscoveryFinished2 != null)
                {
                    DiscoveryFinished2(SM_IscsiDevice.DiscoveryState.FAIL, null);
                }
                return;
            }

            // read the remote devices
            RecSpanManager recSpanMgr = new RecSpanManager(m_device);

            // The handler is attached before the read starts so the completion callback cannot be
            // missed; only NUM_REMOTE_DEVICES (one) slot is read.
            recSpanMgr.RemoteDeviceReadDone += OnRemoteDeviceReadDone;
            recSpanMgr.ReadRemoteDeviceInfo(NUM_REMOTE_DEVICES, false);
        }

        private void DiscoveryStep2()
        {
            // Fast path: the client already holds a slot, so no dialog or write is needed.
            if (CheckPermission(m_client.URL.IpAddress))
            {
                // client may access microvrm -> continue at the "normal" discovery
                DiscoveryStep4();
                return;
            }

            // Handed to the replace dialog and used in the decision below; it is true when the
            // microVRM's status is Authenticated.
            bool pwdRequired = (m_device.Status == DeviceStatus.Authenticated);

            // check whether a remote device is assigned
            bool hasIpAssigned = true;
            bool hasOwnIpAssigned = false;
            string[] ips = new string[m_rDevices.Length];
            for (int i = 0; i < ips.Length; i++)
            {
                ips[i] = m_rDevices[i].IpAddress;
                if (ips[i].Length == 0 || ips[i] == "0.0.0.0")
                {
                    hasIpAssigned = false;
                }
                if (ips[i] == m_client.URL.IpAddress)
                {
                    hasOwnIpAssigned = true;
                }
            }

            if (hasIpAssigned || !pwdRequired)
            {
                if (!hasOwnIpAssigned)
                {
                    // the replace dialog must run in the GUI-thread
                    if (m_parent != null)
                    {
                        // Control.Invoke runs this on the control's thread and blocks until the
                        // dialog has closed and this lambda has returned.
                        System.Action action = () =>
                        {
                            // open dialog
                            KickRemoteDeviceDialog dlg = new KickRemoteDeviceDialog(pwdRequired);
                            dlg.TargetIP = m_ip;
                            dlg.Password = m_pwd;
                            dlg.SetDeviceList(ips);
                            var res = dlg.ShowDialog(m_parent);
                            // set user choices
                            if (res == DialogResult.OK)
                            {
                                // start step 3 -> replace remote device and write pwd
                                m_replaceIp = dlg.GetSelectedDevice();
                                // m_replaceIp must be set before SetAuthentication, because the
                                // later write step (directly or through OnDeviceStatusChanged)
                                // looks up the slot holding this address.
                                SetAuthentication(SecureStringTools.SecureString(dlg.Password, false));
                            }
                            else
                            {
                                // abort
                                if (DiscoveryFinished != null)
                                {
                                    DiscoveryFinished(SM_IscsiDevice.DiscoveryState.FAIL, this);
                                }
                                if (DiscoveryFinished2 != null)
                                {
                                    DiscoveryFinished2(SM_IscsiDevice.DiscoveryState.FAIL, null);
                                }
                            }

                        };
                        m_parent.Invoke(action);
                    }
                    else
                    {
                        // Without a parent control no dialog can be shown, so discovery continues
                        // without writing a permission.
                        DiscoveryStep4();
                    }
                    return;
                }
            }

            // Device needs to release ownership
            if (!hasOwnIpAssigned)
            {
                // Step 3.0
                ReplaceRemoteDevice("0.0.0.0", m_client.URL.IpAddress);
            }
            else
            {
                // continue with step 4
                DiscoveryStep4();
            }
        }

        /// <summary>
        /// Runs the ordinary iSCSI discovery for the client against the microVRM address; the
        /// SM_IscsiDevice is a local object whose only link back is the event handler.
        /// </summary>
        private void DiscoveryStep4()
        {
            // run discovery to check microvrm
            SM_IscsiDevice m_IscsiDevice = new SM_IscsiDevice(m_client);
            // Completion arrives in OnNormalDiscoveryFinished, which decides whether step 5 runs.
            m_IscsiDevice.DiscoveryFinished += OnNormalDiscoveryFinished;
            m_IscsiDevice.Discover(m_ip, m_pwd);
        }

        private void DiscoveryStep5()
        {
            // read managed storage objects
            StorageList store = new StorageList(m_device);
            // Handler attached before the read is started; the result arrives in
            // OnManagedStorageReadDone.
            store.ManagedStorageReadDone += OnManagedStorageReadDone;
            store.UpdateManagedStorageList();
        }

        private void OnNormalDiscoveryFinished(SM_IscsiDevice.DiscoveryState success, SM_IscsiDevice device)
        {
            // PROTECTED and FAIL from the iSCSI discovery are passed straight to the listeners;
            // any other state continues with reading the managed storage.
            if (success == SM_IscsiDevice.DiscoveryState.PROTECTED)
            {
                if (DiscoveryFinished != null)
                {
                    DiscoveryFinished(SM_IscsiDevice.DiscoveryState.PROTECTED, this);
                }
                if (DiscoveryFinished2 != null)
                {
                    DiscoveryFinished2(SM_IscsiDevice.DiscoveryState.PROTECTED, null);
                }
            }
            else if (success == SM_IscsiDevice.DiscoveryState.FAIL)
            {
                if (DiscoveryFinished != null)
                {
                    DiscoveryFinished(SM_IscsiDevice.DiscoveryState.FAIL, this);
                }
                if (DiscoveryFinished2 != null)
                {
                    DiscoveryFinished2(SM_IscsiDevice.DiscoveryState.FAIL, null);
                }
            }
            else
            {
                // continue with step 5
                DiscoveryStep5();
            }
        }

        /// <summary>
        /// On a device that is not yet authenticated, the entered password is used to log in; on an
        /// authenticated device, it is only compared with the stored one before the slot is
        /// written.
        /// </summary>
        private void SetAuthentication(SecureString password)
        {
            // The USER must enter a PWD to get a VRM-access
            // or if we have already entered it, check it with the microVRM
            if (m_device.Status != DeviceStatus.Authenticated)
            {
                // leave if password is empty
                if (password.Length == 0) 
                {
                    // An empty password ends discovery as PROTECTED without contacting the device.
                    if (DiscoveryFinished != null)
                    {
                        DiscoveryFinished(SM_IscsiDevice.DiscoveryState.PROTECTED, this);
                    }
                    if (DiscoveryFinished2 != null)
                    {
                        DiscoveryFinished2(SM_IscsiDevice.DiscoveryState.PROTECTED, null);
                    }
                    return;
                }

                // device may have mantled webserver, login and check pwd
                m_device.statusChanged += OnDeviceStatusChanged;
                // Logs in as the "service" user with the entered password; the CONF_LANGUAGE read
                // acts as a probe that triggers the login. The status change is handled by
                // OnDeviceStatusChanged and a read error by OnResponse.
                m_device.URL.Username = "service";
                m_device.URL.SecurePassword = password;
                m_device.ReadDeviceValue(CONF_LANGUAGE, 2, new Britetec.VidosLite.ConfigManager.Utility.ValueOptions(OnResponse, null));
            }
            else
            {
                // compare pwd
                if (!SecureStringTools.IsEqual(m_device.URL.SecurePassword, password))
                {
                    // A password that differs from the one the device was authenticated with ends
                    // discovery as WRONGPWD and nothing is written.
                    if (DiscoveryFinished != null)
                    {
                        DiscoveryFinished(SM_IscsiDevice.DiscoveryState.WRONGPWD, this);
                    }
                    if (DiscoveryFinished2 != null)
                    {
                        DiscoveryFinished2(SM_IscsiDevice.DiscoveryState.WRONGPWD, null);
                    }
                }
                else
                {
                    // Password correct
                    // Step 3.x
                    ReplaceRemoteDevice(m_replaceIp, m_client.URL.IpAddress);
                }
            }
        }


        #region microVRM related
        #region microVRM-iSCSI Permission
        

        private void ReplaceRemoteDevice(string oldIp, string newIp)
        {
            for (UInt16 i = 0; i < m_rDevices.Length; i++)
            {
                if (m_rDevices[i].IpAddress == oldIp)
                {
                    ReplaceRemoteDevice(i, newIp);
                    return;
                }
            }
            
            if (PermissionWritten != null)
            {
                PermissionWritten(false, this);
            }
            if (DiscoveryFinished != null)
            {
                DiscoveryFinished(SM_IscsiDevice.DiscoveryState.FAIL, this);
            }
            if (DiscoveryFinished2 != null)
            {
                DiscoveryFinished2(SM_IscsiDevice.DiscoveryState.FAIL, null);
            }
        }

        /// <summary>
        /// idx is zero-based. An index at or beyond NUM_REMOTE_DEVICES raises
        /// PermissionWritten(false), and an index greater than the array length is reduced to the
        /// length.
        /// </summary>
        private void ReplaceRemoteDevice(UInt16 idx, string ip)
        {
            if (idx >= NUM_REMOTE_DEVICES)
            {
                if (PermissionWritten != null)
                {
                    PermissionWritten(false, this);
                }
            }

            if (idx > m_rDevices.Length)
            {
                idx = (UInt16)m_rDevices.Length;
            }

            RecSpanManager recSpanMgr = new RecSpanManager(m_device);
            recSpanMgr.RemoteDeviceWriteDone += OnRemoteDeviceWriteDone;
            // Slot number and RemoteDevice index are both idx+1 (idx 0 writes slot 1), which lets
            // OnRemoteDeviceWriteDone store the result back at Index-1.
            recSpanMgr.WriteRemoteDeviceInfo((UInt16)(idx + 1), new RecSpanManager.RemoteDevice(ip, idx + 1));
        }

        /// <summary>
        /// On success the cached slot is updated so CheckPermission sees the new address.
        /// PermissionWritten then fires with the result before discovery either goes on to step 4
        /// or ends with FAIL.
        /// </summary>
        private void OnRemoteDeviceWriteDone(RecSpanManager sender, bool success, RecSpanManager.RemoteDevice rDevice)
        {
            if (success)
            {
                m_rDevices[rDevice.Index - 1] = rDevice;
            }

            if (PermissionWritten != null)
            {
                PermissionWritten(success, this);
            }
            
            if (success)
            {
                // continue with discovery Step 3.2
                DiscoveryStep4();
            }
            else
            {
                if (DiscoveryFinished != null)
                {
                    DiscoveryFinished(SM_IscsiDevice.DiscoveryState.FAIL, this);
                }
                if (DiscoveryFinished2 != null)
                {
                    DiscoveryFinished2(SM_IscsiDevice.DiscoveryState.FAIL, null);
                }
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Built anew on every read: a single target with index 0 holding one LUN per stored
        /// descriptor. Each LUN is named after the descriptor's target index and sized from its
        /// file-system span, and its state is OWNER unless the manager status is ERROR, which gives
        /// UNKNOWN.
        /// </summary>
        public List<SM_IscsiDevice.SM_IscsiTarget> TargetList
        {
            get
            {
                List<SM_IscsiDevice.SM_IscsiTarget> storElements = new List<SM_IscsiDevice.SM_IscsiTarget>();
                SM_IscsiDevice.SM_IscsiTarget storage = new SM_IscsiDevice.SM_IscsiTarget(0);
                storElements.Add(storage);

                foreach (StorageList.StorageDescriptor elem in m_storage)
                {
                    SM_IscsiDevice.IscsiLun iscsiLun = new SM_IscsiDevice.IscsiLun();
                    iscsiLun.Name = elem.targetIdx.ToString();
                    iscsiLun.State = SM_IscsiDevice.IscsiLun.LunState.OWNER;
                    if (elem.mgrStatus == StorageList.StorageDescriptor.ManagerStatus.ERROR)
                    {
                        iscsiLun.State = SM_IscsiDevice.IscsiLun.LunState.UNKNOWN;
                    }
                    iscsiLun.SizeMB = elem.fsSpan.Size.ToString();
                    storage.AddDisk(iscsiLun);
                }
                return storElements;
            }
        }
        #region event handler
        private void OnDeviceStatusChanged(IDevice device, DeviceStatus status)
        {
            // Unsubscribed first so this handler runs only once for each login attempt made by
            // SetAuthentication.
            m_device.statusChanged -= OnDeviceStatusChanged;

            // failed to authenticate -> exit
            if (m_device.Status != DeviceStatus.Authenticated)
            {
                if (DiscoveryFinished != null)
                {
                    DiscoveryFinished(SM_IscsiDevice.DiscoveryState.PROTECTED, this);
                }
                if (DiscoveryFinished2 != null)
                {
                    DiscoveryFinished2(SM_IscsiDevice.DiscoveryState.PROTECTED, null);
                }
                return;
            }

            // continue with step 3
            ReplaceRemoteDevice(m_replaceIp, m_client.URL.IpAddress);
        }
        /// <summary>
        /// A successful read caches the slots and continues with step 2; a failed read ends
        /// discovery with FAIL.
        /// </summary>
        private void OnRemoteDeviceReadDone(RecSpanManager sender, bool success, RecSpanManager.RemoteDevice[] rDevices)
        {
            if (success)
            {
                m_received++;
                m_rDevices = rDevices;
                DiscoveryStep2();
            }
            else
            {
                if (DiscoveryFinished != null)
                {
                    DiscoveryFinished(SM_IscsiDevice.DiscoveryState.FAIL, this);
                }
                if (DiscoveryFinished2 != null)
                {
                    DiscoveryFinished2(SM_IscsiDevice.DiscoveryState.FAIL, null);
                }
            }
        }
        private void OnManagedStorageReadDone(StorageList sender, bool success, StorageList.StorageDescriptor[] storage)
        {
            // discovery finished -> send result
            if (success)
            {
                uint clientIp = Net.NetUtil.GetIpAddressInt(m_device.URL.IpAddress);
                // filter targets
                foreach (StorageList.StorageDescriptor elem in storage)
                {
                    // add target just to the list if there is no specific microVRM-Ip
                    // or it is the current Ip
                    if (elem.ipAddress == clientIp || elem.ipAddress == 0)
                    {
                        // add this ip just for Title in LunListForm
                        elem.ipAddress = clientIp;
                        elem._microVrmIp = clientIp;
                        m_storage.Add(elem);
                    }
                }
                if (DiscoveryFinished != null)
                {
                    DiscoveryFinished(SM_IscsiDevice.DiscoveryState.OK, this);
                }
                if (DiscoveryFinished2 != null)
                {
                    // This callback receives the target list built from the filtered m_storage
                    // rather than the MicroVrmDevice itself.
                    DiscoveryFinished2(SM_IscsiDevice.DiscoveryState.OK, this.TargetList);
                }
            }
            else
            {
                if (DiscoveryFinished != null)
                {
                    DiscoveryFinished(SM_IscsiDevice.DiscoveryState.FAIL, this);
                }
                if (DiscoveryFinished2 != null)
                {
                    DiscoveryFinished2(SM_IscsiDevice.DiscoveryState.FAIL, null);
                }
            }
        }
        /// <summary>
        /// Only a failed CONF_LANGUAGE probe is handled here, as WRONGPWD; a successful login
        /// continues through OnDeviceStatusChanged.
        /// </summary>
        private void OnResponse(string id, object val, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo)
        {
            if (vo.Error && Britetec.VidosLite.ConfigManager.RcppTools.RcppUtil.IsEqualTag(id, CONF_LANGUAGE))
            {
                if (DiscoveryFinished != null)
                {
                    DiscoveryFinished(SM_IscsiDevice.DiscoveryState.WRONGPWD, this);
                }
                if (DiscoveryFinished2 != null)
                {
                    DiscoveryFinished2(SM_IscsiDevice.DiscoveryState.WRONGPWD, null);
                }
            }
        }
        #endregion
    }
}

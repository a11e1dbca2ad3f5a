/*
 * Chooses how to discover the storage behind a url and starts that discovery; results go only to
 * the two handlers passed in. If DeviceManager knows the address as a micro VRM, a MicroVrmDevice
 * is used; otherwise a plain SM_IscsiDevice queries the address by IP. Discovery runs at
 * construction when the given control already has a handle, waits for HandleCreated otherwise, and
 * is not started without a control. IP and DevIP let callers compare the target address with the
 * device's own address.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    public class IscsiLunSelectorLogic
    {
        /// <summary>
        /// Set by the owning dialog when it closes; this class never reads it, and the owner's
        /// handlers check it instead.
        /// </summary>
        public bool Freeze = false;

        public uint IP;
        /// <summary>
        /// 0x7F000001 stays as DevIP when the device URL is not IPv4.
        /// </summary>
        public uint DevIP = 0x7F000001;
        public IDevice Device;

        string m_ipString;
        string m_password;

        private SM_IscsiDevice.DiscoveryFinishedHandler handlerIscsiFinished;
        private MicroVrmDevice.DiscoveryFinishedHandler handlerMicroVRMfinished;

        private Control m_parentControl;

        private ConfIscsiAuth m_confIscsiAuth = new ConfIscsiAuth();

        public static string tr(string text)
        {
            return Translator.Translate("StorageManagement:Main", text);
        }

        #region Constructors

        public IscsiLunSelectorLogic(IDevice device, string url, string password, Control parentControl, SM_IscsiDevice.DiscoveryFinishedHandler iscsiFinished, MicroVrmDevice.DiscoveryFinishedHandler microVRMfinished)
        {
            Device = device;
            m_ipString = url;
            IP = NetUtil.GetIpAddressInt(url);
            m_password = password;

            handlerIscsiFinished = iscsiFinished;
            handlerMicroVRMfinished = microVRMfinished;

            m_parentControl = parentControl;

            // get ip of device - discovery is only allowed if target ip differs from request ip (it's always != 0 for target devices)
            DevIP = 0x7F000001;
            if (Device.URL.IPVersion == Url.IPVersionEn.IPv4)
            {
                // to whom is this device connected -> look for ethernet connection 1
                string ip = "";
                // Device value 0x7C is read first; its first string is used as the address, and
                // the URL's address is the fallback when the device returns nothing.
                RcpPlusValue val = device.GetDeviceValue(0x7C);

                if (val != null)
                {
                    ip = val.GetString(0);
                }
                else
                {
                    ip = Device.URL.IpAddress;
                }

                DevIP = NetUtil.GetIpAddressInt(ip);
            }

            if (m_parentControl != null)
            {
                if (m_parentControl.IsHandleCreated)
                {
                    Discover();
                }
                else
                {
                    // The control has no handle yet, so discovery is deferred until one exists.
                    m_parentControl.HandleCreated += new EventHandler(m_parentControl_HandleCreated);
                }
            }
        }

        void m_parentControl_HandleCreated(object sender, EventArgs e)
        {
            // Unsubscribes before discovering so that a recreated handle does not start a second
            // discovery; removal works because the new delegate matches the same target and
            // method.
            m_parentControl.HandleCreated -= new EventHandler(m_parentControl_HandleCreated);
            Discover();
        }

        private void Discover()
        {
            // Firmware of at least version 1104 gets the shared ConfIscsiAuth object attached
            // before plain iSCSI discovery.
            bool isNewEnough = RcppUtil.IsDeviceFirmwareVersion(Device, ">=", 1104);
            bool isNewEnough_4300Hotfix = RcppUtil.IsDeviceFirmwareVersion(Device, ">=", 1376);

            IDevice target = DeviceManager.GetDeviceByIpAddress(m_ipString);
            // A null lookup, or a device that is not a micro VRM, selects plain iSCSI discovery.
            if (target == null ||
                !MicroVrmDevice.IsMicroVrm(target))
            {
                // Just IP based -> no serial number
                SM_IscsiDevice device = new SM_IscsiDevice(Device);
                // A new discovery object is created on every call and reports through the handler
                // supplied at construction.
                device.DiscoveryFinished += handlerIscsiFinished;

                if (isNewEnough)
                {
                    device.ConfIscsiAuth = m_confIscsiAuth;
                }

                device.Discover(m_ipString, m_password);
            }
            else
            {
                // VRM based
                MicroVrmDevice device = new MicroVrmDevice(Device, m_parentControl);
                // The VRM path passes the parent control on to MicroVrmDevice and ignores the
                // firmware checks.
                device.DiscoveryFinished += handlerMicroVRMfinished;
                device.Discover(m_ipString, m_password);
            }
        }

        #endregion Constructors
    }
}

/*
 * Adapts the inherited SDK device class to the application's IESeriesDevice interface. Most
 * interface members are explicit implementations that forward to the inherited method of the same
 * name. The public methods convert between application types and SDK types: setup settings and
 * callbacks go in as SDK objects, and port and system results come back wrapped in the SY adapter
 * classes. Speed names are turned into SDK numeric codes on the way in. The dual-controller answer
 * from the SDK is cached for later reads.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    using System;
    using System.Collections.Generic;
    using Ixdalin.StorageSDKs.ESeries;
    using Britetec.VidosLite.ConfigManager.Logging;

    public class VolumeGroupData
    {
        public string type { get; set; }
    }

    // For interface description see file: ESeriesDevice.cs
    // Wrapper for SymbolSDK ESeries interface
    public class ESeriesDeviceSY : ESeriesDevice, IESeriesDevice, IDisposable
    {
        /// <summary>
        /// Maps speed names to the numeric speed codes the SDK takes, for example "speed10gig" to
        /// 5. It is the exact inverse of the table in ISCSIInterfaceSY, so a name read from an
        /// iSCSI interface's speed properties can be passed back to setIscsiInterfaceProperties.
        /// </summary>
        private Dictionary<string, int> m_speedMapIntToString = new Dictionary<string, int>
        {
            { "speedUnknown", 1}, { "speed1gig", 2 }, { "speed2gig", 3 }, { "speed4gig", 4 }, { "speed10gig", 5 }, { "speed15gig", 6 }, { "speed3gig", 7 }, { "speed10meg", 8 }, { "speed100meg", 9 }, { "speed2pt5Gig", 10 }, { "speed5gig", 11 }, { "speed20gig", 12 }, { "speed30gig", 13 }, { "speed60gig", 14 }, { "speed8gig", 15 }, { "speed6gig", 16 }, { "speed40gig", 17 }, { "speed16gig", 18 }, { "speed56gig", 19 }, { "speed12gig", 20 }
        };

        /// <summary>
        /// Holds the last answer from isDualControllerStorageArray and stays false until that
        /// method has been called at least once.
        /// </summary>
        private bool m_isDualControllerStorageArray = false;
        public bool IsDualControllerStorageArrayC
        {
            get
            {
                return m_isDualControllerStorageArray;
            }
        }

        /// <summary>
        /// Each explicit IESeriesDevice member below that has the same signature as an inherited
        /// method forwards to it, so the behaviour, return values and error text come from the base
        /// class.
        /// </summary>
        bool IESeriesDevice.connect(string ip, string passwd)
        {
            return connect(ip, passwd);
        }

        void IESeriesDevice.disconnect()
        {
            // Just call base method
            disconnect();
        }

        string IESeriesDevice.getLastError()
        {
            return getLastError();
        }

        string IESeriesDevice.getIp()
        {
            return getIp();
        }

        bool IESeriesDevice.getSubmodelId(out int submodelId)
        {
            return getSubmodelId(out submodelId);
        }

        string IESeriesDevice.getConnectedSlot()
        {
            return getConnectedSlot();
        }

        public bool doSetup(SetupSettings settings, SetupCallbacks cbs, string alternateIP)
        {
            // Builds the SDK settings from raid level, volume size and hot-spare count, and wraps
            // each of the three callback methods of cbs in the matching SDK delegate type, so SDK
            // output, progress and step-progress events reach the caller's handlers.
            Ixdalin.StorageSDKs.ESeries.SetupSettings po_settings = new Ixdalin.StorageSDKs.ESeries.SetupSettings(settings.RaidLevel, settings.VolumeSizeMB, settings.HotSpareCount);
            Ixdalin.StorageSDKs.ESeries.SetupCallbacks po_cbs = new Ixdalin.StorageSDKs.ESeries.SetupCallbacks();
            po_cbs.outputhandler = new Ixdalin.StorageSDKs.ESeries.OutputCallbackHandler(cbs.OnOutputCallbackHandler);
            po_cbs.progresshandler = new Ixdalin.StorageSDKs.ESeries.ProgressCallbackHandler(cbs.OnProgressCallbackHandler);
            po_cbs.stepprogresshandler = new Ixdalin.StorageSDKs.ESeries.StepProgressCallbackHandler(cbs.OnStepProgressCallbackHandler);
            // The SDK-typed arguments select the inherited overload, so this is not a recursive
            // call.
            return doSetup(po_settings, po_cbs, alternateIP);
        }

        public bool doSoftReset(SoftResetCallback src, string alternateIP)
        {
            return doSoftReset(alternateIP);
        }

        bool IESeriesDevice.getVolumesOfController(bool alternateController, out List<int> luns)
        {
            return getVolumesOfController(alternateController, out luns);
        }

        string IESeriesDevice.getPassword()
        {
            // Just call base method
            return getPassword();
        }

        bool IESeriesDevice.setControllerGateway(string gateway, bool alternateController)
        {
            return setControllerGateway(gateway, alternateController);
        }

        bool IESeriesDevice.setStorageArrayName(string name)
        {
            return setStorageArrayName(name);
        }

        bool IESeriesDevice.setStorageArrayPassword(string curAdminPW, string newAdminPW)
        {
            return setStorageArrayPassword(curAdminPW, newAdminPW);
        }

        bool IESeriesDevice.setChapPassword(string adminPW, string chapPW)
        {
            return setChapPassword(adminPW, chapPW);
        }

        bool IESeriesDevice.setMgmtInterfaceProperties(int channel, string ip, string subnetmask, bool alternateController)
        {
            return setMgmtInterfaceProperties(channel, ip, subnetmask, alternateController);
        }

        /// <summary>
        ///  Sets the ip, subnetmask and gateway of the management port.
        /// </summary>
        /// <param name="channel">management port 1 or 2 on the shelf.</param>
        public bool setMgmtInterfaceProperties(int channel, string ip, string subnetmask, string gateway, bool alternateController)
        {
            bool ret = false;
            // Address and mask are changed only when both are given. If either is null or empty,
            // that step is skipped and counted as success, so a call with only a gateway changes
            // just the gateway.
            if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(subnetmask))
            {
                ret = setMgmtInterfaceProperties(channel, ip, subnetmask, alternateController);
            }
            else
            {
                ret = true;
            }

            // The gateway is written only after the address step succeeded and only when one is
            // given. With an empty gateway, the result of the address step is the return value.
            if (ret == true)
            {
                if (!string.IsNullOrEmpty(gateway))
                {
                    ret = setControllerGateway(gateway, alternateController);
                }
            }

            return ret;
        }

        bool IESeriesDevice.setToFactoryDefault()
        {
            return setToFactoryDefault();
        }

        bool IESeriesDevice.isChapEnabled(out bool enabled)
        {
            return isChapEnabled(out enabled);
        }

        bool IESeriesDevice.supportsMultipathing(out bool result)
        {
            return supportsMultipathing(out result);
        }

        void IESeriesDevice.cancelSetup()
        {
            cancelSetup();
        }

        void IESeriesDevice.updateCache()
        {
            updateCache();
        }

        public bool getPortInformation(out IPortResult result, bool alternateController)
        {
            result = null;
            PortResult pr = null;

            // The SDK overload fills an SDK PortResult. On failure, result stays null and false is
            // returned; otherwise the SDK object is wrapped in PortResultSY.
            if (getPortInformation(out pr, alternateController) == false)
            {
                return false;
            }

            result = new PortResultSY(pr);

            return true;
        }

        public List<IPortResult> getPortInformation()
        {
            List<IPortResult> portResults = new List<IPortResult>();
            // Each port result from the base class is wrapped, and a null answer gives an empty
            // list rather than null.
            var tmp = base.getPortInformation();
            if (tmp != null)
            {
                foreach (var pr in tmp)
                {
                    portResults.Add(new PortResultSY(pr));
                }
            }

            return portResults;
        }

        public bool getSystemInformation(out IESeriesIscsiStorageSystem storage)
        {
            storage = null;
            ESeriesIscsiStorageSystem ss;
            // Same pattern as getPortInformation: the SDK result is wrapped in
            // ESeriesIscsiStorageSystemSY only when the call succeeds.
            if (getSystemInformation(out ss) == false)
            {
                return false;
            }

            storage = new ESeriesIscsiStorageSystemSY(ss);
            return true;
        }

        public bool setIscsiInterfaceProperties(int channel, string ip, string subnetmask, string gateway, string maxSpeed, bool alternateController)
        {
            // A name missing from the table falls back to code 0, which no entry uses. For
            // example, "speed10gig" sends 5 and an unlisted name sends 0.
            if (!m_speedMapIntToString.TryGetValue(maxSpeed, out int maxSpeedInt))
            {
                maxSpeedInt = 0;
            }

            return setIscsiInterfaceProperties(channel, ip, subnetmask, gateway, maxSpeedInt, alternateController);
        }

        public bool isDualControllerStorageArray(out bool result)
        {
            var res = base.isDualControllerStorageArray(out result);
            // The out value is cached even when the call reports failure, so
            // IsDualControllerStorageArrayC mirrors whatever the base method wrote.
            m_isDualControllerStorageArray = result;

            return res;
        }
    }
}

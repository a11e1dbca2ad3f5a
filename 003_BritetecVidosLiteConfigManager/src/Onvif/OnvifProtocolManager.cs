/*
 * Collects ONVIF requests from LoadValue and SaveValue in one list and sends them on Flush. A call
 * of the other kind than m_operation starts a new list, so requests of the previous kind still
 * waiting are dropped. Flush detaches the list and queues it on the thread pool. There each target
 * device gets its own copies of the requests, sent through that device's OnvifDevice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class OnvifProtocolManager : ProtocolManager
    {
        /// <summary>
        /// Requests gathered since the last Flush; null after a Flush until the next LoadValue or
        /// SaveValue.
        /// </summary>
        private List<DeviceValueRequest> m_deviceValueRequestList;


        enum RequestOperationEn { Load, Save, None }

        /// <summary>
        /// Kind of the buffered list; switching kind replaces the list rather than appending to it.
        /// </summary>
        RequestOperationEn m_operation = RequestOperationEn.None;

        public override string Protocol
        {
            get { return "onvif:"; }
        }

        public OnvifProtocolManager(IResourceView resourceView) : base(resourceView)
        {
        }

        public override void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            // Example: two LoadValue calls followed by a SaveValue leave only the save in the
            // buffer.
            if (m_deviceValueRequestList == null || m_operation != RequestOperationEn.Load)
            {
                m_deviceValueRequestList = new List<DeviceValueRequest>();
                m_operation = RequestOperationEn.Load;
            }

            m_deviceValueRequestList.Add(new DeviceValueRequest(id, new ValueOptions(vo)));
        }

        public void LoadValues(List<DeviceValueRequest> requestList, IIoTarget ioTarget)
        {
            var targetDevices = new List<IDevice>();
            // Falls back to Targets when ioTarget is null or has no devices.
            if (ioTarget != null && ioTarget.Devices.Count() > 0)
            {
                targetDevices = ioTarget.Devices.ToList();
            }
            else
            {
                targetDevices = Targets.Devices.ToList();
            }
            foreach (IDevice device in targetDevices)
            {
                // Each device gets fresh DeviceValueRequest objects built from the shared list, so
                // devices never share request instances.
                var requests = new List<DeviceValueRequest>();

                foreach (var r in requestList)
                {
                    requests.Add(new DeviceValueRequest(r.Path, r.Value, new ValueOptions(r.ValueOptions)));
                }

                OnvifDevice Onvif = device.OnvifDeviceClass;
                // Devices without an OnvifDevice are skipped.
                if (Onvif != null)
                {
                    Onvif.RequestAsync(requests);
                }
            }
        }

        public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            if (m_deviceValueRequestList == null || m_operation != RequestOperationEn.Save)
            {
                m_deviceValueRequestList = new List<DeviceValueRequest>();
                m_operation = RequestOperationEn.Save;
            }

            // The id is rewritten by OnvifTools.SetSetOperationAction, and the value is sent as
            // its string form.
            m_deviceValueRequestList.Add(new DeviceValueRequest(OnvifTools.SetSetOperationAction(id), val.ToString(), new ValueOptions(vo)));
        }

        public void SaveValues(List<DeviceValueRequest> requestList, IIoTarget ioTarget)
        {
            // Unlike LoadValues, only a null target falls back to Targets; an empty one sends
            // nothing.
            if (ioTarget == null) ioTarget = Targets;

            foreach (IDevice device in ioTarget.Devices)
            {
                var requests = new List<DeviceValueRequest>();

                foreach (var r in requestList)
                {
                    requests.Add(new DeviceValueRequest(r.Path, r.Value, new ValueOptions(r.ValueOptions)));
                }
                device.OnvifDeviceClass.RequestAsync(requests);
            }
        }

        public override void Flush()
        {
            if (m_deviceValueRequestList != null)
            {
                RequestInOwnThread(m_deviceValueRequestList, RequestOperationEn.Load);
                // Nulling the field after handing the list over means later calls start a new list
                // and leave the one being sent untouched.
                m_deviceValueRequestList = null;
            }
        }

        void RequestInOwnThread(List<DeviceValueRequest> deviceValueRequestList, RequestOperationEn operation)
        {
            Action RequestInOwnThreadProc = new Action(() =>
            {
                switch (operation)
                {
                    case RequestOperationEn.Load:
                        LoadValues(deviceValueRequestList, Targets);
                        break;
                    case RequestOperationEn.Save:
                        SaveValues(deviceValueRequestList, Targets);
                        break;
                }
            });
            // Runs on a thread-pool thread, and Targets is read when the work item runs, not when
            // it is queued; operation None does nothing.
            ThreadPool.QueueUserWorkItem(new WaitCallback(state => RequestInOwnThreadProc()), null);
        }
    }
}

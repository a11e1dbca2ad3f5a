using System;
using System.Collections.Generic;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Polls devices after a restart until each reports a boot progress of 100, then raises
    /// finished(true) once.
    /// </summary>
    public class DeviceBootStateCheck
    {
        private const uint BootTimeProgressOpCode = 0x09E30830;

        private Timer m_checkBootStateTimer = new Timer();
        private Dictionary<IDevice, long> m_checkBootStateList = new Dictionary<IDevice, long>();
        private IDynControl m_control;
        private int m_devicesToCheckCount;

        private bool m_stop;

        public Action<bool> finished;

        //Change variable type from Timer to System.Windows.Forms.Timer
        //Problem: If firmware update is on the way and build in the script limits are triggered or the device has network problems it might take more
        //than 1 minute until the read value response of the devide is handled. This caues the timer thread to call CheckBootTime more than once.
        //This caues another read value request for the device not handling any response of the device and causing a time out of the RCPP Device class.
        //Solution: Use a timer which never crosses threads


        public DeviceBootStateCheck(IDynControl ctrl)
        {
            m_control = ctrl;

            m_checkBootStateTimer.Tick += new EventHandler(CheckBootStateTimerEventProcessor);

            // 1 sec interval
            m_checkBootStateTimer.Interval = 1000;
        }

        public void Start(IEnumerable<IDevice> devices)
        {
            foreach (IDevice device in devices)
            {
                // Add throws when the same device is started twice without Stop.
                m_checkBootStateList.Add(device, DateTime.Now.Ticks);
            }

            // The count of pending reads is not reset here.
            m_stop = false;
            m_checkBootStateTimer.Start();
        }

        public void Stop()
        {
            m_stop = true;
            m_checkBootStateTimer.Stop();
            lock (m_checkBootStateList)
            {
                m_checkBootStateList.Clear();
            }
        }

        private void AddDeviceToCheckBootStateList(IDevice device)
        {
            lock (m_checkBootStateList)
            {
                if (!m_checkBootStateList.ContainsKey(device))
                {
                    m_checkBootStateList.Add(device, DateTime.Now.Ticks);
                }
            }
        }

        private void OnValueResponse(string id, object val, ValueOptions vo)
        {
            if (m_stop)
            {
                m_devicesToCheckCount--;
                return;
            }

            ulong cpuPercent = 0;
            if (!vo.Error && val != null)
            {
                // An error or null result leaves 0, which queues the device for another try.
                cpuPercent = (ulong)val;
            }

            // This counts only reads that are in flight. A device counts as done when its read
            // answers 100 and it is not queued again.
            m_devicesToCheckCount--;

            if (cpuPercent == 100)
            {
                // Both conditions must hold, so finished fires only after the last outstanding
                // read returns and no device is waiting for a retry.
                if (m_devicesToCheckCount == 0 && m_checkBootStateList.Count == 0)
                {
                    finished?.Invoke(true);
                }
            }
            else
            {
                // Queues the device again with a fresh timestamp, so it is polled again after 5
                // seconds.
                AddDeviceToCheckBootStateList(vo.Device);
            }
        }

        private void CheckBootStateTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            if (m_stop)
            {
                return;
            }

            lock (m_checkBootStateList)
            {
                List<IDevice> checkDevices = new List<IDevice>();
                long startOffset = DateTime.Now.Ticks;

                foreach (var device in m_checkBootStateList)
                {
                    long ticks = startOffset - device.Value;

                    // Each device waits at least 5 seconds between reads. Since the timer ticks
                    // every second, a read starts 5 to 6 seconds after queueing.
                    if (ticks >= (5 * TimeSpan.TicksPerSecond))
                    {
                        checkDevices.Add(device.Key);
                    }
                }

                // Removal happens in a separate pass because a Dictionary cannot change while it
                // is being enumerated.
                foreach (IDevice device in checkDevices)
                {
                    // The device leaves the list while its read is pending, which prevents a
                    // second concurrent read of the same device.
                    m_checkBootStateList.Remove(device);
                    m_devicesToCheckCount++;

                    ValueOptions valueOptions = m_control.GetValueOptions(new Device.ValueResponseEvent(OnValueResponse), null);
                    device.ReadDeviceValue((OpCode)BootTimeProgressOpCode, 0, valueOptions);
                }
            }
        }
    }
}

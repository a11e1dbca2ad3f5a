using System;
using System.Threading;
using System.Threading.Tasks;

using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    /// <summary>
    /// This class asynchronously executes a started hardware factory reset on the given device
    /// </summary>
    public class DeviceReset : IDisposable
    {
        /// <summary>
        /// Waits for the first non-default status change after a hardware reset, or a timeout or
        /// cancellation.
        /// </summary>
        private CancellationToken m_ct;
        private IDevice m_device;
        /// <summary>
        /// Starts at zero so the wait blocks until the status handler releases it; max count one.
        /// </summary>
        private SemaphoreSlim m_semaphore = new SemaphoreSlim(0, 1);

        public DeviceReset(IDevice device, CancellationToken ct)
        {
            m_ct = ct;
            m_device = device;
            // Cancellation unsubscribes the status handler.
            m_ct.Register(() => Dispose());

        }

        public void Dispose()
        {
            m_device.statusChanged -= Device_statusChanged;
        }

        private void Cleanup()
        {
            m_device.statusChanged -= Device_statusChanged;
        }

        /// <summary>
        /// Creates a task that asynchronously starts a new HW factory reset on the given device, and waits for it to complete
        /// </summary>
        /// <param name="timeout">Optional timeout, default is 60 seconds</param>
        public async Task<DeviceReset> CreateTask(int timeoutMS = 60000)
        {
            // Timeout, cancellation and reset errors are passed on to the caller; the object is
            // only returned once the device came back.
            try
            {
                //Setup listner and start Hw factory reset and scanning for the device
                m_device.statusChanged += Device_statusChanged;
                // The handler is attached before the reset starts so an early status change is not
                // missed.
                m_device.ResetHardware(true);
                NetworkScanRcpPlusDevices.Scan();
                // WaitAsync returns false on timeout.
                if (!await m_semaphore.WaitAsync(timeoutMS, m_ct))
                    throw new TimeoutException("Device did not report back after hardware reset");
            }
            catch (Exception)
            {
                Cleanup();
                throw;
            }
           

            return this;//allow chaining
        }

        /// <summary>
        /// Catch status change and release sempahore to allow the remainder of backup to execute
        /// </summary>
        /// <param name="device"></param>
        /// <param name="status"></param>
        private void Device_statusChanged(IDevice device, DeviceStatus status)
        {

            
            // Default status is ignored; any other status counts as the device reporting back.
            if (status != default(DeviceStatus))
            {
                Cleanup();
                // Guard keeps Release from exceeding the maximum count of one when events arrive
                // twice.
                if ( m_semaphore.CurrentCount == 0)
                    m_semaphore.Release();
            }
        }

    }
}

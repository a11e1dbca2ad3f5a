using System;
using System.Threading;
using System.Threading.Tasks;

using Britetec.VidosLite.ConfigManager.Resources.Devices;
using System.Timers;

using Britetec.VidosLite.ConfigManager.Utility;


namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    /// <summary>
    /// This class asynchronously discovers a single device on the given URL and transfers it from "unreachable" to "online"
    /// </summary>

    public class DeviceDiscover : IDisposable
    {
        /// <summary>
        /// Marks a device unreachable, then pings it every five seconds until it answers true, the
        /// timeout passes, or cancellation.
        /// </summary>
        private CancellationToken m_ct;
        private IDevice m_device;
        private SemaphoreSlim m_semaphore = new SemaphoreSlim(0, 1);
        private int m_timerCount;


        public DeviceDiscover(IDevice device, CancellationToken ct)
        {
            m_ct = ct;
            m_device = device;
            // Keeps the device listed while it is unreachable; reset to false only after a
            // successful ping.
            m_device.KeepDeviceInDeviceManagerWhileUnreachable = true;
            m_ct.Register(() => Dispose());

        }

        public void Dispose()
        {
        }

        private void Cleanup()
        {
            m_device.KeepDeviceInDeviceManagerWhileUnreachable = false;
        }

        /// <summary>
        /// Creates a task that asynchronously starts a scanning/discovery for a specific URL
        /// </summary>
        /// <param name="timeout">Optional timeout, default is 200 seconds</param>
        public async Task<DeviceDiscover> CreateTask(int timeoutMS = 200000)
        {


            // Timer runs on a thread-pool thread, so OnTimer and the ping callback run off the UI
            // thread.
            System.Timers.Timer t = new System.Timers.Timer();
            t.Interval = 5000;
            t.Elapsed += OnTimer;


            try
            {
                (m_device as Device).Status = DeviceStatus.Unreachable;
                t.Start();

                await m_semaphore.WaitAsync(timeoutMS, m_ct);
            }
            catch (Exception)
            {

            }
            finally
            {
                // Timer is stopped and unhooked on every exit path, including timeout and
                // cancellation.
                t.Stop();
                t.Elapsed -= OnTimer;
            }


            return this;//allow chaining
        }

        private void OnTimer(object sender, ElapsedEventArgs e)
        {
            // The first two ticks only set ZombieTTL, so the first ping goes out at about 15
            // seconds.
            if (m_timerCount > 1)//Make sure scan is setup properly before pinging
            {
                var o = new ValueOptions(OnPingResponseResponse,null);
                // Each ping waits one second, well under the five second tick interval.
                o.ReadTimeout = 1000;
                m_device.Ping(PingProtocolEn.Default, o);
                
            }

            m_device.ZombieTTL = 99; //After a delay, up the zombie ttl to keep device in list 

            m_timerCount++;
        }

        private void OnPingResponseResponse(string id, object value, ValueOptions vo)
        {
            // Only a boolean true reply counts; null or other types are ignored.
            if (value != null && value.GetType() == typeof(bool))
            {
                if (GuardedConvert.ToBoolean(value) == true)
                {
                    Cleanup();
                    // Guard keeps Release within the maximum count of one if several pings
                    // succeed.
                    if (m_semaphore.CurrentCount == 0)
                        m_semaphore.Release();
                }
            }
        }

    }
}

/*
 * Runs UDP device discovery over every local IPv4 address, and collects the devices it finds for
 * callers to take. Scan disposes the previous jobs, then asks the subclass for jobs for each
 * usable interface address and registers the done and error handlers. It then starts the jobs,
 * staggering them when there are many. Subclasses fill m_devices through the handlers.
 * GetClearDevicesList hands over the devices found so far and empties the store. Setting the
 * shutdown flag only stops future scans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Net;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public abstract class UdpDeviceDiscovery
    {
        protected List<IUdpDeviceDiscoveryJob> m_discoveryJobs = new List<IUdpDeviceDiscoveryJob>();
        protected Dictionary<string, NsDevice> m_devices = new Dictionary<string, NsDevice>();

        internal const int DefaultTimeout = 5000;

        protected volatile bool m_shutdown;

        protected virtual bool IsUnicast => false;

        public bool JobsRunning
        {
            get
            {
                // Fast exit without taking the lock when no jobs exist.
                if (m_discoveryJobs.Count == 0)
                    return false;

                lock (m_discoveryJobs)
                {
                    foreach (var item in m_discoveryJobs)
                        if (item.Running)
                            return true;

                    return false;
                }
            }
        }

        public int MaxJobTimeout
        {
            get
            {
                lock (m_discoveryJobs)
                {
                    // Gives the longest job timeout, or 5000 ms when no jobs exist.
                    return m_discoveryJobs.Count > 0 ? m_discoveryJobs.Max(j => j.Timeout) : DefaultTimeout;
                }
            }
        }

        public void Scan()
        {
            if (m_shutdown)
                return;

            // Old jobs are unhooked and disposed first, so results from an earlier scan do not
            // reach the handlers.
            ClearDiscoveryJobs();

            // A local copy of the new jobs, so they can be started after the lock on
            // m_discoveryJobs is released.
            var jobs = new List<IUdpDeviceDiscoveryJob>();

            lock (m_discoveryJobs)
            {
                foreach (NetUtil.NetworkInfo ni in NetUtil.NetworkInfos)
                {
                    // Unicast subclasses only use interfaces that have a default gateway.
                    // Broadcast discovery uses all interfaces.
                    if (ni.DefaultGateways.Count > 0 || !IsUnicast)
                    {
                        foreach (var na in ni.Addresses)
                        {
                            if (!string.IsNullOrEmpty(na.Address) && NetUtil.IsValidIpAddressV4(na.Address))
                            {
                                foreach (var job in CreateUdpDeviceDiscoveryJob(na.Address, na.SubnetMask))
                                {
                                    job.done += OnDiscoveryJobDone;
                                    job.error += OnDiscoveryJobError;
                                    m_discoveryJobs.Add(job);
                                    jobs.Add(job);
                                }
                            }
                        }
                    }
                }
            }

            // Special case if we have a ton of interfaces so run ...
            // ... Discovery with 10 seconds interval delayed for a random delayed time
            // Else
            // ... Discovery with default interval (5 seconds)
            if (jobs.Count > 16)
            {
                Random rnd = new Random();
                foreach (var job in jobs)
                {
                    job.Timeout = 10000;
                    var delay = rnd.Next(1, DefaultTimeout);

                    _ = System.Threading.Tasks.Task.Delay(delay).ContinueWith(_ =>
                    {
                        job.Discover();
                    });
                }
            }
            else
            {
                foreach (var job in jobs)
                {
                    job.Discover();
                }
            }
        }

        public abstract IEnumerable<IUdpDeviceDiscoveryJob> CreateUdpDeviceDiscoveryJob(string ipAddressSrc, string mask);

        private void ClearDiscoveryJobs()
        {
            lock (m_discoveryJobs)
            {
                foreach (var job in m_discoveryJobs)
                {
                    // The handlers are removed before disposal, so a disposed job cannot call back
                    // into this instance.
                    job.done -= OnDiscoveryJobDone;
                    job.error -= OnDiscoveryJobError;
                    job.Dispose();
                }

                m_discoveryJobs.Clear();
            }
        }

        public virtual void Shutdown()
        {
            // Only stops later Scan calls. Jobs that are already running are not stopped.
            m_shutdown = true;
        }

        /// <summary>
        /// Returns a snapshot and empties the store under the same lock, so each device found is
        /// handed out by only one call.
        /// </summary>
        public List<NsDevice> GetClearDevicesList()
        {
            lock (m_devices)
            {
                var devs = new List<NsDevice>();
                foreach (var dev in m_devices)
                {
                    devs.Add(dev.Value);
                }

                m_devices.Clear();

                return devs;
            }
        }

        /// <summary>
        /// Hook for subclasses to parse the replies of a job.
        /// </summary>
        public virtual void OnDiscoveryJobDone(IUdpDeviceDiscoveryJob instance, List<byte[]> data)
        {
        }

        public virtual void OnDiscoveryJobError()
        {
        }
    }
}

/*
 * Keeps one shared ICMP Ping object per host string and pings every registered host once on Start,
 * then every 30 seconds from a timer. Each host's Ping is reference-counted, so several callers
 * can subscribe their PingCompleted handlers to the same host. Init must run before Start or Stop,
 * because m_timer stays null until then. All access to the host map is done under a lock on the
 * dictionary, and Shutdown turns Add, Remove and Ping into no-ops.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Timers;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class IcmpPingManager
    {
        /// <summary>
        /// Pairs a Ping with the number of Add calls for its host; the count starts at 1 because an
        /// item is only created by the first Add.
        /// </summary>
        public class PingItem
        {
            public PingItem(Ping ping)
            {
                Ping = ping;
            }

            public Ping Ping = null;
            public int UrlCount = 1;
        }

        public static void Init()
        {
            // The interval is in milliseconds, so 30000 gives a ping round every 30 seconds; the
            // timer stays idle until Start.
            m_timer = new System.Timers.Timer(30000);
            m_timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
        }

        public static void Start()
        {
            // Pings at once so results arrive without waiting for the first 30-second tick.
            Ping();
            m_timer.Start();
        }

        public static void Stop()
        {
            m_timer.Stop();
        }

        public static void Shutdown()
        {
            m_shutdown = true;
            // Once m_shutdown is set, later Add calls are ignored, so the map stays empty after
            // this Clear.
            Clear();
        }

        public static void Clear()
        {
            lock (m_pingItemByUrl)
            {
                foreach (KeyValuePair<string, PingItem> pair in m_pingItemByUrl)
                {
                    // Entries are dropped whatever their UrlCount is, so handlers registered
                    // through Add stop receiving results.
                    pair.Value.Ping.Dispose();
                }
                m_pingItemByUrl.Clear();
            }
        }

        public static void Add(string url, PingCompletedEventHandler handler)
        {
            if (m_shutdown)
            {
                return;
            }

            if (url.Length == 0)
            {
                return;
            }

            lock (m_pingItemByUrl)
            {
                PingItem pingItem = null;
                // For a known host the handler joins the existing Ping; the same handler added
                // twice is called twice per reply, and each Add needs a matching Remove.
                if (m_pingItemByUrl.TryGetValue(url, out pingItem) == true)
                {
                    if (handler != null)
                    {
                        pingItem.Ping.PingCompleted += handler;
                    }
                    pingItem.UrlCount++;
                }
                else
                {
                    Ping icmpPing = new Ping();
                    if (handler != null)
                    {
                        icmpPing.PingCompleted += handler;
                    }
                    m_pingItemByUrl.Add(url, new PingItem(icmpPing));
                }
            }
        }

        public static void Remove(string url, PingCompletedEventHandler handler)
        {
            if (m_shutdown)
            {
                return;
            }

            if (url.Length == 0)
            {
                return;
            }

            lock (m_pingItemByUrl)
            {
                PingItem pingItem = null;
                if (m_pingItemByUrl.TryGetValue(url, out pingItem) == true)
                {
                    if (handler != null)
                    {
                        pingItem.Ping.PingCompleted -= handler;
                    }
                    // For example, two Adds and then two Removes take the count from 2 to 1, which
                    // keeps the Ping, then from 1 to 0, which disposes it and removes the host; a
                    // Remove for an unknown host does nothing.
                    pingItem.UrlCount--;
                    if (pingItem.UrlCount <= 0)
                    {
                        pingItem.Ping.Dispose();
                        m_pingItemByUrl.Remove(url);
                    }
                }
            }
        }

        public static void Ping()
        {
            if (m_shutdown)
            {
                return;
            }

            lock (m_pingItemByUrl)
            {
                foreach (KeyValuePair<string, PingItem> pair in m_pingItemByUrl)
                {
                    // Any exception for one host is swallowed so the loop goes on to the remaining
                    // hosts.
                    try
                    {
                        // A Ping allows only one pending SendAsync, so the previous round is
                        // cancelled first; the host string is also passed as the user state, so
                        // handlers can read it from the event args' UserState.
                        pair.Value.Ping.SendAsyncCancel();
                        pair.Value.Ping.SendAsync(pair.Key, pair.Key);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, which is why Ping takes the lock shared with Add, Remove
        /// and Clear.
        /// </summary>
        private static void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (m_shutdown)
            {
                return;
            }
            Ping();
        }

        #region Data
        private static Dictionary<string, PingItem> m_pingItemByUrl = new Dictionary<string, PingItem>();

        private static bool m_shutdown = false;

        private static System.Timers.Timer m_timer = null;
        #endregion
    }
}

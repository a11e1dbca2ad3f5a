/*
 * Runs one uVCAItem for each sender device in a list and raises done once every started item has
 * reported. Items whose Start returns false stay in the list, but they are not counted.
 */
using System.Collections;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

#pragma warning disable

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class uVCA
    {
        private readonly List<uVCAItem> m_uVCAItems = new List<uVCAItem>();

        private int m_startCount;
        private int m_startDone;
        private int m_startError;

        public event DoneEvent done;

        public uVCA()
        {
        }

        /// <summary>
        /// Unsubscribes before disposing, so no later item event reaches this instance.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in m_uVCAItems)
            {
                item.done -= uVCAItemDone;
                item.Dispose();
            }

            m_uVCAItems.Clear();
        }

        /// <summary>
        /// The counters are reset after the items are built, and the final CheckDone covers the
        /// case where no item started, which raises done(true) at once.
        /// </summary>
        public void Start(ArrayList devices)
        {
            foreach (IDevice dev in devices)
            {
                if (DeviceTools.IsSender(dev))
                {
                    var uvca = new uVCAItem(dev);
                    uvca.done += uVCAItemDone;
                    m_uVCAItems.Add(uvca);
                }
            }

            m_startCount = 0;
            m_startDone = 0;
            m_startError = 0;
            foreach (var item in m_uVCAItems)
                if (item.Start())
                    ++m_startCount;
            CheckDone();
        }

        /// <summary>
        /// With three started items that report true, false, true, the done count ends at 2, which
        /// is not 3, but 2+1 equals 3, so done(false) is raised.
        /// </summary>
        private void CheckDone()
        {
            if (m_startDone == m_startCount)
            {
                if (done != null)
                    done(true);
            }
            else if (m_startDone + m_startError == m_startCount)
            {
                if (done != null)
                    done(false);
            }
        }

        private void uVCAItemDone(uVCAItem _uVCAItem, bool succeeded)
        {
            if (succeeded)
                m_startDone++;
            else
                m_startError++;
            CheckDone();
        }

        public delegate void DoneEvent(bool succeeded);
    }
}

/*
 * Sends load and save requests for a configuration value to the drivers of the target devices, and
 * reports how long that device I/O may take. LoadValue and SaveValue attach a ValueOptionTag that
 * carries the control and, for saves, the value. They then set the command id and the read flag
 * and call Execute. Execute walks the target devices, gives each IscsiDevice its own ValueOptions,
 * and hands it to that device's driver. IoTaskTimeout locks m_progressList and stretches the base
 * timeout to cover the latest estimated end time among the tagged requests in that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.ESeries
{
    public class ESeriesProtocolManager : ProtocolManager
    {
        /// <summary>
        /// Static, so every instance shares it. IoTaskTimeout returns 0 while it is null and locks
        /// on it otherwise.
        /// </summary>
        static List<ValueOptions> m_progressList;

        public override string Protocol
        {
            get { return "eseries:"; }
        }
        /// <summary>
        /// Example: the base returns 5000 ms and the latest EstimatedRequestEndTime is 8 s ahead,
        /// so lTimeout is 8000 and 8000 is returned. If that end time has already passed, remaining
        /// is negative and the base 5000 stands.
        /// </summary>
        public override int IoTaskTimeout(uint SID)
        {
            if (m_progressList == null)
                return 0;
            lock (m_progressList)
            {
                int timeout = base.IoTaskTimeout(SID);
                var lTag = (from vo in m_progressList
                            where (vo.ProtocolManagerTag is ValueOptionTag)
                            select vo.ProtocolManagerTag
                            ).Cast<ValueOptionTag>();
                TimeSpan remaining = TimeSpan.Zero;
                // Max throws on an empty sequence, so the end time is read only when at least one
                // tag exists. Otherwise remaining stays zero and the base timeout wins.
                if (lTag.Count() > 0)
                {
                    DateTime endRequest = lTag.Select(tag => { return tag.EstimatedRequestEndTime; }).Max();
                    remaining = (endRequest - DateTime.Now);
                }
                int lTimeout = (int)remaining.TotalMilliseconds;
                if (lTimeout > 0 && lTimeout > timeout)
                    return lTimeout;
                return timeout;
            }
        }

        public ESeriesProtocolManager(IResourceView resourceView)
            : base(resourceView)
        {
        }

        public override void LoadValue(string id, ValueOptions vo, IIoTarget targets, IDynControl dynControl = null)
        {
            vo.ProtocolManagerTag = new ValueOptionTag(dynControl);
            vo.CommandID = id;
            vo.IsReadOperation = true;
            Execute(vo, targets);
        }
        public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget targets, IDynControl dynControl = null)
        {
            vo.ProtocolManagerTag = new ValueOptionTag(dynControl, val);
            vo.CommandID = id;
            vo.IsReadOperation = false;
            Execute(vo, targets);
        }

        void Execute(ValueOptions vo, IIoTarget targets)
        {
            // A null target set falls back to every target of the resource view.
            if (targets == null)
                targets = m_resourceView.Targets;
            bool firstRequest = true;
            foreach(IDevice dev in targets.Devices)
            {
                var edev = dev as IscsiDevice;
                if (edev != null)
                {
                    // The first IscsiDevice uses the caller's ValueOptions. Each later device gets
                    // a new one built from the previous one, so that each request carries its own
                    // Device, which the other Execute overload sets.
                    if (!firstRequest)
                        vo = new ValueOptions(vo);
                    firstRequest = false;
                    Execute(vo, edev);
                    continue;
                }
                // Devices that are not IscsiDevice get no request; instead the request is failed
                // with code -1 and an empty message.
                vo.SendError(-1, "");
            }
        }
        void Execute(ValueOptions vo, IscsiDevice dev)
        {
            vo.Device = dev;
            IDriver driver = dev.Driver;
            driver.Execute(vo);
        }
        internal class ValueOptionTag
        {
            internal IDynControl Control;
            internal object Value;
            internal bool ReadDone;
            internal bool DelayExecution;
            /// <summary>
            /// Both times start at MinValue, so EstimatedExecutionTimeMs is 0 until they are set.
            /// </summary>
            internal DateTime RequestStartTime = DateTime.MinValue, EstimatedRequestEndTime = DateTime.MinValue;
            internal int TaskTime;
            internal int EstimatedExecutionTimeMs
            {
                get { return (int)(EstimatedRequestEndTime - RequestStartTime).TotalMilliseconds; }
            }
            public ValueOptionTag(IDynControl ctrl, object val = null)
            {
                Control = ctrl;
                Value = val;
            }
        }
    }
}

/*
 * Shows the VCA alarm state of the camera targets in the scheduled mode, where the only control
 * used is an alarm status picture. The constructor fetches that picture from the parent's VCA
 * control, hands it to an AlarmStateHandler and starts it at OFF. After that, MessageReceived
 * passes each device message that belongs to a target camera to that handler. Kill sets a flag and
 * drops the parent, and incoming messages are ignored from then on. The configuration methods of
 * the interface do nothing here, so no values are loaded, checked or saved.
 */
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using System;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources;
using System.Linq;
using Ixdalin.VideoSDK.Live;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Logging;
using static Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.VCA;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA.Tags;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public class ViprocModeControlScheduled : IViprocModeControl
    {
        private DynPictureBox m_alarmStatus;
        private TabPageVideo m_parent;
        private int m_id;
        private bool m_kill = false;
        AlarmStateHandler m_alarmStateHandler;

        public int ID => m_id;

        public ViprocModeControlScheduled(TabPageVideo parent, int id)
        {
            m_parent = parent;
            m_id = id;
            // GetControl never returns null, so a missing layout entry yields a new picture box
            // that is not attached to the layout.
            m_alarmStatus = GetControl<DynPictureBox>("AlarmStatus");

            m_alarmStateHandler = new AlarmStateHandler();
            m_alarmStateHandler.LabelAlarm = m_alarmStatus;
            m_alarmStateHandler.SetAlarmLabel(AlarmStateHandler.State.OFF);
            m_alarmStateHandler.Init(parent.VCAControl.SharedSettings.Targets.Cameras);

            if (m_alarmStatus != null)
            {
                m_parent.VCAControl.SetControlRowVisible(m_alarmStatus, true);
                m_alarmStatus.Visible = true;
            }
        }

        public void Activate(bool active)
        {
        }

        public void AlwaysDisabled(bool disabled)
        {
            if (m_alarmStatus != null)
            {
                m_alarmStatus.AlwaysDisabled = disabled;
            }
        }

        public bool CheckValues()
        {
            return false;
        }

        public void Init()
        {
        }

        public bool IsValidData(ref string message)
        {
            return true;
        }

        public void Kill()
        {
            if (m_alarmStatus != null)
            {
                m_alarmStatus.Visible = true;
            }
            // Once this flag is set, MessageReceived returns at once, so late messages reach
            // neither the handler nor the released parent.
            m_kill = true;
            this.m_parent = null;
        }

        public void MessageReceived(IDevice device, OpCode opcode, UInt16 num, object val)
        {
            if (m_kill)
            {
                return;
            }

            if (m_alarmStateHandler != null)
            {
                // The parent is read into a local once, so the null check and the loop use the
                // same reference even if Kill clears the field in the meantime.
                var parent = m_parent;
                if (parent == null)
                {
                    return;
                }
                foreach (Camera camera in parent.VCAControl.SharedSettings.Targets.Cameras)
                {
                    // A message is forwarded only when both its device and its number match a
                    // target camera. The number is compared with the camera ID, so the same ID on
                    // another device is ignored.
                    if ((device == camera.Device) && (num == camera.ID))
                    {
                        m_alarmStateHandler.Set(opcode, val, camera);
                    }
                }
            }
        }

        public void Reset()
        {
        }

        public void SaveValues()
        {
        }

        #region IConfigDataInterface Members

        public void AddValue(string id, object val, ValueOptions vo)
        {
        }

        public void ValueWritten(string id, ValueOptions vo)
        {
        }

        #endregion

        public void VcaStateChanged(VcaConfigStates state)
        {
        }

        /// <summary>
        /// Returns the named slave when it exists, is a T and has an underlying Control. Otherwise,
        /// or when there is no parent or VCA control, it returns a new T, so callers never get
        /// null.
        /// </summary>
        T GetControl<T>(string key) where T : class, new()
        {
            if (m_parent == null || m_parent.VCAControl == null)
            {
                return new T();
            }
            IDynControl idc = m_parent.VCAControl.GetSlave(key);
            T result = idc as T;
            if (result == null || idc.Control == null)
            {
                result = new T();
            }
            // RequestCount is set to the number of target cameras; with three cameras it becomes
            // 3.
            if (result is IDynControl)
            {
                (result as IDynControl).RequestCount = m_parent.VCAControl.SharedSettings.Targets.Cameras.Count();
            }
            return result;
        }
    }

}

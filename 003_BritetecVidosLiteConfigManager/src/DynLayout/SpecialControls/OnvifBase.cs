/*
 * Registers a dynamic control class named "onvif" and forwards most of its lifecycle to DControl,
 * the OnvifBaseControl it creates with itself as the owner. The "onvifsettings" and "mode"
 * attributes are passed to DControl. LoadValues and RegisterControl both go through Reset, which
 * runs DControl.Init only once per instance, guarded by m_initialized. Values received, write
 * confirmations, read/write errors, freeze state and validation all go to DControl after any base
 * handling. Index controls registered by id are wired to DControl.IndexControlIndexChanged on
 * registration and unwired on deregistration.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class OnvifBase : DynControlManager<OnvifBaseControl>
    {
        #region Override IDynControl

        /// <summary>
        /// The base handler runs first; passing a null key selects DControl's two-argument
        /// overload.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            DControl.OnValueChanged(iDynControl, null);
        }

        #endregion Override IDynControl

        #region Properties

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public ConcurrentDictionary<string, IDynControl> RegisteredControls
        {
            get
            {
                return m_registeredControlsByKey;
            }
        }

        #endregion Properties

        #region ClassInfo

        /// <summary>
        /// Built on the first GetClassInfo call and then shared by every instance.
        /// </summary>
        private static ClassInfo m_classInfo;

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new OnvifBase();
        }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("onvif");

                // Both the desktop and the web factory use CreateDynControl, which ignores its
                // attributes and returns a fresh OnvifBase.
                m_classInfo.createControl = m_classInfo.createWebControl = CreateDynControl;
            }

            return m_classInfo;
        }

        #endregion ClassInfo

        #region Public Methods

        /// <summary>
        /// The base class sees every attribute first; only the two keys below are also handed to
        /// DControl, and any other key is left to the base.
        /// </summary>
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);

            switch (key)
            {
                case "onvifsettings":
                    DControl.SettingsID = val;
                    break;

                case "mode":
                    DControl.Mode = val;
                    break;
            }
        }

        public override void LoadValues()
        {
            // Reset comes first so that DControl.Init has run and the control state is cleared
            // before DControl starts loading.
            Reset();
            DControl.LoadValues();
        }

        public override void SaveValues()
        {
            // The Saving state is set before DControl begins its save.
            SetState(ControlState.Saving);
            DControl.SaveValues();
        }

        public override void Reset()
        {
            base.Reset();

            // Init runs once per instance; later calls to Reset only call DControl.Reset.
            if (!m_initialized)
            {
                DControl.Init();
                m_initialized = true;
            }

            DControl.Reset();
        }

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            // Values arriving for this manager are handed straight to DControl.SetValue by id,
            // without a base call.
            DControl.SetValue(id, val, vo);
        }

        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id, vo);
        }

        public override void RWError(string id, ValueOptions vo)
        {
            // A failure on the relay output options request is not shown as an error. A failed
            // read is turned into an empty value, and a failed write is reported as written. Every
            // other id goes to DControl.RWError, and its bool result is ignored.
            if (vo != null && id == "onvif:/DeviceIO/GetRelayOutputOptions")
            {
                if (vo.IsReadOperation)
                    DControl.SetValue(id, "", vo);
                else
                    DControl.ValueWritten(id, vo);
            }
            else
                DControl.RWError(id, vo);
        }

        public override void Freeze(bool on)
        {
            base.Freeze(on);
            DControl.Freeze(on);
        }

        public override bool IsValidData()
        {
            string eMsg = null;
            // DControl may fill eMsg; only a non-null message is added to this control's errors,
            // whatever the returned result.
            bool b = DControl.IsValidData(ref eMsg);

            if (eMsg != null)
                AddErrorMessage(eMsg);

            return b;
        }

        #endregion Public Methods

        public OnvifBase()
        {
            m_control = new OnvifBaseControl(this);
        }

        private bool m_initialized;

        #region DynControl Registration

        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            // Registration can happen before any load, so Reset runs here to make sure
            // DControl.Init has run before DControl sees its first control.
            if (!m_initialized)
                Reset();

            base.RegisterControl(iDynControl, attibuteName, key);
            if ((attibuteName == null) || (attibuteName == "id"))
            {
                if (iDynControl.IsIndexControl && iDynControl is IDynIndexControl)
                {
                    (iDynControl as IDynIndexControl).indexValueChanged
                         -= DControl.IndexControlIndexChanged;
                    (iDynControl as IDynIndexControl).indexValueChanged
                        += DControl.IndexControlIndexChanged;
                }
            }
            DControl.RegisterControl(iDynControl, attibuteName, key);
        }

        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            // Mirrors RegisterControl: the base registration is dropped first, then the index
            // handler and finally DControl's own record.
            base.DeregisterControl(iDynControl, attibuteName, key);
            if ((attibuteName == null) || (attibuteName == "id"))
            {
                if (iDynControl.IsIndexControl && iDynControl is IDynIndexControl)
                    (iDynControl as IDynIndexControl).indexValueChanged
                        -= DControl.IndexControlIndexChanged;
            }
            DControl.DeregisterControl(iDynControl, attibuteName, key);
        }

        #endregion DynControl Registration

        public void SetErrorMessageInGroup(IDynControl group, HashSet<string> msg)
        {
            // The messages are joined with newlines in the set's enumeration order; an empty set
            // adds an empty string.
            this.AddErrorMessage(string.Join("\n", msg));
            base.SetErrorMessageInGroup(group);
        }
    }
}

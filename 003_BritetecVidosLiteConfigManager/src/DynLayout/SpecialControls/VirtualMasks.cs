/*
 * Adapts VirtualMasksControl to the dynamic layout framework. Each lifecycle call (load, save,
 * incoming value, write confirmation, error, reset, freeze) is forwarded to the control. The
 * control reports back through SendEventValueReceived, SendEventValueSaved and
 * SetErrorMessageInGroup. The class info is built once and registers the name virtualmasks with
 * CreateDynControl as its factory.
 */
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class VirtualMasks : DynControl<VirtualMasksControl>
    {
        /// <summary>
        /// Shared by all instances and filled on the first GetClassInfo call.
        /// </summary>
        static ClassInfo m_classInfo = null;

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        /// <summary>
        /// Ignores its attributes and always returns a new instance.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new VirtualMasks();
        }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("virtualmasks");
                // Prüfung, ob Element mit Superuser Rechten gelesen werden kann
                m_classInfo.SetProperties(DCProperties.UserPrivileges);
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            DControl.SetValue(id, val, vo);
        }

        public override void SaveValues()
        {
            DControl.SaveValues();
        }

        public override void LoadValues()
        {
            // Reset runs first so counters and page state from an earlier round don't mix with the
            // new reads.
            Reset();
            DControl.LoadValues();
        }

        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id);
        }

        public override void RWError(string id, ValueOptions vo)
        {
            DControl.RWError(id, vo);
        }

        public override void Reset()
        {
            base.Reset();
            DControl.Reset();
        }

        public VirtualMasks()
        {
            // The control keeps this instance as m_parent and reports its results back through it.
            m_control = new VirtualMasksControl(this);
        }

        public override void Freeze(bool on)
        {
            base.Freeze(on);
            DControl.Freeze(on);
        }

        /// <summary>
        /// Lets the control put its read or write errors into the parent group.
        /// </summary>
        public void SetErrorMessageInGroup()
        {
            base.SetErrorMessageInGroup(this.ParentControl);
        }
    }
}

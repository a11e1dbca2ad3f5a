/*
 * Wraps a VRMUserManagementControl so the dynamic layout can create it by the class name
 * "vrmusermanagement" and forward values, write results and errors to it. Each save gets a new
 * cancellation token, and freezing the control cancels the save currently running. Loading is
 * skipped while frozen; a failed load sets the read/write error flag, and a successful load puts
 * the control into the Loaded state.
 */
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class VRMUserManagement : DynControl<VRMUserManagementControl>
    {
        private static ClassInfo m_classInfo;
        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new VRMUserManagement();
        }
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("vrmusermanagement");
                m_classInfo.createControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public VRMUserManagement()
        {
            m_control = new VRMUserManagementControl(this);
        }

        public override void AddValue(string id, object val, Utility.ValueOptions vo = null)
        {
            DControl.SetValue(id, val, vo);
        }

        /// <summary>
        /// Replaced on each SaveValues, so Freeze cancels only the most recent save.
        /// </summary>
        System.Threading.CancellationTokenSource cancelationTokenSurce = new System.Threading.CancellationTokenSource();

        public override void SaveValues()
        {
            cancelationTokenSurce = new System.Threading.CancellationTokenSource();
            DControl.SaveValues(cancelationTokenSurce.Token);
        }
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            if (on)
                cancelationTokenSurce.Cancel();
        }
        public override void LoadValues()
        {
            // A frozen control keeps its current content and does not reload.
            if (State == ControlState.Freeze)
                return;
            Reset();
            // The inner control returns false when loading fails; the state then stays unchanged
            // and the error flag is set instead.
            if (!DControl.LoadValues())
            {
                ReadWriteError = true;
                return;
            }
            SetState(ControlState.Loaded);
        }
        public override void ValueWritten(string id, Utility.ValueOptions vo)
        {
            DControl.ValueWritten(id);
        }
        public override void RWError(string id, Utility.ValueOptions vo)
        {
            DControl.RWError(id, vo);
        }
    }

}

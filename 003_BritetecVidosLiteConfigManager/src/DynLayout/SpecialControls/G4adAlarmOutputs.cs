/*
 * Wraps a G4adAlarmOutputsControl in the dynamic-layout framework and passes incoming values,
 * value-written notices, read/write errors, freezing, resets and loads on to that inner control.
 * It also keeps a duplicate-free list of child controls as a group. The inner control is created
 * in the constructor, and its own controls are built only when FinishControlCreation runs.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class G4adAlarmOutputs : DynControl<G4adAlarmOutputsControl>, IDynControlGroup
    {
        protected List<IDynControl> m_childControls = new List<IDynControl>();

        public override ClassInfo ClassInfo
        {
            get
            {
                // The factory ignores its attributes and always builds a new G4adAlarmOutputs.
                return new ClassInfo("g4adalarmoutputs", (Attributes a) => new G4adAlarmOutputs());
            }
        }

        #region Init

        public G4adAlarmOutputs()
        {
            m_control = new G4adAlarmOutputsControl(this);
        }

        public override void FinishControlCreation()
        {
            DControl.CreateControls();
        }
        #endregion

        #region IDynControlGroup Members

        public IEnumerable<IDynControl> ChildControls
        {
            get { return m_childControls; }
        }

        public void AddControl(IDynControl control)
        {
            // The Contains check keeps each child at most once, so adding the same control twice
            // leaves a single entry.
            if (!m_childControls.Contains(control))
                m_childControls.Add(control);
        }

        public void RemoveControl(IDynControl control)
        {
            if (m_childControls.Contains(control))
                m_childControls.Remove(control);
        }

        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id);
        }
        #endregion


        #region Freeze/LoadValue/Reset

        public override void Freeze(bool on)
        {
            base.Freeze(on);
            DControl.Freeze(on);
        }

        public override void LoadValues()
        {
            // Reset runs first, so the base state and the inner control are cleared before the
            // inner control loads fresh values.
            Reset();
            DControl.LoadValues();
        }

        public override void Reset()
        {
            base.Reset();
            DControl.Reset();
        }
        #endregion

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            DControl.SetValue(id, val, vo);
        }

        public override void RWError(string id, ValueOptions vo)
        {
            // Errors are dropped while frozen, when no options are supplied, or while the cover is
            // visible.
            if ((State == ControlState.Freeze) || (vo == null) || (CoverVisible))
                return;

            DControl.RWError(id, vo);
        }
    }
}

/*
 * Connects a G4adAlarmInputsControl to the dynamic-layout framework by passing the framework's
 * calls (written values, freezing, loading, resetting, read/write errors and creation) on to the
 * inner control in DControl. The constructor creates that control with a reference back to this
 * wrapper. FinishControlCreation then has it build its own controls. Child dynamic controls
 * registered through AddControl are kept in a list that holds no duplicates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class G4adAlarmInputs : DynControl<G4adAlarmInputsControl>, IDynControlGroup
    {
        public override ClassInfo ClassInfo
        {
            get
            {
                // The factory delegate ignores its attributes and builds a G4adAlarmInputs.
                return new ClassInfo("g4adalarminputs",
                    delegate(Attributes a)
                    {
                        return new G4adAlarmInputs();
                    }
                );
            }
        }

        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id);
        }

        public override void Freeze(bool on)
        {
            // The wrapper's own state changes first, and then the inner control follows the same
            // flag.
            base.Freeze(on);
            DControl.Freeze(on);
        }

        public override void LoadValues()
        {
            // Clears both the wrapper and the inner control before loading, so the load starts
            // from reset state.
            Reset();
            DControl.LoadValues();
        }

        public override void Reset()
        {
            base.Reset();
            DControl.Reset();
        }

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            DControl.SetValue(id, val, vo);
        }

        public override void RWError(string id, ValueOptions vo)
        {
            // Read/write errors are dropped while frozen, when they have no options, or while the
            // cover is visible.
            if (State == ControlState.Freeze || vo == null || CoverVisible) { return; }
            DControl.RWError(id, vo);
        }

        // IDynControlGroup's members

        protected List<IDynControl> m_childControls = new List<IDynControl>();

        /// <summary>
        /// default c'tor
        /// </summary>
        public G4adAlarmInputs()
        {
            // The inner control gets a reference to this wrapper.
            m_control = new G4adAlarmInputsControl(this);
        }

        public override void FinishControlCreation()
        {
            DControl.CreateControls();
        }

        public IEnumerable<IDynControl> ChildControls { get { return m_childControls; } }

        public void AddControl(IDynControl control)
        {
            // Adding a control that is already registered leaves a single entry.
            if (!m_childControls.Contains(control))
            {
                m_childControls.Add(control);
            }
        }

        public void RemoveControl(IDynControl control)
        {
            // Removing a control that was never added does nothing.
            if (m_childControls.Contains(control))
            {
                m_childControls.Remove(control);
            }
        }
    }
}

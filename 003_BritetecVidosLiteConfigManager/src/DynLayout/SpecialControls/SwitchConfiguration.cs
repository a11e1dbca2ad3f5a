using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// This class is used to display switch matrix configuration
    /// </summary>
    public class SwitchConfiguration : DynControl<SwitchConfigurationControl>, IDynControlGroup
    {
        /// <summary>
        /// Creates a dynamic switch configuration control from the given attributes
        /// </summary>
        /// <param name="a">The attributes that describe this switch configuration control</param>
        /// <returns>The dynamic control object as interface</returns>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new SwitchConfiguration();
        }

        /// <summary>
        /// Builds a new ClassInfo on every read, unlike the cached one in SysLicence; the name
        /// "switchconfiguration" is the key this control is created under.
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get
            {
                return new ClassInfo("switchconfiguration", CreateDynControl);
            }
        }

        /// <summary>
        /// Loads values from device.
        /// </summary>
        public override void LoadValues()
        {
            // Clears the previous values first so a failed or partial load never shows data of the
            // previously selected device.
            Reset();
            DControl.LoadValues();
        }

        /// <summary>
        /// Saved all values to device and shows error if any.
        /// </summary>
        public override void SaveValues()
        {
            DControl.SaveValues();
        }

        /// <summary>
        /// Adds a value to the pending value collection.
        /// </summary>
        /// <param name="id">Destination identifier</param>
        /// <param name="val">Value to save</param>
        /// <param name="vo">ValueOptions including information like the RCP type.</param>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            // Every incoming value, with its ValueOptions, is handed to the hosted control, which
            // decides which ids it uses.
            DControl.SetValue(id, val, vo);
        }

        /// <summary>
        /// Device returns this message when a value was written correctly.
        /// </summary>
        /// <param name="id">Destination identifier</param>
        /// <param name="vo">ValueOptions including information like the RCP type.</param>
        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id, vo);
        }

        /// <summary>
        /// Device returns this message when an error happened when reading or writing values.
        /// </summary>
        /// <param name="id">Destination identifier</param>
        /// <param name="vo">ValueOptions including information like the RCP type.</param>
        public override void RWError(string id, ValueOptions vo)
        {
            DControl.RWError(id, vo);
        }

        /// <summary>
        /// Overloaded: Resets all standard values and the own control too.
        /// </summary>
        public override void Reset()
        {
            // The base part is reset before the hosted control so both end up in their initial
            // state.
            base.Reset();
            DControl.Reset();
        }

        #region IDynControlGroup Members

        /// <summary>
        /// All child dynamic controls.
        /// </summary>
        protected List<IDynControl> m_childControls = new List<IDynControl>();

        /// <summary>
        /// Perforams the default initiallization
        /// </summary>
        public SwitchConfiguration() : base()
        {
            // The hosted control gets this object as parent so it can report values and state back
            // through it.
            m_control = new SwitchConfigurationControl(this);
        }

        /// <summary>
        /// Lets the own control create its controls.
        /// </summary>
        public override void FinishControlCreation()
        {
            // Child controls are created only here, after the dynamic layout has finished building
            // this control.
            DControl.CreateControls();
        }

        /// <summary>
        /// Returns the child dynamic contols.
        /// </summary>
        public IEnumerable<IDynControl> ChildControls => m_childControls;

        /// <summary>
        /// Adds a new dynamic control to the child list.
        /// </summary>
        /// <param name="control">The dynamic control object to add as interface</param>
        public void AddControl(IDynControl control)
        {
            // Duplicates are ignored, so adding the same control twice leaves one entry.
            if (!m_childControls.Contains(control))
            {
                m_childControls.Add(control);
            }
        }

        /// <summary>
        /// Removes the given dynamic control from the control list.
        /// </summary>
        /// <param name="control">The dynamic control object to remove as interface</param>
        public void RemoveControl(IDynControl control)
        {
            // Removing a control that is not in the list does nothing.
            if (m_childControls.Contains(control))
            {
                m_childControls.Remove(control);
            }
        }

        #endregion
    }
}

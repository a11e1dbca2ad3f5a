using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// This class is used to display licence information and a textbox to enter a new licence code.
    /// </summary>
    public class SysLicence : DynControl<SysLicenceControl>
    {
        #region IDynControl Members
        /// <summary>
        /// Returns the cached ClassInfo, so all instances share one object.
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }
        #endregion

        /// <summary>
        /// Creates a dynamic license control from the given attributes
        /// </summary>
        /// <param name="a">The attributes that describe this license control</param>
        /// <returns>The dynamic control object as interface</returns>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new SysLicence();
        }

        private static ClassInfo m_classInfo = null;

        /// <summary>
        /// Returns the ClassInfo of this class
        /// </summary>
        /// <returns>Class information</returns>
        public static ClassInfo GetClassInfo()
        {
            // Created on first use and reused afterwards, under the name "syslicence".
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("syslicence");
                m_classInfo.createControl = CreateDynControl;
            }
            return m_classInfo;
        }

        #region IDynControl implementation

        /// <summary>
        /// Loads values from device.
        /// </summary>
        public override void LoadValues()
        {
            // Clears the previous values first so data of a formerly selected recorder never stays
            // visible.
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
            // The ValueOptions are dropped here because the license control only needs the id and
            // the value.
            DControl.SetValue(id, val);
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
            base.Reset();
            DControl.Reset();
        }

        /// <summary>
        /// Performs the default initiallization
        /// </summary>
        public SysLicence()
            : base()
        {
            // The hosted control gets this object as parent so it can report values and errors
            // back.
            m_control = new SysLicenceControl(this);
        }

        #endregion
    }
}

/*
 * Wraps a group box control of type T, created either by a supplied factory or by T's
 * parameterless constructor, and keeps it in the inherited m_control field. Layout attributes
 * change the header text, visibility and an optional index number, and adding or removing children
 * is passed straight to the wrapped control. Loading only resets status and marks the control
 * loaded, and saving only raises the saved event.
 */
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// The new() constraint lets the parameterless constructor build T directly, and the class
    /// constraint lets DControl cast m_control back with as.
    /// </summary>
    public class DynGroupBoxBase<T> : DynControl<T>, IDynControlGroup, IDynIndexControl where T : class, IGroup, new()
    {
        protected string m_headerText = "";
        protected int m_idIndex = -1;
        /// <summary>
        /// Static in a generic class, so each closed type T has its own instance, built on the
        /// first GetClassInfo call and reused afterwards.
        /// </summary>
        private static ClassInfo m_classInfo;
        protected bool m_isIndexControl;

        public DynGroupBoxBase(System.Func<IDynControl, T> creator)
        {
            // The factory receives this wrapper, so the control it builds can refer back to its
            // owner.
            m_control = creator(this);
            DisableCondition = Controls.DynLayout.Util.DisableConditionEnum.Always;
        }

        /// <summary>
        /// Konstruktor für die Vererbung
        /// </summary>
        public DynGroupBoxBase()
        {
            m_control = new T();
            DisableCondition = Controls.DynLayout.Util.DisableConditionEnum.Always;
        }

        public T DControl => m_control as T;

        public override ClassInfo ClassInfo => GetClassInfo();

        public static new ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("groupbox");
                // The Forms factory hands its attribute argument to the inner control, while the
                // web factory ignores its argument.
                m_classInfo.createControl = attr => new FormsDynGroupBox(c => new FormsDynGroupBoxControl(c, attr));
                m_classInfo.createWebControl = a => new WebDynGroupBox(c => new WebDynGroupBoxControl());
            }
            return m_classInfo;
        }

        #region Properties

        public string HeaderName => m_headerText;

        public int IdIndex => m_idIndex;

        public override bool IsIndexControl => m_isIndexControl;

        #endregion Properties

        /// <summary>
        /// For example, header "Inputs" with index 3 gives "Inputs: 3", and a group that is not an
        /// index control gives just "Inputs".
        /// </summary>
        public override string GuiValue => IsIndexControl ? $"{HeaderName}: {m_idIndex}" : HeaderName;

        #region IDynIndexControl Members

        public event DynLayoutDefs.IndexValueChangedDelegate indexValueChanged;

        #endregion IDynIndexControl Members

        #region IDynControl Members

        public override void SetAttribute(string key, string val)
        {
            // The base class handles the common attributes first; keys not listed in this switch
            // get no extra handling here.
            base.SetAttribute(key, val);
            switch (key)
            {
                case "name":
                    DControl.Text = m_headerText = Britetec.Translator.Translate(Info.TranslationContext, val);
                    break;

                case "visible":
                    bool visible = false;
                    // A value that is not a valid boolean leaves Visible unchanged.
                    if (bool.TryParse(val, out visible))
                        Visible = visible;
                    break;

                case "numDesc":
                    // Any numDesc attribute makes this an index control, even when parsing fails;
                    // in that case TryParse sets m_idIndex to 0 and no event is raised. With "5",
                    // IdIndex becomes 5 and handlers get Changed with a new CancelEventArgs.
                    m_isIndexControl = true;
                    if (int.TryParse(val, out m_idIndex) && indexValueChanged != null)
                        indexValueChanged(this, ValueChangedAction.Changed, new System.ComponentModel.CancelEventArgs());
                    break;
            }
        }

        #endregion IDynControl Members

        #region IDynControlGroup Members

        public System.Collections.Generic.IEnumerable<IDynControl> ChildControls => DControl.ChildControls;

        public void AddControl(IDynControl control)
        {
            DControl.AddControl(control);
        }

        public void RemoveControl(IDynControl control)
        {
            DControl.RemoveControl(control);
        }

        #endregion IDynControlGroup Members

        #region IConfigValue Members

        public override void LoadValues()
        {
            // A group holds no values of its own, so loading only clears every status and sets the
            // Loaded state.
            ClearStatus(Design.IxdalinStyle2018.ControlStatus.Any);
            SetState(ControlState.Loaded);
        }

        public override void SaveValues()
        {
            SendEventValueSaved();
        }

        #endregion IConfigValue Members
    }
}

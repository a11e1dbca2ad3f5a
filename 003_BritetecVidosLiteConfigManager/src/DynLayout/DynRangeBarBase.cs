using System;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.DynLayout.ClassInfo;


namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// This <c>IDynControl</c> implementation represents a Dyn-control instance based on the <c>IRangeBar</c> interface or a child.
    /// The control instance are usually created internally.
    /// <br />
    /// As attribute keys this control allows 'range' (value to define <c>IRangeBar.TotalMinimum</c> and <c>IRangeBar.TotalMaximum</c>), 'readonly' and 'width'.
    /// <br />
    /// In addition to the base implementation four properties (RangeMinimum, RangeMaximum, TotalMinimum, TotalMaximum) are provided
    /// to explicitly set the range and total values of the range bar and thereby represents a binding of the the access methods provided by the
    /// underlying UI ControlBase implementation to the view model (IDynControl implementation) and hence the ConfigManager view data model.
    /// </summary>
    /// <typeparam name="T">The range bar control type.</typeparam>
    public class DynRangeBarBase<T> : DynControl<T> where T : class, IRangeBar, new()
    {
        // Class information that is requested by the CPP Layout Parser; must be static to make sure that caller gets same information (pointer/reference)
        /// <summary>
        ///  required class information (ClassInfo structure for CPP builder);static; hence accessible at Init-stage
        /// </summary>
        static private ClassInfo m_classInfo = null;
        /// <summary>
        /// Holds the last raw value string handed to ValueString; the getter never reads it and
        /// rebuilds the pair from the control instead.
        /// </summary>
        private string m_value = "";

        // loading depth counter; value change events are ignored while greater than zero
        private int m_init = 0;

        #region getter, setter

        /// <summary>
        /// Property ClassInfo
        /// <br />
        /// This attribute implementation delivers the constant IDynControl class information (class ID, control properties) used by the CPP Layout Parser framework.
        /// </summary>
        /// <value>The instance type 'ClassInfo'</value>
        public override ClassInfo ClassInfo
        {
            // Delegates to the static GetClassInfo so every instance and the layout parser get the
            // same cached object.
            get { return GetClassInfo(); }
        }

        /// <summary>
        /// Property ValueString
        /// <br />
        /// This override delivers the range minimum and range maximum as an integer pair separated by ';'.
        /// </summary>
        /// <value>The current instance value as integer pair</value>
        public override string ValueString
        {
            get
            {
                // Always rebuilt from the live control, so a single-number input such as "7" reads
                // back as "7;7".
                return RangeMinimum.ToString() + ";" + RangeMaximum.ToString();
            }
            set
            {
                m_value = value;
                // Raising the loading counter first makes the RangeChanged/RangeChanging events
                // fired by SetRangeMinMax ignored, so loading never marks the value as changed.
                m_init++;                                           // we are in parser style loading
                // Loading a concrete value ends the multiple-value condition, so the flag is
                // cleared before the new range is applied.
                m_multipleValue = false;                            // if we can load here (and thereby clear) the value, we do no longer have a multiple value issue
                SetRangeMinMax(m_value);
                m_init--;                                           // we are done
                // The Loaded state is set only after the counter is back to its previous value; a
                // nested call leaves the outer loading level in place.
                SetState(ControlState.Loaded);
            }
        }

        /// <summary>
        /// Property MultipleValue
        /// <br />
        /// This override delivers the access method to define or match the multiple value condition to the parent container control.
        /// </summary>
        /// <value>The instance multi_value (bool) value.</value>
        /// <remarks>Switching on temporarily disables change detection -> switch off => change detection (ControlBase level)</remarks>
        public override bool MultipleValue
        {
            get
            {
                return base.MultipleValue;
            }
            set
            {
                // The counter is raised around the flag change so that any change detection it
                // triggers counts as loading.
                m_init++;                                           // in parser style loading we enter no timestamp values in the force process
                m_multipleValue = true;
                m_init--;                                           // we are done

                // set 'multiple' state in parent and display (visualization device dependent -> implementation of 'ControlState' and 'ControlStatus')
                SetStatus(StatusInfo.Multiple, true);
                // Setting the multiple flag also counts as loading the control, so the state
                // becomes Loaded as it does in the ValueString setter.
                SetState(ControlState.Loaded);
            }
        }

        /// <summary>
        /// Method CreateDynControl
        /// <br />
        /// This static method is used by CPP Layout Parser to actually create a new DynProgressBar instance. This function is mapped to the function pointer provided with
        /// the 'ClassInfo' object.
        /// </summary>
        static public IDynControl CreateDynControl(Attributes a)
        {
            // Whatever the generic argument, the factory always returns a DynProgressBar.
            return new DynProgressBar();
        }

        /// <summary>
        /// Method GetClassInfo
        /// <br />
        /// This static method is used by CPP Layout Parser to obtain the class information object of a progress bar. This object contains the master key, applicable control options/properties and the function pointer
        /// required to create an instance of DynProgressBar.
        /// </summary>
        static public ClassInfo GetClassInfo()
        {
            // Lazy creation is not locked; it relies on the parser calling this from one thread
            // during initialisation.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("progressbar");
                // Declaring ValueString lets the caching layer take its initial state from the
                // "min;max" string.
                m_classInfo.SetProperties(DCProperties.ValueString);     // ValueString => set initial state for CachedStateRow (caching)
                m_classInfo.createControl = CreateDynControl;
            }

            return m_classInfo;
        }

        #endregion getter, setter

        #region public methods

        /// <summary>
        /// Method SetAttribute<br />
        /// This override matches the virtual implementation provided by DynControlBase to process the supported attributes explicitly for this type of control.
        /// Basically it is the 'Attribute Parser' associated with the readout of this control instances resource attributes and transforms the same to class
        /// member operations.
        /// </summary>
        /// <param name="key">The key string from the current resource attribute row.</param>
        /// <param name="val">The val string from the current resource attribute row.</param>
        public override void SetAttribute(string key, string val)
        {
            // The base class sees every attribute first; only the three keys below get extra
            // handling here, and unknown keys are ignored.
            base.SetAttribute(key, val);
            switch (key)
            {
                case "range":
                    // The total range bounds where the selected range may lie; it takes the same
                    // "min;max" or single-number form as the value.
                    SetRangeTotalMinMax(val);
                    break;

                case "readonly":
                    bool b = DynLayoutTools.ToBool(val);
                    // Only a true value changes anything; "false" leaves AlwaysDisabled as it
                    // already was.
                    if (b) AlwaysDisabled = true;
                    break;

                case "width":
                    Int32 nwidth = DynLayoutTools.ToInt(val);
                    // A negative width is dropped; the raw string, not the parsed number, is
                    // passed on so the size tools can read their own format.
                    if (nwidth >= 0)
                        DynSizeTools.SetWidth(val, Control);
                    break;

                default:
                    break;
            } // switch (key)
        }

        #endregion public methods

        #region properties, fields on top level

        #region min, max

        /// <summary>
        /// get or sets the control minimum value (fixed beginning of the Range) and automatically the control maximum must be >=.
        /// </summary>
        /// <value>The range minimum, must be >= InstanceRange.Minimum</value>
        public Int32 RangeMinimum
        {
            get
            {
                return DControl.RangeMinimum;
            }
            set
            {
                // The loading counter keeps this programmatic change from setting IsValueChanged.
                m_init++;                                   // we are in parser style loading
                // The control enforces the ordering itself; per the summary, the maximum is kept
                // at or above the new minimum.
                DControl.RangeMinimum = value;
                m_init--;                                   // we are done
            }
        }

        /// <summary>
        /// get or sets the control maximum value (sliding end of the Range) and automatically the control minimum must be &lt;=.
        /// </summary>
        /// <value>The range maximum, must be &lt;= InstanceRange.Maximum</value>
        public Int32 RangeMaximum
        {
            get
            {
                return DControl.RangeMaximum;
            }
            set
            {
                m_init++;                                   // we are in parser style loading
                DControl.RangeMaximum = value;
                m_init--;                                   // we are done
            }
        }

        /// <summary>
        /// get or sets the minimum value of the total range visualized with the control
        /// </summary>
        /// <value>The total range minimum, 'RangeMinimum' >= TotalMinimum.</value>
        public Int32 TotalMinimum
        {
            get
            {
                return DControl.TotalMinimum;
            }
            set
            {
                m_init++;                                   // we are in parser style loading
                // Like the range setters, this is wrapped in the loading counter so that events
                // fired while setting the bound do not count as user edits.
                DControl.TotalMinimum = value;
                m_init--;                                   // we are done
            }
        }

        /// <summary>
        /// get or sets the maximum value of the total range visualized with the control
        /// </summary>
        /// <value>Total range maximum, 'RangeMaximum' &lt;= TotalMaximum.</value>
        public Int32 TotalMaximum
        {
            get
            {
                return DControl.TotalMaximum;
            }
            set
            {
                m_init++;                                   // we are in parser style loading
                DControl.TotalMaximum = value;
                m_init--;                                   // we are done
            }
        }

        #endregion min, max

        #endregion properties, fields on top level

        #region methods, functions on top level

        /// <summary>
        /// assigns the total value range of the progress bar from the xml.
        /// </summary>
        /// <param name="val"></param>
        private void SetRangeTotalMinMax(string val)
        {
            // Starts at zero so a single number such as "100" gives a total range of 0..100.
            Int32 min = 0;
            Int32 max = 0;

            // xml parser converts '&lt;' symbol to '<'-symbol automatically**
            if (!StringTools.ParseRange(val, ';', out min, out max) && !Int32.TryParse(val, out max))
                return;

            // This path does not raise the loading counter, so any range events it causes can mark
            // the value as changed.
            DControl.TotalMaximum = max;
            // The maximum is assigned before the minimum, so the control moves the upper bound
            // first.
            DControl.TotalMinimum = min;
        }

        /// <summary>
        /// assigns the value range of the progress bar from the xml.
        /// </summary>
        /// <param name="val"></param>
        private void SetRangeMinMax(string val)
        {
            // Falls back to a single number: "5;20" gives 5..20, and "12" gives the empty range
            // 12..12.
            Int32 min = 0;
            Int32 max = 0;

            // xml parser converts '&lt;' symbol to '<'-symbol automatically**
            if (StringTools.ParseRange(val, ';', out min, out max))
            {
                DControl.RangeMinimum = min;
                DControl.RangeMaximum = max;
            }
            else if (Int32.TryParse(val, out max))
            {
                // The right-hand assignment runs first, so the maximum is set before the minimum;
                // input that parses neither way leaves the range unchanged.
                DControl.RangeMinimum = DControl.RangeMaximum = max;
            }
        }

        /// <summary>
        /// event handler for the "range changed" event of the control; forwards it as a value change.
        /// </summary>
        /// <param name="sender">who has called this event</param>
        /// <param name="e">paramters of the transmitted event</param>
        private void DControl_RangeChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }

        /// <summary>
        /// Changes during a drag are also reported, so the value counts as changed before the drag
        /// ends.
        /// </summary>
        private void DControl_RangeChanging(object sender, EventArgs e)
        {
            OnValueChanged();
        }

        /// <summary>
        /// checks if the event is generated internally during initialization (only the init == 0 event is passed to the 'registered' handlers)<br />
        /// the base control (grid manager, tab dialog, ...) registers onto this event of all controls to support parser style load.
        /// </summary>
        private void OnValueChanged()
        {
            // Every setter above raises m_init, so only changes coming from the control itself,
            // outside loading, get through.
            if (m_init > 0) return;                                 // we don't want to see loading events
            IsValueChanged = true;
        }

        protected DynRangeBarBase()
        {
            // The control is created here because of the new() constraint; the handlers must be
            // attached after it exists.
            m_control = new T();
            DControl.RangeChanged += DControl_RangeChanged;
            DControl.RangeChanging += DControl_RangeChanging;
        }

        #endregion methods, functions on top level
    }
}

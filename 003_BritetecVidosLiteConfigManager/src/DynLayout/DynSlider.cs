/*
 * Desktop slider: a DynNumeric over a Slider that shares the mapper m_mapper, which converts
 * between numbers and display text. Setting Minimum or Maximum resizes the companion spin box to
 * fit the longer bound. AddValue adds each incoming value to a running sum. When the sources
 * disagree, MultipleValue uses that sum to place the slider at their average, clamped into range,
 * and shows placeholder text. OnValueChanged copies the mapper's display text into the spin box
 * and flags changes once the control is loaded; m_init, a bool here, guards programmatic updates.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;


namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynSlider : DynNumeric<Slider>
    {
         public const String Name = "slider";

        public override decimal Maximum
        {
            get { return base.Maximum; }
            set
            {
                base.Maximum = value;
                SetSpinBoxSize();
            }
        }
        public override decimal Minimum
        {
            get { return base.Minimum; }
            set
            {
                base.Minimum = value;
                SetSpinBoxSize();
            }
        }

        void SetSpinBoxSize()
        {
            // Width is set from the character count of the longer bound: min -10 and max 100 both
            // have 3 characters, so the width is "3".
            var minl = Minimum.ToString().Length;
            var maxl = Maximum.ToString().Length;
            var l = Math.Max(minl, maxl);
            DynSizeTools.SetWidth(l.ToString(), DControl.SpinBox);
        }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        /// <summary>
        /// Running sum of values received through AddValue; cleared by Reset.
        /// </summary>
        decimal m_average;
        public override bool MultipleValue
        {
            get { return m_mapper.MultipleValue; }
            set
            {
                // The previous guard value is saved and restored at the end, so this setter also
                // works inside another guarded update.
                var b = m_init;
                m_init = true;
                // Midpoint used when nothing has been received, for example 50 for the range 0 to
                // 100. Received values 10 and 30 give 40 / 2 = 20 instead.
                decimal dv = (Minimum + Maximum) / 2;
                if (ReceivedCount > 0)
                {
                    dv = m_average / ReceivedCount;
                }
                // Clamped into [Minimum, Maximum] before mapping.
                if (dv <= Minimum)
                {
                    dv = Minimum;
                }
                if (dv >= Maximum)
                {
                    dv = Maximum;
                }
                m_mapper.DisplayString = DynLayoutTools.MultipleText_tr;
                int i = -1;
                // If Map's text does not parse, TryParse leaves dv at 0. When Map's out index is
                // not -1, that index is used as DisplayValue instead of the number.
                decimal.TryParse(m_mapper.Map(dv, out i), out dv);
                if (i != -1)
                {
                    m_mapper.DisplayValue = i;
                }
                else
                {
                    m_mapper.DisplayValue = dv;
                }
                m_mapper.MultipleValue = true;
                m_init = b;
                SetState(ControlState.Loaded);
            }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new DynSlider();
        }
        static ClassInfo m_classInfo;
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName(Name);
                m_classInfo.SetProperties(DCProperties.ValueString);
                m_classInfo.createControl = DynSlider.CreateDynControl;
                m_classInfo.createWebControl = WebDynSlider.CreateDynControl;
            }
            return m_classInfo;
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            bool b = false;
            switch (key)
            {
                case "valueaslabel":
                    // valueaslabel=true makes the spin box read-only.
                    if (Boolean.TryParse(val, out b) && b)
                        DControl.SpinBox.ReadOnly = true;
                    break;
                case "readonly":
                    b = DynLayoutTools.ToBool(val);
                    // Only true changes anything; the slider is made read-only.
                    if (b)
                        DControl.ReadOnly = true;
                    break;
                case "spinboxvisible":
                    var bl = false;
                    if (Boolean.TryParse(val, out bl))
                    {
                        if (bl == false)
                        {
                            // spinboxvisible=false makes the spin box read-only; it is not hidden.
                            DControl.SpinBox.ReadOnly = true;
                        }
                    }
                    break;
                case "labelvisible":
                    var hide = false;
                    if (Boolean.TryParse(val, out b))
                    {
                        if (hide)
                        {
                            DControl.SpinBox.ReadOnly = true;
                        }
                    }
                    break;
                case "width":
                    var width = DynLayoutTools.ToInt(val);
                    break;

            }
        }

        public override void Set(String key, Object val)
        {
            base.Set(key, val);
            // "range" accepts a RangeInt or a RangeDecimal and copies its bounds to the mapper;
            // other types are left to the base Set call above.
            if (key == "range")
            {
                if (val is Britetec.VidosLite.ConfigManager.Collections.RangeInt)
                {
                    var ri = (Britetec.VidosLite.ConfigManager.Collections.RangeInt)val;
                    DControl.Mapper.Min = ri.Min;
                    DControl.Mapper.Max = ri.Max;
                }
                else if (val is Britetec.VidosLite.ConfigManager.Collections.RangeDecimal)
                {
                    var ri = (Britetec.VidosLite.ConfigManager.Collections.RangeDecimal)val;
                    DControl.Mapper.Min = ri.Min;
                    DControl.Mapper.Max = ri.Max;
                }
            }
        }
        public override void Reset()
        {
            // The sum is cleared before the base reset, so a new round of AddValue calls starts
            // again from zero.
            m_average = 0;
            base.Reset();
        }
        public DynSlider()
        {
            // The Slider is built around the same mapper, so slider and spin box show one shared
            // value.
            m_control = new Slider(m_mapper);
            DControl.KeyDown += (o, e) =>
            {
                CheckControlKey(e.KeyCode, this);
            };
            // Every mapper change updates the spin box text through OnValueChanged.
            m_mapper.onValueChanged += OnValueChanged;
        }
        public override void AddValue(string id, object oval, Utility.ValueOptions vo = null)
        {
            string val = Convert.ToString(oval);
            decimal v;
            // Parsed with invariant culture and any number style; text that does not parse adds 0
            // to the sum.
            decimal.TryParse(val, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out v);
            m_average += v;
            base.AddValue(id, oval, vo);
            // With the test-automation setting on, the spin box is named after the control's
            // absolute id, but only if it has no name yet.
            if (Britetec.VidosLite.ConfigManager.Settings.Settings.TestAut
                && string.IsNullOrEmpty(DControl.SpinBox.Name))
            {
                DControl.SpinBox.Name = Info.AbsoluteCID;
            }
        }

        private void UpdateLabel()
        {
            if (m_init) return;
            if (DControl == null) return;
            var b = m_init;
            m_init = true;
            DControl.SpinBox.Text = m_mapper.DisplayString;
            m_init = false;
        }

        void OnValueChanged(DynNumMapper.Source source)
        {
            if (m_init) return;
            DControl.SpinBox.Text = m_mapper.DisplayString;
            // Only changes from the Display source count as edits; other sources only refresh the
            // text.
            if (source != DynNumMapper.Source.Display) return;
            // Changes made before the control is loaded do not mark the value as changed.
            if (State >= ControlState.Loaded)
            {
                IsValueChanged = true;
            }
        }
    }
}

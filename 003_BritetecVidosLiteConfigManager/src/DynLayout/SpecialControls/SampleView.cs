/*
 * Wraps a SampleViewControl so the dynamic layout can create it by the class name "sampleview" and
 * drive it through the usual control calls. Load, save, value, error and reset calls are passed
 * straight to the inner control. Layout attributes set its size and read-only state. Setting the
 * "images" key clears both lists and reloads them from the given directory. Changes reported by
 * the inner control are passed on as a value-changed event.
 */
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class SampleView : DynControl<SampleViewControl>
    {
        /// <summary>
        /// Created on the first call to GetClassInfo and then shared by every SampleView instance.
        /// </summary>
        static ClassInfo m_classInfo;

        public SampleView()
        {
            SampleViewControl view = new SampleViewControl(this);

            m_control = view;
            // The inner control raises changed when a load batch finishes after an edit, or when
            // images are cut or deleted; this forwards it to the layout.
            view.changed += View_changed;
        }

        private void View_changed()
        {
            SendEventValueChanged();
        }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        /// <summary>
        /// The attributes are ignored here; they reach the control later through SetAttribute.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new SampleView();
        }
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("sampleview");
                m_classInfo.createControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id, vo);
        }
        public override void LoadValues()
        {
            DControl.LoadValues();
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            switch (key)
            {
                case "width":
                    DControl.Width = DynLayoutTools.ToInt(val);
                    break;
                case "height":
                    DControl.Height = DynLayoutTools.ToInt(val);
                    break;
                // Only a true value has an effect, so "readonly=false" never clears an
                // AlwaysDisabled set earlier.
                case "readonly":
                    bool b = DynLayoutTools.ToBool(val);
                    if (b)
                    {
                        AlwaysDisabled = true;
                    }
                    break;
            }
        }
        public override void AddValue(string id, object val, Utility.ValueOptions vo = null)
        {
            DControl.SetValue(id, val, vo);
        }
        public override void Freeze(bool on)
        {
            base.Freeze(on);
        }
        /// <summary>
        /// Only the "images" key is handled, and its value is used as a directory path; Reset runs
        /// first so the reload does not add to images already shown.
        /// </summary>
        public override void Set(string key, object val)
        {
            if (key == "images")
            {
                Reset();
                DControl.Reload(val.ToString());
            }
        }
        public override void Reset()
        {
            DControl.Reset();
            base.Reset();
        }
        public override void SaveValues()
        {
            DControl.SaveValues();
        }
        public override void RWError(string id, ValueOptions vo)
        {
            DControl.RWError(id, vo);
        }
    }
}

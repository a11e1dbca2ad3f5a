/*
 * Web spin box: a numeric control built on WebDynTextBoxControl and registered as "spinbox". Both
 * its desktop and web factories create this web type. SetAttribute adds "readonly", parsed with
 * Boolean.TryParse.
 */
using System;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebDynSpinBox : DynNumeric<WebDynTextBoxControl>
    {
        public WebDynSpinBox()
        {
            m_control = new WebDynTextBoxControl();
        }
        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }
        static ClassInfo m_classInfoSpinBox;

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfoSpinBox == null)
            {
                m_classInfoSpinBox = new ClassInfo();
                m_classInfoSpinBox.SetName("spinbox");
                m_classInfoSpinBox.SetProperties(DCProperties.ValueString);
                // Both factories return the web type; the attributes are not used.
                m_classInfoSpinBox.createControl = (a) => { return new WebDynSpinBox(); };
                m_classInfoSpinBox.createWebControl = (a) => { return new WebDynSpinBox(); };
            }
            return m_classInfoSpinBox;
        }
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "readonly")
            {
                bool b = false;
                // Only text Boolean.TryParse accepts, "true" or "false" in any case, changes
                // ReadOnly; anything else leaves it as it is.
                if (Boolean.TryParse(val, out b))
                    DControl.ReadOnly = b;
            }
        }
    }
}

/*
 * Describes one control on a privacy mask page and builds it on demand. The constructor only
 * stores the settings, and Create later asks the factory for a control by name and id under the
 * given parent. Create then subscribes the change callback and applies the label. A label control
 * gets the label as its text and value string, while any other control gets it as its info label.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class PrivacyMaskPageControl
    {
        string m_controlName;
        object m_control;
        bool m_visible;
        string m_label;
        string m_id;
        string m_value;

        public string Name
        {
            get { return m_controlName; }
        }

        public string Label
        {
            get { return m_label; }
        }

        public string ID
        {
            get { return m_id; }
        }

        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; }
        }

        public object Control
        {
            get { return m_control; }
            set { m_control = value; }
        }

        public IDynControl IDynControl
        {
            // Returns null until Create has run, or when the created object is not an IDynControl,
            // in which case Create skips all setup.
            get { return m_control as IDynControl; }
        }

        public PrivacyMaskPageControl(string name, string id, bool visible, string label, string value = null)
        {
            m_controlName = name;
            m_id = id;
            m_visible = visible;
            m_label = label;
            m_value = value;
        }

        public void Create(IDynControlGroup parent, DynLayoutDefs.ValueChangedDelegate delegateValueCahnged)
        {
            m_control = Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents.DynControlFactory.CreateDynControl(m_controlName, m_id, parent);
            if (IDynControl != null)
            {
                IDynControl.valueChanged += delegateValueCahnged;
                // With a null Label, non-label controls keep their default info label, but a label
                // control still receives the null as its text.
                if (Label != null && !(IDynControl is WebDynLabel))
                {
                    IDynControl.Info.Label = Label;
                }
                else if (IDynControl is WebDynLabel)
                {
                    (IDynControl as WebDynLabel).DControl.Text = Label;
                    IDynControl.ValueString = Label;
                }

                // Value defaults to null in the constructor, so a button gets a "name" attribute
                // only when a value was passed.
                if (Value != null && IDynControl is WebDynButton)
                {
                    (IDynControl as WebDynButton).SetAttribute("name", Value);
                }
            }
        }
    }
}

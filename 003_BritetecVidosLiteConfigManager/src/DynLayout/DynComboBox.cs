/*
 * Specializes the shared combo-box logic for a desktop drop-down. Each constructor wires the
 * wrapped control's selection-changed and key-down events to handlers and restricts it to
 * pick-from-list style. The overrides write text straight into the drop-down for the
 * multiple-values state and for values that match no item.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// A Form control that contains
    /// a Windows ComboBox and an output and input datapoint.
    /// </summary>
    public class DynComboBox : DynComboBoxBase<DropDownList>
    {
        public const string Name = "combobox";

        private void this_KeyDown(object sender, KeyEventArgs e)
        {
            CheckControlKey(e.KeyCode, this);
        }

        public DynComboBox(DropDownList control) : base(control)
        {
            DControl.SelectedIndexChanged += new EventHandler(this_SelectedIndexChanged);
            DControl.KeyDown += new KeyEventHandler(this_KeyDown);
            DControl.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        public DynComboBox() : base()
        {
            DControl.SelectedIndexChanged += new EventHandler(this_SelectedIndexChanged);
            DControl.KeyDown += new KeyEventHandler(this_KeyDown);

            DControl.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        protected override void SetMultipleInternal()
        {
            base.SetMultipleInternal();
            // The base call clears the selection to index -1, so without this line the drop-down
            // would be blank instead of showing the translated "multiple" text.
            DControl.TextValue = DynLayoutTools.MultipleText_tr;
        }

        protected override void SetValueFromSVC()
        {
            base.SetValueFromSVC();
            // Runs only when SetValueString found no item for a non-empty stored value. In that
            // case the drop-down shows text rather than a selection.
            if (m_value.Length != 0 && m_undefined)
            {
                // value not in valuemap
                string v = m_value;
                // take the value from the displaymap
                if (m_displayMap != null)
                {
                    // DisplayString returns an empty string for an unknown value, so the raw value
                    // is shown instead. For example, value "7" with display map "7=Seven" shows
                    // "Seven", while value "8" shows "8".
                    v = m_displayMap.DisplayString(v);
                    if (string.IsNullOrEmpty(v))
                        v = m_value;
                }
                DControl.TextValue = v;
            }
        }

    }
}

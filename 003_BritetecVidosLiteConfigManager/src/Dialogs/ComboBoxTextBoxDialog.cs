/*
 * Lets the user pick one entry of an integer-keyed text map and type a free text in a fixed-size
 * modal dialog. The caller sets the labels and the map through ComboBoxValueMap, optionally calls
 * SetFirstComboBoxItem, then after OK reads TextBoxText and SelectedComboBoxValue. The combo box
 * holds only the texts, and SelectedComboBoxValue searches the stored map to turn the chosen text
 * back into its key.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Picks a numbered entry from a value map and enters a text for it.
    /// </summary>
    public class ComboBoxTextBoxDialog : Form
    {
        private readonly Label m_comboBoxLabel = new Label();
        private readonly ComboBox m_comboBox = new ComboBox();
        private readonly Label m_textBoxLabel = new Label();
        private readonly TextBox m_textBox = new TextBox();
        private readonly Button m_buttonOK = new Button();
        private readonly Button m_buttonCancel = new Button();
        /// <summary>
        /// Kept only so the selected text can be mapped back to its key; the ComboBoxValueMap
        /// setter replaces it whole.
        /// </summary>
        private Dictionary<int, string> m_valueMap = new Dictionary<int, string>();

        static string tr(string text) => Translator.Translate("ComboBoxTextBoxDialog", text);

        public ComboBoxTextBoxDialog()
        {
            BackColor = ColorScheme.DialogBackgroundColor;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 150);

            m_comboBoxLabel.SetBounds(12, 15, 100, 20);
            m_comboBox.SetBounds(120, 12, 228, 24);
            m_comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_textBoxLabel.SetBounds(12, 55, 100, 20);
            m_textBox.SetBounds(120, 52, 228, 24);
            m_buttonOK.SetBounds(100, 108, 120, 30);
            m_buttonOK.Text = tr("OK");
            m_buttonOK.DialogResult = DialogResult.OK;
            m_buttonCancel.SetBounds(228, 108, 120, 30);
            m_buttonCancel.Text = tr("Cancel");
            m_buttonCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { m_comboBoxLabel, m_comboBox, m_textBoxLabel, m_textBox, m_buttonOK, m_buttonCancel });
            AcceptButton = m_buttonOK;
            CancelButton = m_buttonCancel;
            IxdalinDialog.SetStartPosition(this);
        }

        public ComboBox ComboBox => m_comboBox;

        public string ComboBoxLabelText
        {
            set => m_comboBoxLabel.Text = value;
        }

        public string TextBoxLabelText
        {
            set => m_textBoxLabel.Text = value;
        }

        public int TextBoxMaxLength
        {
            set => m_textBox.MaxLength = value;
        }

        public string TextBoxText
        {
            get => m_textBox.Text;
            set => m_textBox.Text = value;
        }

        /// <summary>
        /// Values by key; the texts are listed in key order.
        /// </summary>
        public Dictionary<int, string> ComboBoxValueMap
        {
            set
            {
                m_valueMap = value;
                m_comboBox.Items.Clear();
                // Sorting by key fixes the list order whatever order the dictionary enumerates in,
                // so {5:"B", 2:"A"} lists as "A", "B". Nothing is selected afterwards;
                // SetFirstComboBoxItem does that.
                m_comboBox.Items.AddRange(value.OrderBy(item => item.Key).Select(item => (object)item.Value).ToArray());
            }
        }

        /// <summary>
        /// Does nothing on an empty list, which leaves SelectedComboBoxValue at -1.
        /// </summary>
        public void SetFirstComboBoxItem()
        {
            if (m_comboBox.Items.Count > 0)
                m_comboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Key of the selected text, or -1 when nothing is selected.
        /// </summary>
        public int SelectedComboBoxValue
        {
            get
            {
                // SelectedItem is null when nothing is selected, and null matches no entry unless
                // the map stores a null text, so -1 results.
                var selected = m_comboBox.SelectedItem as string;
                // A linear search by text: with {1:"A", 2:"B"} and "B" selected, the result is 2.
                // If two keys share a text, the key the dictionary enumerates first is returned.
                foreach (var item in m_valueMap)
                {
                    if (item.Value == selected)
                        return item.Key;
                }
                return -1;
            }
        }
    }
}

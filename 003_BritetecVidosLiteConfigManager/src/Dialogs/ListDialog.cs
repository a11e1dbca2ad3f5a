/*
 * Shows a resizable modal list of texts, each stored with a caller-chosen key, and returns the
 * selected entries as a key-to-text dictionary after OK. Add stores one KeyValuePair per entry,
 * DisplayMember makes the list show its Value, and SelectedItems casts the selection back. A
 * SelectedIndexChanged handler enables OK only while at least one entry is selected. SelectionMode
 * and LabelText let the caller switch between single and multiple selection and set the prompt.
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
    /// Shows a list of texts, each added under a key; SelectedItems maps the keys of the selected
    /// entries to their texts. OK is enabled while something is selected.
    /// </summary>
    public class ListDialog : Form
    {
        private readonly Label m_label = new Label();
        private readonly ListBox m_listBox = new ListBox();
        private readonly Button m_buttonOK = new Button();
        private readonly Button m_buttonCancel = new Button();

        static string tr(string text) => Translator.Translate("ListDialog", text);

        public ListDialog()
        {
            BackColor = ColorScheme.DialogBackgroundColor;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 300);
            MinimumSize = new Size(250, 200);

            m_label.SetBounds(12, 8, 376, 50);
            m_label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_listBox.SetBounds(12, 62, 376, 186);
            m_listBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // With IntegralHeight off, the list keeps exactly the height its anchors give it
            // instead of shrinking to whole rows.
            m_listBox.IntegralHeight = false;
            // Items are KeyValuePair<object, string>, so "Value" names the property whose text is
            // displayed.
            m_listBox.DisplayMember = "Value";
            m_listBox.SelectedIndexChanged += (s, e) => m_buttonOK.Enabled = m_listBox.SelectedIndices.Count > 0;
            m_buttonOK.SetBounds(140, 258, 120, 30);
            m_buttonOK.Anchor = m_buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_buttonOK.Text = tr("OK");
            m_buttonOK.DialogResult = DialogResult.OK;
            m_buttonOK.Enabled = false;
            m_buttonCancel.SetBounds(268, 258, 120, 30);
            m_buttonCancel.Text = tr("Cancel");
            m_buttonCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { m_label, m_listBox, m_buttonOK, m_buttonCancel });
            AcceptButton = m_buttonOK;
            CancelButton = m_buttonCancel;
            IxdalinDialog.SetStartPosition(this);
        }

        public Button ButtonOK => m_buttonOK;
        public Button ButtonCancel => m_buttonCancel;

        public string LabelText
        {
            get => m_label.Text;
            set => m_label.Text = value;
        }

        public SelectionMode SelectionMode
        {
            get => m_listBox.SelectionMode;
            set => m_listBox.SelectionMode = value;
        }

        /// <summary>
        /// Entries appear in the order they are added; the key is never displayed and may be any
        /// object.
        /// </summary>
        public void Add(object key, string text)
        {
            m_listBox.Items.Add(new KeyValuePair<object, string>(key, text));
        }

        public Dictionary<object, string> SelectedItems
        {
            get
            {
                // The cast assumes every item came from Add. ToDictionary throws if two selected
                // entries share a key or a key is null, so keys must be unique and non-null.
                return m_listBox.SelectedItems.Cast<KeyValuePair<object, string>>().ToDictionary(item => item.Key, item => item.Value);
            }
        }
    }
}

/*
 * Shows a fixed-size modal dialog with one check box and OK and Cancel buttons. The caller passes
 * the start value, the check box text and the caption, shows the dialog, and reads Checked after
 * it returns OK. The buttons' DialogResult values close the form, so no click handlers are needed.
 */
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;
using CheckBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.CheckBox;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Edits one boolean; Checked holds the result after OK.
    /// </summary>
    public class CheckBoxDialog : Form
    {
        private readonly CheckBox m_checkBox = new CheckBox();
        private readonly Button m_buttonOK = new Button();
        private readonly Button m_buttonCancel = new Button();

        static string tr(string text) => Translator.Translate("CheckBoxDialog", text);

        public CheckBoxDialog(bool value, string text, string caption)
        {
            Text = caption;
            BackColor = ColorScheme.DialogBackgroundColor;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 90);

            m_checkBox.SetBounds(12, 12, 276, 24);
            m_checkBox.Text = text;
            m_checkBox.Checked = value;
            m_buttonOK.SetBounds(40, 50, 120, 30);
            m_buttonOK.Text = tr("OK");
            // Setting DialogResult on the button is what closes the modal form with OK, and
            // AcceptButton below makes Enter do the same.
            m_buttonOK.DialogResult = DialogResult.OK;
            m_buttonCancel.SetBounds(168, 50, 120, 30);
            m_buttonCancel.Text = tr("Cancel");
            m_buttonCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { m_checkBox, m_buttonOK, m_buttonCancel });
            AcceptButton = m_buttonOK;
            CancelButton = m_buttonCancel;
            IxdalinDialog.SetStartPosition(this);
        }

        /// <summary>
        /// Reads the live check box state, so after Cancel it still holds whatever the user ticked;
        /// only the dialog's result tells whether to use it.
        /// </summary>
        public bool Checked => m_checkBox.Checked;
    }
}

/*
 * Shows a fixed-size dialog with one name field and OK and Cancel buttons. The caller may set
 * PoolName to prefill the field, shows the form modally and reads PoolName back when the result is
 * OK.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Asks for the name of a new storage pool.
    /// </summary>
    public class PoolEditor : Form
    {
        /// <summary>
        /// Holds the pool name; MaxLength below caps typed input at 32 characters.
        /// </summary>
        private readonly TextBox m_textBoxName = new TextBox();

        private static string tr(string text)
        {
            return Translator.Translate("PoolEditor", text);
        }

        public PoolEditor()
        {
            var label = new Label { Text = tr("Name"), AutoSize = true, Location = new System.Drawing.Point(12, 9) };
            m_textBoxName.Location = new System.Drawing.Point(129, 6);
            m_textBoxName.Size = new System.Drawing.Size(156, 20);
            m_textBoxName.MaxLength = 32;
            var ok = new Button { Text = tr("OK"), DialogResult = DialogResult.OK, Location = new System.Drawing.Point(129, 32), Size = new System.Drawing.Size(75, 23) };
            var cancel = new Button { Text = tr("Cancel"), DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(210, 32), Size = new System.Drawing.Size(75, 23) };
            Controls.AddRange(new Control[] { label, m_textBoxName, ok, cancel });
            Text = tr("Pool");
            ClientSize = new System.Drawing.Size(297, 59);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = ColorScheme.DialogBackgroundColor;
            // Enter and Escape close the dialog through these buttons, since each button carries
            // its own DialogResult.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string PoolName
        {
            get { return m_textBoxName.Text; }
            // A value set here is not cut to MaxLength, which limits only what the user types.
            set { m_textBoxName.Text = value; }
        }
    }
}

/*
 * Defines a small fixed tool window that shows a caption and a padded message filling its client
 * area. It is shown without taking focus and uses a manual start position, so its creator must set
 * Location. Message can change while the window is visible.
 */
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Small non-modal message window that FlyingInfoDialogManager places, stacks and removes.
    /// </summary>
    public class FlyingInfoDialog : Form
    {
        private readonly Label m_label = new Label();

        public FlyingInfoDialog(string caption, string message)
        {
            Text = caption;
            BackColor = ColorScheme.DialogBackgroundColor;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(300, 70);
            m_label.Dock = DockStyle.Fill;
            m_label.Padding = new Padding(8);
            m_label.Text = message;
            Controls.Add(m_label);
        }

        public string Message
        {
            get => m_label.Text;
            set => m_label.Text = value;
        }

        /// <summary>
        /// Returning true means showing the window does not take focus from the window the user is
        /// typing in.
        /// </summary>
        protected override bool ShowWithoutActivation => true;
    }
}

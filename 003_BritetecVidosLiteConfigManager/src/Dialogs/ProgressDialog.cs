using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Progress bar with a text line. Used modal (ShowDialog, closed by its owner) or as the shared
    /// non-modal Instance that KillDialog closes. The Cancel button is shown only when Tag is true;
    /// it closes the dialog with its DialogResult (Cancel unless the owner changes it).
    /// </summary>
    public class ProgressDialog : Form
    {
        private static ProgressDialog s_instance;

        private readonly Label m_label = new Label();
        private readonly ProgressBar m_progressBar = new ProgressBar();
        private readonly Button m_buttonCancel = new Button();

        static string tr(string text) => Translator.Translate("ProgressDialog", text);

        public ProgressDialog(string caption, string text)
        {
            Text = caption;
            BackColor = ColorScheme.DialogBackgroundColor;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 120);

            m_label.SetBounds(12, 10, 396, 36);
            m_label.Text = text;
            m_progressBar.SetBounds(12, 50, 396, 20);
            m_buttonCancel.SetBounds(288, 80, 120, 30);
            m_buttonCancel.Text = tr("Cancel");
            m_buttonCancel.DialogResult = DialogResult.Cancel;
            m_buttonCancel.Visible = false;
            Controls.AddRange(new Control[] { m_label, m_progressBar, m_buttonCancel });
            CancelButton = m_buttonCancel;

            IxdalinDialog.SetStartPosition(this);
        }

        /// <summary>
        /// The shared non-modal progress dialog, created on first use.
        /// </summary>
        public static ProgressDialog Instance
        {
            get
            {
                if (s_instance == null || s_instance.IsDisposed)
                    s_instance = new ProgressDialog(tr("Progress"), string.Empty);
                return s_instance;
            }
        }

        public static void KillDialog()
        {
            if (s_instance != null)
            {
                s_instance.Close();
                s_instance.Dispose();
                s_instance = null;
            }
        }

        public Button ButtonCancel => m_buttonCancel;

        public string DisplayText
        {
            get => m_label.Text;
            set => m_label.Text = value;
        }

        public int Maximum
        {
            get => m_progressBar.Maximum;
            set => m_progressBar.Maximum = Math.Max(value, 0);
        }

        /// <summary>
        /// Settable from any thread; values past Maximum show a full bar.
        /// </summary>
        public int Value
        {
            get => m_progressBar.Value;
            set
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() => Value = value));
                    return;
                }
                m_progressBar.Value = Math.Max(m_progressBar.Minimum, Math.Min(value, m_progressBar.Maximum));
            }
        }

        protected override void OnShown(EventArgs e)
        {
            m_buttonCancel.Visible = Tag is bool cancellable && cancellable;
            base.OnShown(e);
        }
    }
}

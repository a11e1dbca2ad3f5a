using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Log-in to the remote portal for commissioning devices: account (remote ID), user name and
    /// password, filled from the password vault. OK stores the entries in the vault.
    /// </summary>
    public class RemotePortalLoginDialog : Form
    {
        private readonly TextBox m_remoteID = new TextBox();
        private readonly TextBox m_user = new TextBox();
        private readonly TextBox m_password = new TextBox();

        static string tr(string text) => Translator.Translate("RemotePortalLoginDialog", text);

        /// <summary>
        /// A log-in dialog for the portal; removeDevice tells the caller whether the devices are
        /// to be removed from the portal instead of added, as requested by remove.
        /// </summary>
        public static RemotePortalLoginDialog Create(out bool removeDevice, bool remove)
        {
            removeDevice = remove;
            return new RemotePortalLoginDialog(SystemConfigCollection.Get("CBS") as SystemConfigCBS);
        }

        private RemotePortalLoginDialog(SystemConfigCBS systemConfig)
        {
            SystemConfig = systemConfig;
            Text = tr("Remote portal log-in");
            BackColor = ColorScheme.DialogBackgroundColor;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(380, 170);

            var labels = new[] { tr("Account"), tr("User name"), tr("Password") };
            var boxes = new[] { m_remoteID, m_user, m_password };
            for (int i = 0; i < boxes.Length; i++)
            {
                Controls.Add(new Label { Text = labels[i], Bounds = new Rectangle(12, 15 + i * 36, 110, 20) });
                boxes[i].SetBounds(128, 12 + i * 36, 240, 24);
                Controls.Add(boxes[i]);
            }
            m_password.PasswordChar = '*';
            var credential = PasswordVault.Get(PasswordVault.Keys.RemotePortal);
            if (credential != null)
            {
                m_remoteID.Text = credential.Domain;
                m_user.Text = credential.UserName;
            }

            var ok = new Button { Text = tr("OK"), DialogResult = DialogResult.OK, Bounds = new Rectangle(120, 128, 120, 30) };
            var cancel = new Button { Text = tr("Cancel"), DialogResult = DialogResult.Cancel, Bounds = new Rectangle(248, 128, 120, 30) };
            ok.Click += (s, e) => PasswordVault.Set(PasswordVault.Keys.RemotePortal, new NetworkCredential(User, string.Empty, RemoteID));
            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary> The portal connection the log-in is for. </summary>
        public SystemConfigCBS SystemConfig { get; }

        public string RemoteID => m_remoteID.Text;
        public string User => m_user.Text;
        public string Password => m_password.Text;
    }
}

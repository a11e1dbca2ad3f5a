/*
 * Offers the found servers in a drop-down and takes a user name and password for one of them. The
 * caller builds it from a list of ServerInfo and may set DefaultServer to preselect a server and
 * prefill the user. After showing it, the caller reads SelectedServer, which pairs the chosen
 * server's device with the typed credentials.
 */
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Log-in to a system configuration server: one of the servers found, with user and password.
    /// </summary>
    public class ServerLogIn : Form
    {
        /// <summary>
        /// DropDownList allows picking only from the listed servers, never free text.
        /// </summary>
        private readonly ComboBox m_comboBoxServer = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox m_textBoxUser = new TextBox();
        private readonly TextBox m_textBoxPassword = new TextBox { UseSystemPasswordChar = true };

        private static string tr(string text)
        {
            return Translator.Translate("ServerLogIn", text);
        }

        /// <param name="servers">ServerInfo of each server to offer.</param>
        public ServerLogIn(ArrayList servers)
        {
            // The foreach casts every element to ServerInfo, so any other type throws. The first
            // server is preselected; an empty list leaves nothing selected.
            foreach (ServerInfo server in servers)
                m_comboBoxServer.Items.Add(server);
            if (m_comboBoxServer.Items.Count > 0)
                m_comboBoxServer.SelectedIndex = 0;

            // Rows sit 26 pixels apart, starting at y 6, 32 and 58, so the buttons land at y 84
            // and the client height becomes 113.
            int y = 6;
            foreach (var (text, control) in new (string, Control)[] { (tr("Server"), m_comboBoxServer), (tr("User name"), m_textBoxUser), (tr("Password"), m_textBoxPassword) })
            {
                Controls.Add(new Label { Text = text, AutoSize = true, Location = new System.Drawing.Point(12, y + 3) });
                control.Location = new System.Drawing.Point(129, y);
                control.Size = new System.Drawing.Size(156, 20);
                Controls.Add(control);
                y += 26;
            }
            var ok = new Button { Text = tr("OK"), DialogResult = DialogResult.OK, Location = new System.Drawing.Point(129, y), Size = new System.Drawing.Size(75, 23) };
            var cancel = new Button { Text = tr("Cancel"), DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(210, y), Size = new System.Drawing.Size(75, 23) };
            Controls.AddRange(new Control[] { ok, cancel });
            Text = tr("Server login");
            ClientSize = new System.Drawing.Size(297, y + 29);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = ColorScheme.DialogBackgroundColor;
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>Selects the server of this URL, if it is in the list, and takes its user name.</summary>
        public RcppTools.Url DefaultServer
        {
            set
            {
                if (value == null)
                    return;
                m_textBoxUser.Text = value.Username;
                // A server matches by device ID or, when it has a device, by that device's IP
                // address. The user name is taken even when nothing matches, and the selection
                // then stays as it was.
                ServerInfo server = m_comboBoxServer.Items.Cast<ServerInfo>().FirstOrDefault(s => s.DeviceID == value.ID || s.Device?.URL.IpAddress == value.IpAddress);
                if (server != null)
                    m_comboBoxServer.SelectedItem = server;
            }
        }

        /// <summary>The chosen server with the user and password entered; null if none was chosen.</summary>
        public ServerInfo SelectedServer
        {
            get
            {
                var server = m_comboBoxServer.SelectedItem as ServerInfo;
                // Builds a new ServerInfo on each read, so the listed entries are left unchanged;
                // the typed password goes into a SecureString through SecureStringTools.
                return server == null ? null : new ServerInfo(server.Device, m_textBoxUser.Text, SecureStringTools.SecureString(m_textBoxPassword.Text, false));
            }
        }
    }
}

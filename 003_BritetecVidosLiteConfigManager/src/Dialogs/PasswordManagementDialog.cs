/*
 * Lists the entries of PasswordVault in a modal dialog, one row per key with its user name, and
 * deletes selected entries after a yes/no confirmation. LoadDialog creates, shows and disposes the
 * dialog. Fill rebuilds the whole list from the vault in key order. It runs at construction and
 * after every deletion, so the rows match the vault's current contents.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Settings;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Lists the credentials stored in the password vault (entry and user name, never the
    /// password) and deletes the selected ones.
    /// </summary>
    public class PasswordManagementDialog : Form
    {
        private readonly ListView m_listView = new ListView();
        private readonly Button m_buttonDelete = new Button();
        private readonly Button m_buttonClose = new Button();

        static string tr(string text) => Translator.Translate("PasswordManagementDialog", text);

        public static void LoadDialog()
        {
            using (var dialog = new PasswordManagementDialog())
                dialog.ShowDialog();
        }

        public PasswordManagementDialog()
        {
            Text = tr("Stored passwords");
            BackColor = ColorScheme.DialogBackgroundColor;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(480, 300);

            m_listView.SetBounds(12, 12, 456, 236);
            m_listView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_listView.View = View.Details;
            m_listView.FullRowSelect = true;
            m_listView.Columns.Add(tr("Entry"), 280);
            m_listView.Columns.Add(tr("User name"), 160);
            // Delete can be used only while at least one row is selected.
            m_listView.SelectedIndexChanged += (s, e) => m_buttonDelete.Enabled = m_listView.SelectedItems.Count > 0;
            m_buttonDelete.SetBounds(220, 258, 120, 30);
            m_buttonDelete.Text = tr("Delete");
            m_buttonDelete.Enabled = false;
            m_buttonDelete.Click += (s, e) => DeleteSelected();
            m_buttonClose.SetBounds(348, 258, 120, 30);
            m_buttonDelete.Anchor = m_buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_buttonClose.Text = tr("Close");
            // With DialogResult set to Cancel and CancelButton set, both the Close button and Esc
            // end ShowDialog.
            m_buttonClose.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { m_listView, m_buttonDelete, m_buttonClose });
            CancelButton = m_buttonClose;
            Fill();
            IxdalinDialog.SetStartPosition(this);
        }

        private void Fill()
        {
            m_listView.Items.Clear();
            foreach (var entry in PasswordVault.Items.OrderBy(item => item.Key))
                m_listView.Items.Add(new ListViewItem(new[] { entry.Key, entry.Value?.UserName ?? string.Empty }) { Tag = entry.Key });
        }

        private void DeleteSelected()
        {
            // Any answer other than Yes leaves the vault unchanged.
            if (TopMostMessageBox.Show(tr("Delete the selected passwords?"), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // All selected keys are deleted first and the list is rebuilt only afterwards, so its
            // items do not change while they are being enumerated.
            foreach (ListViewItem item in m_listView.SelectedItems)
                PasswordVault.Delete((string)item.Tag);
            Fill();
        }
    }
}

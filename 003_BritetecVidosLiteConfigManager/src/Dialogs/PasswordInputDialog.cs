/*
 * Collects a user name and a password, with an optional confirmation entry, and decides when OK
 * may be pressed. Every edit to the user, password or checkbox reruns CheckSettings, which
 * combines the built-in rules with the caller's onCheck callback and enables or disables OK. Edits
 * are then reported through valueChanged. Both handlers stay silent while the constructor fills in
 * the initial values, because m_init is still true then. Assigning Accounts replaces the user text
 * box with a drop-down whose selection fills in that account's password. The forgotten-password
 * button instead records factory-default flags and closes with Cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Label = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Label;
using CheckBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.CheckBox;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public partial class PasswordInputDialog : Form
    {
        /// <summary>
        /// Tells valueChanged which input changed.
        /// </summary>
        public enum ValueEn
        {
            User, Password, CheckBox, LinkLabel
        };

        /// <summary>
        /// For user and password edits this is invoked after CheckSettings has run, for the
        /// checkbox before it, and for the link label with no validation at all.
        /// </summary>
        public Action<ValueEn> valueChanged;

        /// <summary>
        /// Receives the user, the first password box text and the confirmation box text; returning
        /// false disables OK. It is called on every CheckSettings run, even when a built-in rule
        /// has already failed.
        /// </summary>
        public Func<string, string, string, bool> onCheck;
        private bool m_confirmPwd;
        private Panel m_buttonsPanel0;
        private Panel m_buttonsPanel;
        private List<Account> m_accounts;
        /// <summary>
        /// When true, OK stays disabled until m_checkBox is ticked.
        /// </summary>
        private bool m_requiresCheck;
        public PasswordEdit PasswordControl
        {
            get
            {
                return m_passwordEdit;
            }
        }
        public string Password
        {
            get
            {
                return PasswordControl.Password;
            }
        }

        public Label Label
        {
            get
            {
                return m_label;
            }
        }
        /// <summary>
        /// Once Accounts has been assigned, the drop-down text takes precedence over the hidden
        /// text box.
        /// </summary>
        public string User
        {
            get
            {
                if (m_dropDownListUser != null)
                {
                    return m_dropDownListUser.Text;
                }
                return m_textBoxUser.Text;
            }
        }

        /// <summary>
        /// The setter revalidates at once, so OK reflects the new rule without waiting for an edit.
        /// </summary>
        public bool RequiresCheck
        {
            get
            {
                return m_requiresCheck;
            }
            set
            {
                m_requiresCheck = value;
                CheckSettings();
            }
        }
        private string tr(string text)
        {
            return Translator.Translate("PasswordInputDialog", text);
        }

        public string UserLabelText
        {
            set{
                m_textBoxUser.Label = value;
            }
        }
        public CheckBox CheckBox
        {
            get
            {
                return m_checkBox;
            }
        }

        public string CharsDenied
        {
            set
            {
                m_passwordEdit.CharsDenied = value;
            }
        }

        /// <summary>
        /// Each assignment runs InitUserControl, which iterates the list, so the value must not be
        /// null.
        /// </summary>
        public List<Account> Accounts
        {
            get
            {
                return m_accounts;
            }

            set
            {
                m_accounts = value;

                InitUserControl();
            }
        }

        public bool RememberVisible
        {
            get;set;
        }
        public bool ResetApplicationToFactoryDefault
        {
            get;
            set;
        }
        public bool BackupAppSettingsOnFactoryDefault
        {
            get;
            set;
        }

        /// <summary>
        /// Stays true until the constructor ends, so setting the initial user text and password
        /// raises neither CheckSettings nor valueChanged.
        /// </summary>
        private bool m_init = true;
        /// <summary>
        /// A value of -1 tells InitializeComponent to use the "30chars" width; the field must be
        /// set before that call.
        /// </summary>
        private int m_prefWidth = -1;
        /// <summary>
        /// m_confirmPwd, m_prefWidth and RememberVisible are assigned before InitializeComponent,
        /// because the layout reads m_prefWidth.
        /// </summary>
        public PasswordInputDialog(string user, string password, string dialogCaption, bool confirmPwd, bool userVisible = true, Control parent = null, bool rememberVisible = false, bool forgottenPasswordVisible = false, string label = null, int width = -1, LinkLabel linkLabel = null)
        {
            m_confirmPwd = confirmPwd;
            m_prefWidth = width;
            RememberVisible = rememberVisible;
            // Required for Windows Form Designer support
            InitializeComponent();

            UserLabelText = "UserName";

            BackColor = ColorScheme.DialogBackgroundColor;

            m_textBoxUser.TextChanged += new EventHandler(TextBoxUser_TextChanged);

            m_forgottenPassword.Text = tr("Forgotten password...");
            m_buttonOK.Text = tr("OK");
            m_buttonCancel.Text = tr("Cancel");
            

            m_label.Text = label;
            m_label.Visible = label != null;

            m_forgottenPassword.Visible = forgottenPasswordVisible;
            m_forgottenPassword.Click += new EventHandler(ForgottenPassword_Click);
            m_buttonOK.Click += new EventHandler(m_buttonOK_Click);

            if (!m_confirmPwd) {
                m_passwordEdit.ConfirmPassword = false;
            }


            Text = dialogCaption;
            BackColor = ColorScheme.DialogBackgroundColor;

            CancelButton = m_buttonCancel;
            AcceptButton = m_buttonOK;

            m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;

            m_textBoxUser.Text = user;
            m_userVisible = userVisible;
            m_passwordEdit.Password = password;

            if (!m_userVisible) {
                m_textBoxUser.Visible = false;

            }
            // This initial state looks only at whether the user text is empty; the full rule set
            // first applies on the next edit.
            m_buttonOK.Enabled = m_textBoxUser.Text.Length > 0;
            if (RememberVisible)
            {
                CheckBox.Text = tr("Remember");
                CheckBox.Visible = true;
                CheckBox.Checked = false;
            }

            m_linkLabel.Visible = linkLabel != null;

            if (linkLabel != null)
            {
                m_linkLabel.Text = linkLabel.Label;
                m_linkLabel.HyperLink = linkLabel.Link;
            }
            
            // Worked example: with a parent at X 100 and 800 wide, a dialog 300 wide and a screen
            // starting at X 0, X becomes 100 + 0 + (800 − 300) / 2 = 350. The same formula places
            // Y.
            if (parent != null) {
                // --- center relative to parent control
                var s = Screen.FromControl(parent);
                StartPosition = FormStartPosition.CenterScreen;
                Location = new Point(parent.Location.X + s.Bounds.X + (parent.Width - Width) / 2, parent.Location.Y + s.Bounds.Y + (parent.Height - Height) / 2);

                TopLevel = true;
                TopMost = true;
            }
            m_init = false;
        }

        
       

        /// <summary>
        /// When false, an empty user name does not fail CheckSettings.
        /// </summary>
        bool m_userVisible = true;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void OnLinkLabelClick(object sender, EventArgs e)
        {
            if (this.valueChanged != null)
            {
                this.valueChanged(ValueEn.LinkLabel);
            }
        }

        /// <summary>
        /// Both password boxes share this handler, so Enter in either box accepts the dialog, but
        /// only when CheckSettings passes.
        /// </summary>
        void TextBoxPassword1_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return && CheckSettings()) {
                DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            
        }

        /// <summary>
        /// Hides the text box and puts a drop-down into the same table cell (column 0, row 1),
        /// copying its label and width. Each item shows an account's Username and carries its ID.
        /// If the text box already held a name, the first item with that exact display text is
        /// selected, which triggers the password fill-in.
        /// </summary>
        private void InitUserControl()
        {
            m_textBoxUser.Visible = false;

            m_dropDownListUser = new DropDownList();
            m_dropDownListUser.Name = "m_dropDownListUser";
            m_dropDownListUser.TabIndex = 2;
            m_dropDownListUser.Label = m_textBoxUser.Label;
            m_dropDownListUser.Width = m_textBoxUser.Width;
            m_dropDownListUser.DropDownStyle = ComboBoxStyle.DropDown;

            m_dropDownListUser.TextChanged += new System.EventHandler(TextBoxUser_TextChanged);
            m_dropDownListUser.SelectedIndexChanged += new System.EventHandler(this.OnDropDownListUser_SelectedIndexChanged);

            m_tableLayoutPanel.Controls.Add(m_dropDownListUser, 0, 1);

            foreach (Account account in m_accounts)
            {
                m_dropDownListUser.Items.Add(new ValueMapItem(account.Username, account.ID));
            }

            // --- select item if any
            if (m_textBoxUser.Text.Length > 0)
            {
                foreach (ValueMapItem item in m_dropDownListUser.Items)
                {
                    if (item.DisplayString == m_textBoxUser.Text)
                    {
                        m_dropDownListUser.SelectedItem = item;
                        return;
                    }
                }
            }
            
        }

        /// <summary>
        /// Every rule is evaluated, even after one has failed, and the combined result drives OK's
        /// Enabled state. With showMessage set, only the user and password rules show warnings.
        /// Example: a visible, empty user plus an unticked required checkbox returns false, and the
        /// only message is "No user selected!".
        /// </summary>
        internal bool CheckSettings(bool showMessage = false)
        {
            bool result = true;

            string user = m_dropDownListUser != null ? m_dropDownListUser.Text : m_textBoxUser.Text;

            if (m_userVisible && (user.Length == 0)) {
                if (showMessage) {
                    TopMostMessageBox.Show(tr("No user selected!"), tr("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                result = false;
            }

            // The match-and-character check applies only when confirmation was requested and the
            // editor is visible.
            if (m_passwordEdit.Visible && m_confirmPwd && !m_passwordEdit.IsValidData)
            {
                if (showMessage) {
                    TopMostMessageBox.Show(tr("Password entries do not match or invalid character(s) found!"), tr("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                result = false;
            }

            if (m_requiresCheck && !m_checkBox.Checked)
            {
                result = false;
            }

            // Both values are read directly from the two text boxes and stay empty when a box is
            // absent; this is the input onCheck receives.
            string password = string.Empty;
            string confirmation = string.Empty;
            if( m_passwordEdit != null && m_passwordEdit.TextBoxPassword1 != null)
            {
                password = m_passwordEdit.TextBoxPassword1.Text;
            }
            if( m_passwordEdit != null && m_passwordEdit.TextBoxPassword2 != null)
            {
                confirmation = m_passwordEdit.TextBoxPassword2.Text;
            }
            if (onCheck != null && !onCheck(user, password, confirmation))
            {
                result = false;
            }
            m_buttonOK.Enabled = result;
            return result;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // --- bring to front when shown
            BringToFront();
        }

        /// <summary>
        /// When the user confirms, the dialog closes with Cancel, so callers must read
        /// ResetApplicationToFactoryDefault rather than DialogResult to detect this path.
        /// BackupAppSettingsOnFactoryDefault copies the extension checkbox in the message box.
        /// </summary>
        void ForgottenPassword_Click(object sender, System.EventArgs e)
        {
            var ext = new DialogExtension(tr("Backup encrypted settings"), false);
            var result = TopMostMessageBox.Show(tr("It is not possible to reset the application Access password.\nThe only option is to set the application config file and device database to factory default. All data will be lost.\n\nDo you want to set the application to factory default? "), tr("Forgotten password"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question, ext);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.ResetApplicationToFactoryDefault = true;
                this.BackupAppSettingsOnFactoryDefault = ext.CheckboxChecked;
                DialogResult = System.Windows.Forms.DialogResult.Cancel;
                Close();
            }
        }

        void TextBoxUser_TextChanged(object sender, System.EventArgs e)
        {
            if( m_init)
            {
                return;
            }
            CheckSettings();
            if(this.valueChanged != null)
            {
                  this.valueChanged(ValueEn.User);
            }
        }

        /// <summary>
        /// Looks up the account whose ID equals the selected item's value and copies its password,
        /// and the first match wins. A null selection, or no matching ID, leaves the password
        /// unchanged.
        /// </summary>
        private void OnDropDownListUser_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ValueMapItem item = (ValueMapItem)m_dropDownListUser.SelectedItem;
            if (item == null)
            {
                return;
            }

            // --- find corresponding password
            foreach (Account account in m_accounts)
            {
                if (account.ID == item.Value)
                {
                    m_passwordEdit.Password = account.Password;
                    return;
                }
            }
        }

        private void m_passwordEdit_passwordChanged(PasswordEdit sender)
        {
            if (m_init)
            {
                return;
            }
            CheckSettings();
            if (this.valueChanged != null)
            {
                this.valueChanged(ValueEn.Password);
            }
        }

        /// <summary>
        /// Unlike the user and password handlers, this notifies valueChanged before revalidating.
        /// </summary>
        private void m_checkBox_CheckedChanged(object sender, EventArgs e)
        {

            if (this.m_init)
            {
                return;
            }
    
            if (this.valueChanged != null)
            {
                this.valueChanged(ValueEn.CheckBox);
            }
            CheckSettings();
        }
        /// <summary>
        /// Revalidates with warnings shown and sets OK only when every rule passes.
        /// </summary>
        private void m_buttonOK_Click(object sender, EventArgs e)
        {
            if (!CheckSettings(true))
            {
                return;
            }
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }
        /// <summary>
        /// The ID links a drop-down item back to its password; all three values default to empty
        /// strings.
        /// </summary>
        public class Account
        {
            public string ID
            {
                set;get;
            } = "";
            public string Username
            {
                set; get;
            } = "";
            public string Password
            {
                set; get;
            } = "";

            public Account(string id, string username, string password)
            {
                ID = id ;
                Username = username;
                Password = password;
            }
        }

        /// <summary>
        /// Carries the text and hyperlink target for m_linkLabel; passing null to the constructor
        /// hides the link.
        /// </summary>
        public class LinkLabel
        {
            public string Label;
            public string Link;
        }
    }
}

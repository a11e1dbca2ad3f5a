/*
 * Asks the user for one text value in a dialog with a description label, a text box, OK and Cancel
 * buttons, and a hidden check box. When it is shown modally, the Accept/Cancel wiring makes
 * ShowDialog return OK or Cancel, as AskPassword does. For non-modal use, InitNonModal hooks the
 * buttons so that a click raises OnClose and then closes and disposes the form. MultiLine and
 * DescriptionHeight resize the form along with the controls they change.
 * DisableOkButtonOnEmptyValue ties the OK button's enabled state to the text box contents.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using CheckBox = System.Windows.Forms.CheckBox;
using Label = System.Windows.Forms.Label;
using TextBox = System.Windows.Forms.TextBox;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class StringInputDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Read by m_textBox_TextChanged. While it is false, the OK button's enabled state is left
        /// alone.
        /// </summary>
        bool m_disableOkButtonOnEmptyValue = false;
        static string tr(string text) => Translator.Translate("StringInputDialog", text);
        public StringInputDialog(string val, string valueDescription, string dialogCaption, Control parent = null)
        {
            InitializeComponent();

            this.BackColor = ColorScheme.DialogBackgroundColor;
            m_buttonOk.Text = tr("OK");
            m_buttonCancel.Text = tr("Cancel");

            // Enter and Escape trigger these buttons, and their DialogResult values close a modal
            // dialog with that result.
            this.AcceptButton = this.m_buttonOk;
            this.m_buttonOk.DialogResult = DialogResult.OK;

            this.CancelButton = this.m_buttonCancel;
            this.m_buttonCancel.DialogResult = DialogResult.Cancel;

            IxdalinDialog.SetStartPosition(this);

            m_textBox.Text = val;
            m_labelValueDescription.Text = valueDescription;
            this.Text = dialogCaption;

            // With a parent, the dialog is centred over the parent's location, offset by the
            // origin of the screen the parent is on, and kept above other windows.
            if (parent != null)
            {
                Screen screen = Screen.FromControl(parent);
                StartPosition = FormStartPosition.CenterScreen;
                Location = new System.Drawing.Point(parent.Location.X + screen.Bounds.X + (parent.Width - this.Width) / 2, parent.Location.Y + screen.Bounds.Y + (parent.Height - this.Height) / 2);
                TopLevel = true;
                TopMost = true;
            }

            this.Shown += (sender, args) => m_textBox.Focus();
            m_textBox.DoubleClick += new System.EventHandler(this.M_textBox_DoubleClick);

          
        }

        /// <summary>
        /// Call before Show. Each call adds another subscription. OnClose handlers must read Value
        /// themselves, because the form is disposed right after they run.
        /// </summary>
        public void InitNonModal()
        {
            m_buttonOk.Click += OnOk;
            m_buttonCancel.Click += OnCancel;
        }

        void OnOk(object sender, EventArgs e)
        {
            if (OnClose != null) OnClose(this, m_buttonOk.DialogResult);
            Close();
            Dispose(true);
        }

        void OnCancel(object sender, EventArgs e)
        {
            if (OnClose != null) OnClose(this, m_buttonCancel.DialogResult);
            Close();
            Dispose(true);
        }

        public delegate void OnCloseHandler(StringInputDialog sender, DialogResult res);
        public event OnCloseHandler OnClose;

        public string Value { get => m_textBox.Text; set => m_textBox.Text = value; }
        public string ValueDescription { get => m_labelValueDescription.Text; set => m_labelValueDescription.Text = value; }
        public string DialogCaption { get => Text; set => Text = value; }

        /// <summary>
        /// Turning it on triples the text box height and grows the form by the added amount, and
        /// turning it off divides the height by three and shrinks the form to match. For example, a
        /// 26-pixel box becomes 78 and the form grows by 52, and switching back reverses both.
        /// Setting the current value again changes only WordWrap.
        /// </summary>
        public bool MultiLine
        {
            get => m_textBox.Multiline;
            set
            {
                bool p = m_textBox.Multiline;
                m_textBox.Multiline = value;
                int origHeight = m_textBox.Height;
                // Resize text box to 33%
                if (p && !value)
                {
                    m_textBox.Height /= 3;
                    Height -= origHeight - m_textBox.Height;
                }
                // Resize text box to 3x
                if (!p & value)
                {
                    m_textBox.Height *= 3;
                    Height += m_textBox.Height - origHeight;
                }
                m_textBox.WordWrap = value;
            }
        }

        public CheckBox CheckBox => m_checkBox;

        public int ValueMaxLength { get => m_textBox.MaxLength; set => m_textBox.MaxLength = value; }
        public char PasswordChar { get => m_textBox.PasswordChar; set => m_textBox.PasswordChar = value; }
        /// <summary>
        /// Moves the text box and both buttons by the same difference and grows or shrinks the form
        /// by it, so the gaps between controls stay the same. For example, going from 20 to 60
        /// moves each control down 40 and makes the form 40 taller.
        /// </summary>
        public int DescriptionHeight
        {
            get => m_labelValueDescription.Height;
            set
            {
                SuspendLayout();
                int diff = value - m_labelValueDescription.Height;
                m_labelValueDescription.Height = value;
                Height += diff;
                m_textBox.Top += diff;
                m_buttonCancel.Top += diff;
                m_buttonOk.Top += diff;
                ResumeLayout(true);
            }
        }

        public string ButtonOkText { set => m_buttonOk.Text = value; }
        public string ButtonCancelText { set => m_buttonCancel.Text = value; }

        /// <summary>
        /// Write-only. The setter reruns the text check at once so OK matches the current text, and
        /// that handler ignores its null arguments.
        /// </summary>
        public bool DisableOkButtonOnEmptyValue
        {
            set
            {
                m_disableOkButtonOnEmptyValue = value;
                m_textBox_TextChanged(null, null);
            }
        }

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

        /// <summary>
        /// Shows a modal prompt that masks input with '*'. It returns true with the typed text only
        /// on OK; otherwise it returns false and password stays empty. The using block disposes the
        /// dialog after Value is read.
        /// </summary>
        public static bool AskPassword(string text, out string password)
        {
            password = string.Empty;
            using (StringInputDialog dlg = new StringInputDialog("", text, tr("Password")))
            {
                dlg.PasswordChar = '*';
                dlg.DisableOkButtonOnEmptyValue = false;
                dlg.TopMost = true;
                dlg.Width = 450;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    password = dlg.Value;
                    return true;
                }
            }
            return false;
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_labelValueDescription = new System.Windows.Forms.Label();
            this.m_textBox = new System.Windows.Forms.TextBox();
            this.m_buttonOk = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_checkBox = new System.Windows.Forms.CheckBox();
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_labelValueDescription
            // 
            this.m_labelValueDescription.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_labelValueDescription.AutoSize = true;
            this.m_labelValueDescription.Location = new System.Drawing.Point(3, 0);
            this.m_labelValueDescription.Name = "m_labelValueDescription";
            this.m_labelValueDescription.Size = new System.Drawing.Size(562, 20);
            this.m_labelValueDescription.TabIndex = 0;
            this.m_labelValueDescription.Text = "Value description";
            // 
            // m_textBox
            // 
            this.m_textBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.m_textBox.Location = new System.Drawing.Point(3, 23);
            this.m_textBox.Name = "m_textBox";
            this.m_textBox.Size = new System.Drawing.Size(562, 26);
            this.m_textBox.TabIndex = 1;
            this.m_textBox.TextChanged += new System.EventHandler(this.m_textBox_TextChanged);
            // 
            // m_buttonOk
            // 
            this.m_buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonOk.Location = new System.Drawing.Point(328, 106);
            this.m_buttonOk.Name = "m_buttonOk";
            this.m_buttonOk.Size = new System.Drawing.Size(120, 33);
            this.m_buttonOk.TabIndex = 2;
            this.m_buttonOk.Text = "OK";
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonCancel.Location = new System.Drawing.Point(456, 106);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(120, 33);
            this.m_buttonCancel.TabIndex = 3;
            this.m_buttonCancel.Text = "Cancel";
            // 
            // m_checkBox
            // 
            this.m_checkBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_checkBox.AutoSize = true;
            this.m_checkBox.Location = new System.Drawing.Point(14, 105);
            this.m_checkBox.Name = "m_checkBox";
            this.m_checkBox.Size = new System.Drawing.Size(22, 21);
            this.m_checkBox.TabIndex = 4;
            this.m_checkBox.UseVisualStyleBackColor = true;
            this.m_checkBox.Visible = false;
            // 
            // m_tableLayoutPanel
            // 
            this.m_tableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.m_tableLayoutPanel.AutoSize = true;
            this.m_tableLayoutPanel.ColumnCount = 1;
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tableLayoutPanel.Controls.Add(this.m_labelValueDescription, 0, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_textBox, 0, 1);
            this.m_tableLayoutPanel.Location = new System.Drawing.Point(12, 12);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            this.m_tableLayoutPanel.RowCount = 2;
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.Size = new System.Drawing.Size(568, 59);
            this.m_tableLayoutPanel.TabIndex = 5;
            // 
            // StringInputDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(8, 19);
            this.ClientSize = new System.Drawing.Size(592, 151);
            this.Controls.Add(this.m_tableLayoutPanel);
            this.Controls.Add(this.m_checkBox);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOk);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(614, 151);
            this.Name = "StringInputDialog";
            this.ShowIcon = false;
            this.Text = "String input dialog";
            this.m_tableLayoutPanel.ResumeLayout(false);
            this.m_tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private Label m_labelValueDescription;
        private TextBox m_textBox;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOk;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
        private CheckBox m_checkBox;
        private TableLayoutPanel m_tableLayoutPanel;

        /// <summary>
        /// With the flag set, OK is enabled only while the text box holds at least one character.
        /// </summary>
        private void m_textBox_TextChanged(object sender, EventArgs e)
        {
            if (!m_disableOkButtonOnEmptyValue) return;
            m_buttonOk.Enabled = m_textBox.Text.Length > 0;
        }

        private void M_textBox_DoubleClick(object sender, EventArgs e)
        {
            m_textBox.SelectAll();
        }

        private System.ComponentModel.Container components = null;
    }
}

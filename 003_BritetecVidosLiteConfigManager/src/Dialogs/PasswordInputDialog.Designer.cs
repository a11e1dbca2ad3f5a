using System;
using System.Windows.Forms;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Label = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Label;
using TextBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;
using CheckBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.CheckBox;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public partial class PasswordInputDialog
    {
        #region Designer support code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            m_label = new Label();
            m_textBoxUser = new TextBox(TextBox.TextStyle.BottomBorder);
            m_buttonsPanel0 = new Panel();
            m_buttonsPanel = new Panel();
            m_forgottenPassword = new Button();
            m_buttonOK = new Button();
            m_buttonCancel = new Button();
            m_tableLayoutPanel = new TableLayoutPanel();
            m_checkBox = new CheckBox();
            m_linkLabel = new DynLinkLabelControl();
            m_buttonsPanel0.SuspendLayout();
            m_buttonsPanel.SuspendLayout();
            m_tableLayoutPanel.SuspendLayout();
            SuspendLayout();

            Padding = new Padding(0);
            double prefWidth = 0;
            WinUtil.TryGetSizeDouble("30chars", out prefWidth);
            int width = m_prefWidth != -1 ? m_prefWidth : (int)prefWidth;

            // m_label
            m_label.Name = "m_label";
            m_label.TabIndex = 1;
            m_label.Width = width;
            m_label.Text = "Label";

            // m_textBoxUser
            m_textBoxUser.Name = "m_textBoxUser";
            m_textBoxUser.TabIndex = 2;
            m_textBoxUser.Label = "User";
            m_textBoxUser.Width = width;

            // m_passwordEdit
            m_passwordEdit = new PasswordEdit();
           
            m_passwordEdit.TabIndex = 3;
            m_passwordEdit.Width = width;
            m_passwordEdit.passwordChanged += new PasswordEdit.PasswordChangedEvent(m_passwordEdit_passwordChanged);
            m_passwordEdit.TextBoxPassword1.KeyUp += new KeyEventHandler(TextBoxPassword1_KeyUp);
            m_passwordEdit.TextBoxPassword2.KeyUp += new KeyEventHandler(TextBoxPassword1_KeyUp);
            // m_checkBox
            m_checkBox.AutoSize = true;
            m_checkBox.Name = "m_checkBox";
            m_checkBox.TabIndex = 4;
            m_checkBox.UseVisualStyleBackColor = true;
            m_checkBox.Visible = false;
            m_checkBox.CheckedChanged += new System.EventHandler(this.m_checkBox_CheckedChanged);

            // m_linkLabel
            m_linkLabel.Width = width;
            m_linkLabel.Name = "m_linkLabel";
            m_linkLabel.TabIndex = 5;
            m_linkLabel.Visible = false;
            m_linkLabel.Click += new System.EventHandler(this.OnLinkLabelClick);

            // m_buttonsPanel0
            m_buttonsPanel0.Name = "m_buttonsPanel0";
            m_buttonsPanel0.Size = new System.Drawing.Size(width, WinUtil.REM_3_0);
            m_buttonsPanel0.TabIndex = 6;

            // m_buttonsPanel
            m_buttonsPanel.Name = "m_buttonsPanel";
            m_buttonsPanel.Size = new System.Drawing.Size(width, WinUtil.REM_3_0);
            m_buttonsPanel.TabIndex = 7;

            // m_forgottenPassword
            m_forgottenPassword.Name = "m_forgottenPassword";
            m_forgottenPassword.TabIndex = 8;
            m_forgottenPassword.Width = (width - WinUtil.REM_0_5) / 2;
            m_forgottenPassword.Location = new System.Drawing.Point(m_buttonsPanel0.Width - m_forgottenPassword.Width, 0);

            // m_buttonCancel
            m_buttonCancel.Padding = new Padding(0);
            m_buttonCancel.Name = "m_buttonCancel";
            m_buttonCancel.TabIndex = 9;
            m_buttonCancel.Width = (width - WinUtil.REM_0_5) / 2;
            m_buttonCancel.Location = new System.Drawing.Point(m_buttonsPanel.Width - m_buttonCancel.Width, 0);
            m_buttonCancel.Padding = new Padding(0);
            m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;

            // m_buttonOK
            m_buttonOK.Name = "m_buttonOK";
            m_buttonOK.TabIndex = 10;
            m_buttonOK.Width = (width - WinUtil.REM_0_5) / 2;
            m_buttonOK.Padding = new Padding(0);
            m_buttonOK.Location = new System.Drawing.Point(0, 0);
            m_buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;

            m_buttonsPanel0.Controls.Add(m_forgottenPassword);
            m_buttonsPanel0.Controls.Add(m_checkBox);

            m_buttonsPanel.Controls.Add(m_buttonCancel);
            m_buttonsPanel.Controls.Add(m_buttonOK);

            // m_tableLayoutPanel
            m_tableLayoutPanel.AutoSize = true;
            m_tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_tableLayoutPanel.ColumnCount = 1;
            m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            
            m_tableLayoutPanel.Controls.Add(m_label, 0, 0);
            m_tableLayoutPanel.Controls.Add(m_textBoxUser, 0, 1);
            m_tableLayoutPanel.Controls.Add(m_passwordEdit, 0, 2);
            m_tableLayoutPanel.Controls.Add(m_buttonsPanel0, 0, 3);
            m_tableLayoutPanel.Controls.Add(m_linkLabel, 0, 4);
            m_tableLayoutPanel.Controls.Add(m_buttonsPanel, 0, 5);
            m_tableLayoutPanel.Location = new Point(0, 0);
            m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            m_tableLayoutPanel.RowCount = 5;
            m_tableLayoutPanel.Size = new Size(width + WinUtil.REM_1, 199);
            m_tableLayoutPanel.TabIndex = 2;
            m_tableLayoutPanel.Padding = new Padding(WinUtil.REM_0_5);
            m_tableLayoutPanel.TabStop = true;
            AutoScaleDimensions = new SizeF(m_tableLayoutPanel.Size.Width, 70F);
            AutoScaleMode = AutoScaleMode.None;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ClientSize = new Size(m_tableLayoutPanel.Size.Width, 70);
            Controls.Add(m_tableLayoutPanel);
            AcceptButton = m_buttonOK;
            CancelButton = m_buttonCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(m_tableLayoutPanel.Size.Width, 70);
            Name = "PasswordInputDialog";
            Text = "Authentication";
            m_buttonsPanel0.ResumeLayout(false);
            m_buttonsPanel.ResumeLayout(false);
            m_tableLayoutPanel.ResumeLayout(false);
            m_tableLayoutPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }
        #endregion

        private PasswordEdit m_passwordEdit;
        private TableLayoutPanel m_tableLayoutPanel;
        private Button m_forgottenPassword;
        private Button m_buttonOK;
        private Button m_buttonCancel;
        private TextBox m_textBoxUser;
        private DropDownList m_dropDownListUser;
        private Label m_label;
        private DynLinkLabelControl m_linkLabel;
        private CheckBox m_checkBox;
        private System.ComponentModel.Container components;
    }
}

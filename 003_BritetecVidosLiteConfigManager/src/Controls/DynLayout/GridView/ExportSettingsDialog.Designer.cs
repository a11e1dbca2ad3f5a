using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Properties;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.GridView
{
    partial class ExportSettingsDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.Windows.Forms.FlowLayoutPanel m_panel;
        private OpenFileTextBox m_path;
        private DropDownList m_encoding;
        private DropDownList m_delimiter;
        private DropDownList m_delimiterDec;
        private Button m_buttonCreate;
        private Button m_buttonCancel;

        private void InitializeComponent()
        {
            this.m_panel = new System.Windows.Forms.FlowLayoutPanel();

            this.m_path = new OpenFileTextBox();
            this.m_encoding = new DropDownList(null, true);
            this.m_delimiter = new DropDownList(null, true);
            this.m_buttonCreate = new Button();
            this.m_buttonCancel = new Button();
            this.m_delimiterDec = new DropDownList(null, true);

            this.m_panel.SuspendLayout();
            this.SuspendLayout();

            int width = (int)(m_path.Font.Size * 60f);

            // 
            // m_tableLayoutPanel
            // 
            m_panel.Name = "m_tableLayoutPanel";
            m_panel.FlowDirection = FlowDirection.TopDown;
            m_panel.WrapContents = false; // one column: Mono wraps a top-down flow at the height it has before growing (the decimal separator stood outside the dialog)
            m_panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_panel.AutoSize = true;
            m_panel.Location = new Point(0, 0);
            m_panel.Margin = new System.Windows.Forms.Padding(0);
            m_panel.Padding = new System.Windows.Forms.Padding(WinUtil.REM_1);
            m_panel.TabIndex = 2;
            m_panel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            m_panel.Location = new Point(0, 0);
            // 
            // m_path
            // 
            m_path.Name = "m_path";
            m_path.Width = width;
            m_path.TabIndex = 3;
            m_path.Label = tr("CSV file path");
            m_path.Padding = new System.Windows.Forms.Padding(0);
            m_path.Margin = new System.Windows.Forms.Padding(0);
            // 
            // m_encoding
            // 
            m_encoding.DropDownStyle = ComboBoxStyle.DropDownList;
            m_encoding.Name = "m_encoding";
            m_encoding.Width = width;
            m_encoding.TabIndex = 4;
            m_encoding.Label = tr("Character encoding");
            m_encoding.Padding = new System.Windows.Forms.Padding(0);
            m_encoding.Margin = new System.Windows.Forms.Padding(0);
            // 
            // m_delimiter
            // 
            m_delimiter.DropDownStyle = ComboBoxStyle.DropDownList;
            m_delimiter.Name = "m_delimiter";
            m_delimiter.Width = width;
            m_delimiter.TabIndex = 5;
            m_delimiter.Label = tr("CSV columns delimiter");
            m_delimiter.Padding = new System.Windows.Forms.Padding(0);
            m_delimiter.Margin = new System.Windows.Forms.Padding(0);
            // 
            // m_delimiterDec
            // 
            m_delimiterDec.DropDownStyle = ComboBoxStyle.DropDownList;
            m_delimiterDec.Name = "m_decimalDelimiter";
            m_delimiterDec.Width = width;
            m_delimiterDec.TabIndex = 5;
            m_delimiterDec.Label = tr("Decimal separator");
            m_delimiterDec.Padding = new System.Windows.Forms.Padding(0);
            m_delimiterDec.Margin = new System.Windows.Forms.Padding(0);
            // 
            // m_buttonCancel
            // 
            m_buttonCancel.DialogResult = DialogResult.Cancel;
            m_buttonCancel.Name = "m_buttonCancel";
            m_buttonCancel.Width = width / 4 - WinUtil.REM_1;
            m_buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom| System.Windows.Forms.AnchorStyles.Right;
            m_buttonCancel.TabIndex = 1;
            m_buttonCancel.Text = tr("Cancel");
            m_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // m_buttonCreate
            // 
            m_buttonCreate.DialogResult = DialogResult.OK;
            m_buttonCreate.Name = "m_buttonCreate";
            m_buttonCreate.Width = width / 4 - WinUtil.REM_1;
            m_buttonCreate.TabIndex = 2;
            m_buttonCreate.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            m_buttonCreate.Text = tr("Export");
            m_buttonCancel.TabIndex = 0;
            m_buttonCreate.UseVisualStyleBackColor = true;

            m_panel.Controls.Add(m_path);
            m_panel.Controls.Add(m_encoding);
            m_panel.Controls.Add(m_delimiter);
            m_panel.Controls.Add(m_delimiterDec);

            // 
            // Export_CSV_Dialog
            // 
            AutoScaleMode = AutoScaleMode.None;
            CancelButton = m_buttonCancel;
            ClientSize = new System.Drawing.Size(width + WinUtil.REM_2, WinUtil.REM_3_5 * 6);
            Controls.Add(this.m_panel);
            
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Margin = new System.Windows.Forms.Padding(0);
            Padding = new System.Windows.Forms.Padding(0);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ExportSettingsDialog";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "CSV Export Settings";
            this.m_panel.ResumeLayout(false);
            this.m_panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}

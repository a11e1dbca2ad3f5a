/*
 * Hosts a DoubleTreeEditor, built from separate initial parameters for its left and right sides,
 * in a resizable dialog with OK and Cancel buttons. A two-row table lays it out: the editor fills
 * the top row and the buttons sit in a fixed 50-pixel bottom row.
 */
namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    using System.Drawing;
    using System.Windows.Forms;

    using Britetec.VidosLite.ConfigManager.Controls;
    using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
    using Britetec.VidosLite.ConfigManager.Icons;
    using Britetec.VidosLite.ConfigManager.LayoutManagement;

    public class DoubleTreeEditorDialog : Form
    {
        DoubleTreeEditor m_doubleTreeEditor;
        public DoubleTreeEditor Editor { get { return m_doubleTreeEditor; } }
        /// <summary>
        /// Gives callers access to the OK button, which closes the dialog with DialogResult.OK and
        /// is also the AcceptButton for Enter.
        /// </summary>
        public Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button ButtonOK { get { return m_buttonOk; } }

        public DoubleTreeEditorDialog(DoubleTreeEditor.InitialParams paramsLeft, DoubleTreeEditor.InitialParams paramsRight)
        {
            // Must run first: it creates m_tableLayoutPanel, and the editor is placed into one of
            // its cells below.
            InitializeComponent();

            Icon = IconManager.CmIcon;
            BackColor = ColorScheme.DialogBackgroundColor;

            // double tree editor
            m_doubleTreeEditor = new DoubleTreeEditor(paramsLeft, paramsRight);
            m_doubleTreeEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            // Cell (0, 0) is the percent-sized top row, so the docked editor takes all height not
            // used by the button row.
            m_tableLayoutPanel.Controls.Add(m_doubleTreeEditor, 0, 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanel;
        private System.Windows.Forms.Panel m_panelButtons;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOk;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DoubleTreeEditorDialog));
            m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            m_panelButtons = new System.Windows.Forms.Panel();
            m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_buttonOk = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_tableLayoutPanel.SuspendLayout();
            m_panelButtons.SuspendLayout();
            SuspendLayout();
            // 
            // m_tableLayoutPanel
            // 
            m_tableLayoutPanel.ColumnCount = 1;
            m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            m_tableLayoutPanel.Controls.Add(m_panelButtons, 0, 1);
            m_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            m_tableLayoutPanel.Location = new Point(0, 12);
            m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            m_tableLayoutPanel.RowCount = 2;
            m_tableLayoutPanel.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            m_tableLayoutPanel.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            m_tableLayoutPanel.Size = new Size(1184, 717);
            m_tableLayoutPanel.TabIndex = 0;
            // 
            // m_panelButtons
            // 
            m_panelButtons.Controls.Add(m_buttonCancel);
            m_panelButtons.Controls.Add(m_buttonOk);
            m_panelButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            m_panelButtons.Location = new Point(3, 670);
            m_panelButtons.Name = "m_panelButtons";
            m_panelButtons.Size = new Size(1178, 44);
            m_panelButtons.TabIndex = 0;
            // 
            // m_buttonCancel
            // 
            m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            m_buttonCancel.Location = new Point(1094, 12);
            m_buttonCancel.Name = "m_buttonCancel";
            m_buttonCancel.Size = new Size(75, 23);
            m_buttonCancel.TabIndex = 1;
            m_buttonCancel.Text = "Cancel";
            m_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // m_buttonOk
            // 
            m_buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            m_buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            m_buttonOk.Location = new Point(1013, 12);
            m_buttonOk.Name = "m_buttonOk";
            m_buttonOk.Size = new Size(75, 23);
            m_buttonOk.TabIndex = 0;
            m_buttonOk.Text = "Ok";
            m_buttonOk.UseVisualStyleBackColor = true;
            // 
            // DoubleTreeEditorDialog
            // 
            AcceptButton = m_buttonOk;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = m_buttonCancel;
            ClientSize = new Size(1184, 729);
            MinimumSize = new Size(592, 365);
            Controls.Add(m_tableLayoutPanel);
            MinimizeBox = false;
            Name = "DoubleTreeEditorDialog";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "DoubleTreeEditorDialog";
            m_tableLayoutPanel.ResumeLayout(false);
            m_panelButtons.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}

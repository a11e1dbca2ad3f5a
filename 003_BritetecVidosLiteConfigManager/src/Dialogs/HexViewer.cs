/*
 * A Windows Forms dialog that shows a byte array as a coloured hex dump in a read-only rich text
 * box and lets the user copy, paste, clear and save those bytes. Setting Data, or pasting
 * clipboard text as ASCII hex or as UTF-8, stores the bytes in m_data and calls ParseData.
 * ParseData writes a blue column header, then one line per 16 bytes: a blue offset, black hex in
 * groups of four, and a character column. The dump, the byte-array copy and the save all read the
 * shared m_data field.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Shows binary data as a hex dump.
    /// </summary>
    public class HexViewer : Form
    {
        // ========== Attributes ==========
        private byte[] m_data = null;
        private RichTextBox m_richTextBox;
        private ToolStrip m_toolStrip;
        private ContextMenuStrip m_contextMenuStrip;
        private ToolStripMenuItem m_toolStripMenuItemCopy;
        private ToolStripDropDownButton m_toolStripButtonPaste;
        private ToolStripMenuItem m_toolStripButtonPasteAsciiHex;
        private ToolStripMenuItem m_toolStripButtonPasteString;
        private ToolStripButton m_toolStripButtonClear;
        private ToolStripDropDownButton m_toolStripButtonCopy;
        private ToolStripMenuItem m_toolStripButtonCopyAll;
        private ToolStripMenuItem m_toolStripButtonCopyByteArray;
        private ToolStripButton m_toolStripButtonSave;
        private System.ComponentModel.Container components = null;
        // ========== Properties ==========

        /// <summary>
        /// Sets the data to display.
        /// </summary>
        public byte[] Data
        {
            // There is no getter. Each assignment appends a new dump after any text already in the
            // box, because ParseData does not clear it. Assigning null stores null and adds
            // nothing.
            set
            {
                m_data = value;
                ParseData();
            }
        }

        private string tr(string text)
        {
            return Translator.Translate("HexViewer", text);
        }

        public HexViewer()
        {
            InitializeComponent();

            Icon = Icons.IconManager.CmIcon;
            this.BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;

            IxdalinDialog.SetStartPosition(this);

            // The context menu is built here, after InitializeComponent, because the MouseDown
            // hook needs the text box that the designer code creates.
            m_contextMenuStrip = new ContextMenuStrip();
            m_toolStripMenuItemCopy = new ToolStripMenuItem();
            m_toolStripMenuItemCopy.Text = "Copy";
            m_toolStripMenuItemCopy.Click += new System.EventHandler(this.m_toolStripMenuItemCopy_Click);
            m_contextMenuStrip.Items.Add(m_toolStripMenuItemCopy);

            this.m_richTextBox.MouseDown += new MouseEventHandler(this.m_richTextBox_MouseDown);
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows-Code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HexViewer));
            this.m_richTextBox = new System.Windows.Forms.RichTextBox();
            this.m_toolStrip = new System.Windows.Forms.ToolStrip();
            this.m_toolStripButtonCopy = new System.Windows.Forms.ToolStripDropDownButton();
            this.m_toolStripButtonCopyAll = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripButtonCopyByteArray = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripButtonPaste = new System.Windows.Forms.ToolStripDropDownButton();
            this.m_toolStripButtonPasteAsciiHex = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripButtonPasteString = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripButtonClear = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripButtonSave = new System.Windows.Forms.ToolStripButton();
            this.m_toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_richTextBox
            // 
            this.m_richTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_richTextBox.BackColor = System.Drawing.Color.White;
            this.m_richTextBox.Font = new System.Drawing.Font("Lucida Console", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_richTextBox.Location = new System.Drawing.Point(8, 28);
            this.m_richTextBox.Name = "m_richTextBox";
            this.m_richTextBox.ReadOnly = true;
            this.m_richTextBox.Size = new System.Drawing.Size(667, 326);
            this.m_richTextBox.TabIndex = 0;
            this.m_richTextBox.Text = "";
            // 
            // m_toolStrip
            // 
            this.m_toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripButtonCopy,
            this.m_toolStripButtonPaste,
            this.m_toolStripButtonClear,
            this.m_toolStripButtonSave});
            this.m_toolStrip.Location = new System.Drawing.Point(0, 0);
            this.m_toolStrip.Name = "m_toolStrip";
            this.m_toolStrip.Size = new System.Drawing.Size(683, 25);
            this.m_toolStrip.TabIndex = 2;
            this.m_toolStrip.Text = "toolStrip1";
            // 
            // m_toolStripButtonCopy
            // 
            this.m_toolStripButtonCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonCopy.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripButtonCopyAll,
            this.m_toolStripButtonCopyByteArray});
            this.m_toolStripButtonCopy.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonCopy.Image")));
            this.m_toolStripButtonCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonCopy.Name = "m_toolStripButtonCopy";
            this.m_toolStripButtonCopy.Size = new System.Drawing.Size(29, 22);
            this.m_toolStripButtonCopy.Text = "Copy";
            // 
            // m_toolStripButtonCopyAll
            // 
            this.m_toolStripButtonCopyAll.Name = "m_toolStripButtonCopyAll";
            this.m_toolStripButtonCopyAll.Size = new System.Drawing.Size(126, 22);
            this.m_toolStripButtonCopyAll.Text = "All";
            this.m_toolStripButtonCopyAll.Click += new System.EventHandler(this.m_toolStripButtonCopyAll_Click);
            // 
            // m_toolStripButtonCopyByteArray
            // 
            this.m_toolStripButtonCopyByteArray.Name = "m_toolStripButtonCopyByteArray";
            this.m_toolStripButtonCopyByteArray.Size = new System.Drawing.Size(126, 22);
            this.m_toolStripButtonCopyByteArray.Text = "Byte array";
            this.m_toolStripButtonCopyByteArray.Click += new System.EventHandler(this.m_toolStripButtonCopyByteArray_Click);
            // 
            // m_toolStripButtonPaste
            // 
            this.m_toolStripButtonPaste.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonPaste.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripButtonPasteAsciiHex,
            this.m_toolStripButtonPasteString});
            this.m_toolStripButtonPaste.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonPaste.Image")));
            this.m_toolStripButtonPaste.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonPaste.Name = "m_toolStripButtonPaste";
            this.m_toolStripButtonPaste.Size = new System.Drawing.Size(29, 22);
            this.m_toolStripButtonPaste.Text = "Paste";
            // 
            // m_toolStripButtonPasteAsciiHex
            // 
            this.m_toolStripButtonPasteAsciiHex.Name = "m_toolStripButtonPasteAsciiHex";
            this.m_toolStripButtonPasteAsciiHex.Size = new System.Drawing.Size(180, 22);
            this.m_toolStripButtonPasteAsciiHex.Text = "ASCII HEX";
            this.m_toolStripButtonPasteAsciiHex.Click += new System.EventHandler(this.m_toolStripButtonPasteAsciiHex_Click);
            // 
            // m_toolStripButtonPasteString
            // 
            this.m_toolStripButtonPasteString.Name = "m_toolStripButtonPasteString";
            this.m_toolStripButtonPasteString.Size = new System.Drawing.Size(180, 22);
            this.m_toolStripButtonPasteString.Text = "String to UTF-8";
            this.m_toolStripButtonPasteString.Click += new System.EventHandler(this.m_toolStripButtonPasteString_Click);
            // 
            // m_toolStripButtonClear
            // 
            this.m_toolStripButtonClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonClear.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonClear.Image")));
            this.m_toolStripButtonClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonClear.Name = "m_toolStripButtonClear";
            this.m_toolStripButtonClear.Size = new System.Drawing.Size(23, 22);
            this.m_toolStripButtonClear.Text = "Clear";
            this.m_toolStripButtonClear.Click += new System.EventHandler(this.m_toolStripButtonClear_Click);
            // 
            // m_toolStripButtonSave
            // 
            this.m_toolStripButtonSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonSave.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonSave.Image")));
            this.m_toolStripButtonSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonSave.Name = "m_toolStripButtonSave";
            this.m_toolStripButtonSave.Size = new System.Drawing.Size(23, 22);
            this.m_toolStripButtonSave.Text = "Save";
            this.m_toolStripButtonSave.Click += new System.EventHandler(this.m_toolStripButtonSave_Click);
            // 
            // HexViewer
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(683, 366);
            this.Controls.Add(this.m_toolStrip);
            this.Controls.Add(this.m_richTextBox);
            this.Name = "HexViewer";
            this.Text = "Hex viewer";
            this.m_toolStrip.ResumeLayout(false);
            this.m_toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        // ========== Methods ==========

        private void ParseData()
        {
            if(m_data == null)
            {
                return;
            }

            AppendText(Color.Blue, "      00 01 02 03  04 05 06 07  08 09 0A 0B  0C 0D 0E 0F   0123456789ABCDEF\n\n");
            System.Text.StringBuilder sbHex = new System.Text.StringBuilder();
            System.Text.StringBuilder sbAscii = new System.Text.StringBuilder();
            int pos_in_row = 0;
            // The offset is advanced before each row is printed, so starting at -16 makes the
            // first row print 0000.
            int pos_total = -16;
            for (int i = 0; i < m_data.Length; i++)
            {
                // A full row is flushed only when the 17th byte arrives, so the last row is always
                // printed after the loop. With 20 bytes, row 0000 is flushed at i = 16 and the
                // remaining 4 bytes are printed as row 0010.
                if (pos_in_row == 16)
                {
                    pos_in_row = 0;
                    pos_total += 16;
                    AppendText(Color.Blue, string.Format("{0:X4}", pos_total));
                    // A full row of hex is 52 characters: 16 × 3 plus 4 group spaces. Padding
                    // every row to 55 lines up the character column on short rows too.
                    AppendText(Color.Black, sbHex.ToString().PadRight(55) + sbAscii + "\n");
                    sbHex.Clear();
                    sbAscii.Clear();
                }

                if ((pos_in_row % 4) == 0)
                    sbHex.Append((" "));
                sbHex.Append(string.Format(" {0:X2}", m_data[i]));
                // Bytes below 32 show as a dot. Other bytes are mapped directly to the char with
                // the same code.
                if (m_data[i] < 32)
                    sbAscii.Append(".");
                else
                    sbAscii.Append(Convert.ToChar(m_data[i]));

                pos_in_row++;
            }

            if(pos_in_row != 0)
            {
                pos_total += 16;
                AppendText(Color.Blue, string.Format("{0:X4}", pos_total));
                AppendText(Color.Black, sbHex.ToString().PadRight(55) + sbAscii + "\n");
            }
            
            // Puts the caret at the start with nothing selected.
            m_richTextBox.Select(0, 0);
        }

        /// <summary>
        /// Records the text length before and after appending, selects only the new span and
        /// colours it. The selection is then collapsed so the next append does not inherit it.
        /// </summary>
        private void AppendText(Color color, string text)
        {
            int start = m_richTextBox.TextLength;
            m_richTextBox.AppendText(text);
            int end = m_richTextBox.TextLength;

            // Textfarbe ändern
            m_richTextBox.Select(start, end - start);
            m_richTextBox.SelectionColor = color;

            m_richTextBox.SelectionLength = 0;
        }
        
        private void m_toolStripButtonCopyAll_Click(object sender, EventArgs e)
        {
            if(string.IsNullOrEmpty(m_richTextBox.Text))
            {
                return;
            }

            // Copies the formatted dump, including the header and the offsets, not the raw bytes.
            Clipboard.SetText(m_richTextBox.Text);
        }

        private void m_toolStripButtonCopyByteArray_Click(object sender, EventArgs e)
        {
            if(m_data == null)
            {
                return;
            }

            Clipboard.SetText(ConvertArray.ToBinAscii(m_data));
        }

        private void m_richTextBox_MouseDown(object sender, MouseEventArgs e)
        {
            if(e.Button != System.Windows.Forms.MouseButtons.Right)
            {
                return;
            }
            // Opens the menu at the click point, in text box coordinates.
            m_contextMenuStrip.Show(m_richTextBox, new Point(e.X, e.Y));
        }


        private void m_toolStripMenuItemCopy_Click(object sender, EventArgs e)
        {
            if(string.IsNullOrEmpty(m_richTextBox.SelectedText))
            {
                return;
            }
            Clipboard.SetText(m_richTextBox.SelectedText);
        }

        private void m_toolStripButtonPasteAsciiHex_Click(object sender, EventArgs e)
        {
            // The view is cleared before the clipboard is read. An empty clipboard therefore
            // leaves an empty view but keeps the previous m_data.
            m_richTextBox.Clear();
            string strToParse = Clipboard.GetText();

            if (string.IsNullOrEmpty(strToParse))
            {
                return;
            }

            m_data = Ut.ParseAsciiHexToByteArr(strToParse, 0, 0);
            // A null result from the parser leaves m_data null, and the view stays empty.
            if (m_data == null)
            {
                return;
            }

            ParseData();
        }

        private void m_toolStripButtonPasteString_Click(object sender, EventArgs e)
        {
            m_richTextBox.Clear();
            string strToParse = Clipboard.GetText();

            if (string.IsNullOrEmpty(strToParse))
            {
                return;
            }

            // Each character becomes its UTF-8 bytes, so "é" gives the two bytes C3 A9.
            m_data = System.Text.Encoding.UTF8.GetBytes(strToParse);
            if (m_data == null)
            {
                return;
            }

            ParseData();
        }

        private void m_toolStripButtonClear_Click(object sender, EventArgs e)
        {
            // Only the text is cleared. m_data keeps its bytes, so Save and Byte array still use
            // them.
            m_richTextBox.Clear();
        }

        private void m_toolStripButtonSave_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "All files (*.*)|*.*";
            sfd.FilterIndex = 1;
            sfd.RestoreDirectory = true;
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                string errMsg = null;
                // Writes m_data to the chosen file. On failure, the error text from WriteFile is
                // shown in a message box.
                if (!FileTools.WriteFile(sfd.FileName, m_data, out errMsg))
                {
                    TopMostMessageBox.Show(errMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, null);
                }
            }
        }
    }
}

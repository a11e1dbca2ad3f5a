/*
 * A dialog that shows text in a fixed-width rich text box, where the text is either passed in
 * directly or read from a file path. The constructor uses a bit mask to choose which buttons
 * appear, loads the text, and then attaches a SearchTask to the box. Because KeyPreview is on, the
 * form's KeyDown handler passes keys to the search before the box sees them. OK can write the
 * edited text back to the same file, Update reloads it, XML re-indents the content, and Copy puts
 * it on the clipboard.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class TextViewer : Form
	{
		
		/// <summary>
		/// A bit mask of CmMessageBoxButtons flags, read only through IsButtonSet.
		/// </summary>
		uint m_messageBoxButtons;
		
		bool m_saveFileOnOk;

		
		SearchTask m_searchTask;

		Button m_buttonClose;
		RichTextBox m_richTextBox;
		Button m_buttonOk;
		ToolStrip toolStrip1;
		ToolStripButton m_toolStripButtonFind;
		ToolStripButton m_toolStripButtonUpdate;
		ToolStripButton m_toolStripButtonFormatXML;
		ToolStripButton m_toolStripButtonCopy;
		Container components = null;

		
		public string Value
		{
			get { return m_richTextBox.Text; }
		}

		public ToolStripButton ToolStripButtonFind
		{
			get { return m_toolStripButtonFind; }
		}

		public ToolStripButton ToolStripButtonCopy
		{
			get => m_toolStripButtonCopy;
		}

		public bool FormatXMLVisible
		{
			get { return m_toolStripButtonFormatXML.Visible; }
			set { m_toolStripButtonFormatXML.Visible = value; }
		}

		string tr(string text)
		{
			return Translator.Translate("TextViewer", text);
		}

		/// <summary>
		/// Stays empty when the text was passed in directly, so LoadFile and SaveFile then find no
		/// file to read or write.
		/// </summary>
		string m_file = "";

		
		public TextViewer(string _text, uint messageBoxButtons, bool readFile, bool saveFileOnOk )
		{
			InitializeComponent();
			BackColor = ColorScheme.DialogBackgroundColor;
      #region Toolstrip images            
      //update button images
      m_toolStripButtonFind.Image =             
        IconManager.GetImageFromIxdalinFont("\uE235");
      m_toolStripButtonUpdate.Image = 
        IconManager.GetImageFromIxdalinFont("\uE21E");
      Icon = IconManager.GetIcon("log");
      #endregion
      m_saveFileOnOk = saveFileOnOk;
			
			m_messageBoxButtons = messageBoxButtons;

			m_toolStripButtonFind.Text = tr( "Find...");
			

			if( IsButtonSet( CmMessageBoxButtons.OK)) {
				m_buttonOk.Text = tr( "OK");
				m_buttonOk.Visible = true;
			}
			
			if( IsButtonSet( CmMessageBoxButtons.Close)) {
				m_buttonClose.Text = tr( "Close");
			}

			// Cancel is checked after Close, so if both flags are set the button reads Cancel.
			if( IsButtonSet( CmMessageBoxButtons.Cancel)) {
				m_buttonClose.Text = tr( "Cancel");
			}

			if( IsButtonSet( CmMessageBoxButtons.Update)) {
				m_toolStripButtonUpdate.Visible = true;
				m_toolStripButtonUpdate.Text = tr("Update");
			}

			m_toolStripButtonCopy.Text = tr( "Copy");
      m_toolStripButtonCopy.Image = IconManager.GetImageFromIxdalinFont("\uE10C");

      // Escape clicks this button, which closes the form with DialogResult.Cancel.
      CancelButton  = m_buttonClose;

			IxdalinDialog.SetStartPosition( this);

			// With readFile set, _text is a file path rather than the content to show.
			if( readFile) {
				m_file = _text;
				LoadFile();
			}
			else {
				m_richTextBox.Text = _text;
			}

			// The search is created only after the box has its text.
			m_searchTask = new SearchTask( m_richTextBox, new SearchOptions());

			KeyDown += m_searchTask.OnKeyDown;


		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
				components.Dispose();
			
      base.Dispose( disposing );
		}
		
		void InitializeComponent()
		{
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TextViewer));
      this.m_buttonClose = new Button();
      this.m_richTextBox = new System.Windows.Forms.RichTextBox();
      this.m_buttonOk = new Button();
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.m_toolStripButtonFind = new System.Windows.Forms.ToolStripButton();
      this.m_toolStripButtonUpdate = new System.Windows.Forms.ToolStripButton();
      this.m_toolStripButtonFormatXML = new System.Windows.Forms.ToolStripButton();
      this.m_toolStripButtonCopy = new System.Windows.Forms.ToolStripButton();
      this.toolStrip1.SuspendLayout();
      this.SuspendLayout();
      // m_buttonClose
      this.m_buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.m_buttonClose.FlatStyle = FlatStyle.System;
      this.m_buttonClose.Location = new System.Drawing.Point(793, 403);
      this.m_buttonClose.Name = "m_buttonClose";
      this.m_buttonClose.Size = new System.Drawing.Size(75, 23);
      this.m_buttonClose.TabIndex = 2;
      this.m_buttonClose.Text = "Close";
      this.m_buttonClose.Click += new System.EventHandler(this.m_buttonClose_Click);
      // m_richTextBox
      this.m_richTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_richTextBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.m_richTextBox.HideSelection = false;
      this.m_richTextBox.Location = new System.Drawing.Point(4, 28);
      this.m_richTextBox.Name = "m_richTextBox";
      this.m_richTextBox.Size = new System.Drawing.Size(864, 369);
      this.m_richTextBox.TabIndex = 1;
      this.m_richTextBox.Text = "";
      this.m_richTextBox.WordWrap = false;
      // m_buttonOk
      this.m_buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_buttonOk.Location = new System.Drawing.Point(712, 403);
      this.m_buttonOk.Name = "m_buttonOk";
      this.m_buttonOk.Size = new System.Drawing.Size(75, 23);
      this.m_buttonOk.TabIndex = 4;
      this.m_buttonOk.Text = "OK";
      this.m_buttonOk.UseVisualStyleBackColor = true;
      this.m_buttonOk.Visible = false;
      this.m_buttonOk.Click += new System.EventHandler(this.m_buttonOk_Click);
      // toolStrip1
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripButtonFind,
            this.m_toolStripButtonUpdate,
            this.m_toolStripButtonFormatXML,
            this.m_toolStripButtonCopy});
      this.toolStrip1.Location = new System.Drawing.Point(0, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(873, 25);
      this.toolStrip1.TabIndex = 6;
      this.toolStrip1.Text = "m_toolStripMain";
      // m_toolStripButtonFind
      this.m_toolStripButtonFind.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_toolStripButtonFind.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_toolStripButtonFind.Name = "m_toolStripButtonFind";
      this.m_toolStripButtonFind.Size = new System.Drawing.Size(23, 22);
      this.m_toolStripButtonFind.Text = "Find...";
      this.m_toolStripButtonFind.Click += new System.EventHandler(this.m_toolStripButtonFind_Click);
      // m_toolStripButtonUpdate
      this.m_toolStripButtonUpdate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_toolStripButtonUpdate.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_toolStripButtonUpdate.Name = "m_toolStripButtonUpdate";
      this.m_toolStripButtonUpdate.Size = new System.Drawing.Size(23, 22);
      this.m_toolStripButtonUpdate.Text = "Update";
      this.m_toolStripButtonUpdate.Visible = false;
      this.m_toolStripButtonUpdate.Click += new System.EventHandler(this.m_toolStripButtonUpdate_Click);
      // m_toolStripButtonFormatXML
      this.m_toolStripButtonFormatXML.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.m_toolStripButtonFormatXML.Name = "m_toolStripButtonFormatXML";
      this.m_toolStripButtonFormatXML.Size = new System.Drawing.Size(35, 22);
      this.m_toolStripButtonFormatXML.Text = "XML";
      this.m_toolStripButtonFormatXML.ToolTipText = "Format XML";
      this.m_toolStripButtonFormatXML.Visible = false;
      this.m_toolStripButtonFormatXML.Click += new System.EventHandler(this.m_toolStripButtonFormatXML_Click);
      // m_toolStripButtonCopy
      this.m_toolStripButtonCopy.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.m_toolStripButtonCopy.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonCopy.Image")));
      this.m_toolStripButtonCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_toolStripButtonCopy.Name = "m_toolStripButtonCopy";
      this.m_toolStripButtonCopy.Size = new System.Drawing.Size(23, 22);
      this.m_toolStripButtonCopy.Text = "Copy";
      this.m_toolStripButtonCopy.Click += new System.EventHandler(this.m_toolStripButtonCopy_Click);
      // TextViewer
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(873, 433);
      this.Controls.Add(this.toolStrip1);
      this.Controls.Add(this.m_buttonOk);
      this.Controls.Add(this.m_richTextBox);
      this.Controls.Add(this.m_buttonClose);
      this.KeyPreview = true;
      this.Name = "TextViewer";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TextViewer_FormClosing);
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

		}

		void LoadFile()
		{
			// The box is cleared before the existence check, so a missing file leaves it empty.
			// This also happens when Update is pressed with no file set.
			m_richTextBox.Clear();

			if( ! File.Exists( m_file))
				return;

			try {
				using( StreamReader sr = File.OpenText( m_file)) {
					m_richTextBox.Text = sr.ReadToEnd();
					sr.Close();
				}
			} catch( Exception ex) {
				TopMostMessageBox.Show( ex.Message, tr( "Error"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		void SaveFile()
		{
			// Only an existing file is overwritten, so saving never creates a file.
			if( ! File.Exists( m_file))
				return;

			try {
				// Passing false truncates the file instead of appending to it.
				using( StreamWriter sr = new StreamWriter( m_file, false)) {
					sr.Write( m_richTextBox.Text);
					sr.Close();
				}
			} catch( Exception ex) {
				TopMostMessageBox.Show( ex.Message, tr( "Error"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		bool IsButtonSet( CmMessageBoxButtons button)
		{
			// Every bit of the flag must be present. For example, a mask holding OK and Update
			// matches both of those flags but not Close.
			return (m_messageBoxButtons & (uint)button) == (uint)button;
		}

		#region Event handlers

		void m_buttonOk_Click( object sender, System.EventArgs e)
		{
			// The save happens before the dialog result is set, and a failed save only shows a
			// message; the dialog still closes with OK.
			if( m_saveFileOnOk)
				SaveFile();
			DialogResult = DialogResult.OK;
			Close();
		}

		void m_buttonClose_Click( object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		void TextViewer_FormClosing( object sender, FormClosingEventArgs e)
		{
			// FormClosing runs on the OK, Close and Escape paths alike, so the search dialog never
			// outlives this form.
			m_searchTask.KillSearchDialog();
		}

		void m_toolStripButtonFind_Click( object sender, EventArgs e)
		{
			m_searchTask.ShowSearchDialog();
		}

		void m_toolStripButtonUpdate_Click( object sender, EventArgs e)
		{
			LoadFile();
		}

		void m_toolStripButtonFormatXML_Click( object sender, EventArgs e)
		{
			XmlDocument document = new XmlDocument();
			try {
				document.LoadXml( m_richTextBox.Text);

				StringWriter stringWriter = new StringWriter();
				XmlTextWriter xmlTextWriter = new XmlTextWriter( stringWriter);
				xmlTextWriter.Formatting = Formatting.Indented;
				document.Save( xmlTextWriter);
				xmlTextWriter.Close();

				string formattedXml = stringWriter.ToString();
				
				// remove weird <?xml ... ?> if necessary
				if( formattedXml.StartsWith( "<?xml version=")) {
					int idxNewline = formattedXml.IndexOf( "\n");
					if( idxNewline > 0)
						formattedXml = formattedXml.Substring( idxNewline + 1);
				}
				m_richTextBox.Text = formattedXml;
			} catch( Exception ex) {
				// If parsing fails, the box keeps its unformatted text.
				TopMostMessageBox.Show( "Error parsing file: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}
		void m_toolStripButtonCopy_Click( object sender, EventArgs e)
		{
			// Clipboard.SetText throws on an empty string, so an empty box is skipped.
			if( string.IsNullOrEmpty( m_richTextBox.Text))
				return;
			Clipboard.SetText( m_richTextBox.Text);
		}
		#endregion

	}
}

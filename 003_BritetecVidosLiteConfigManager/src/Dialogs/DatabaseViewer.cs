/*
 * Shows the whole configuration database as indented XML in one shared, reusable window.
 * ShowDatabaseViewer creates the form on first use, and the constructor records it in the static
 * m_instance. Each call then loads the given config into that form and shows it. Closing the
 * window or pressing Close only hides it and closes the search dialog, so the same instance is
 * reused. Find and the form's key presses go to a SearchTask bound to the text box. Reload rereads
 * the config that was last passed in.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class DatabaseViewer : Form
	{
		private static DatabaseViewer m_instance = null;

		private SearchTask m_searchTask;

		/// <summary>
		/// Holds the config from the last load, which Reload passes in again; it may be null.
		/// </summary>
		private ISystemConfig m_systemConfig;
		private RichTextBox m_richTextBox;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonReload;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonClose;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonFind;
		private System.ComponentModel.Container components = null;

		#region tr
		private string tr(string text)
		{
			return Translator.Translate("DatabaseViewer", text);
		}
		#endregion

		public DatabaseViewer() {
			InitializeComponent();
			this.BackColor = ColorScheme.DialogBackgroundColor;

			// Makes this form the shared instance used by the static show and hide methods.
			m_instance = this;

			m_buttonFind.Text = tr("Find...");
			m_buttonReload.Text = "&Reload";
			m_buttonClose.Text = "&Close";

			this.Icon = IconManager.GetIcon("log");

			// The search works on m_richTextBox; the KeyDown hookup below reaches it because
			// InitializeComponent sets KeyPreview.
			this.m_searchTask = new SearchTask(m_richTextBox, new SearchOptions());

			// We must make sure the dialog is shown on the screen.
			IxdalinDialog.SetStartPosition(this);
			this.BackColor = ColorScheme.DialogBackgroundColor;

			this.Closing       += new System.ComponentModel.CancelEventHandler(this_Closing);
			this.KeyDown       += new KeyEventHandler(m_searchTask.OnKeyDown);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabaseViewer));
			this.m_richTextBox = new System.Windows.Forms.RichTextBox();
			this.m_buttonReload = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonClose = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonFind = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.SuspendLayout();
			// 
			// m_richTextBox
			// 
			this.m_richTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_richTextBox.BackColor = System.Drawing.Color.White;
			this.m_richTextBox.HideSelection = false;
			this.m_richTextBox.Location = new System.Drawing.Point(8, 8);
			this.m_richTextBox.Name = "m_richTextBox";
			this.m_richTextBox.ReadOnly = true;
			this.m_richTextBox.Size = new System.Drawing.Size(704, 288);
			this.m_richTextBox.TabIndex = 0;
			this.m_richTextBox.Text = "";
			// 
			// m_buttonReload
			// 
			this.m_buttonReload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_buttonReload.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonReload.Location = new System.Drawing.Point(560, 304);
			this.m_buttonReload.Name = "m_buttonReload";
			this.m_buttonReload.Size = new System.Drawing.Size(75, 23);
			this.m_buttonReload.TabIndex = 1;
			this.m_buttonReload.Text = "&Reload";
			this.m_buttonReload.Click += new System.EventHandler(this.m_buttonReload_Click);
			// 
			// m_buttonClose
			// 
			this.m_buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonClose.Location = new System.Drawing.Point(640, 304);
			this.m_buttonClose.Name = "m_buttonClose";
			this.m_buttonClose.Size = new System.Drawing.Size(75, 23);
			this.m_buttonClose.TabIndex = 2;
			this.m_buttonClose.Text = "&Close";
			this.m_buttonClose.Click += new System.EventHandler(this.m_buttonClose_Click);
			// 
			// m_buttonFind
			// 
			this.m_buttonFind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_buttonFind.Location = new System.Drawing.Point(479, 304);
			this.m_buttonFind.Name = "m_buttonFind";
			this.m_buttonFind.Size = new System.Drawing.Size(75, 23);
			this.m_buttonFind.TabIndex = 3;
			this.m_buttonFind.Text = "Find...";
			this.m_buttonFind.UseVisualStyleBackColor = true;
			this.m_buttonFind.Click += new System.EventHandler(this.m_buttonFind_Click);
			// 
			// DatabaseViewer
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(720, 334);
			this.Controls.Add(this.m_buttonFind);
			this.Controls.Add(this.m_buttonClose);
			this.Controls.Add(this.m_buttonReload);
			this.Controls.Add(this.m_richTextBox);
			this.KeyPreview = true;
			this.Name = "DatabaseViewer";
			this.Text = "Database Viewer";
			this.ResumeLayout(false);

		}
		#endregion

		public static void ShowDatabaseViewer(ISystemConfig systemConfig) {

			// The constructor stores the new form in m_instance, which the next lines use.
			if(m_instance == null) {
				DatabaseViewer dbv = new DatabaseViewer();
			}

			m_instance.LoadCurrentDatabase(systemConfig);
			m_instance.Show();
		}

		/// <summary>
		/// Call only after ShowDatabaseViewer has created the instance.
		/// </summary>
		public static void HideDatabaseViewer() {
			m_instance.Hide();
		}


		/// <summary>
		/// A null config returns early and leaves the previous text and title. A config with no
		/// open database clears the text but keeps the title.
		/// </summary>
		private void LoadCurrentDatabase(ISystemConfig systemConfig) {
			m_systemConfig = systemConfig;

			if (m_systemConfig == null)
				return;

			if (m_systemConfig != null && m_systemConfig.IsDBOpen) {
				XmlDocument doc = new XmlDocument();
				// Parses the text returned for the root path and saves it through an indented
				// XmlTextWriter to reformat it. LoadXml throws if that text is not well-formed
				// XML.
				doc.LoadXml(m_systemConfig.GetValue("/", ""));

				StringWriter sw = new StringWriter();
				XmlTextWriter xw = new XmlTextWriter(sw);
				xw.Formatting = Formatting.Indented;

				doc.Save(xw);
				xw.Close();

				this.Text = m_systemConfig.ID;
				m_richTextBox.Text = sw.ToString();
			}
			else {
				m_richTextBox.Clear();
			}
		}

		private void this_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			// Cancelling the close keeps the form alive so the shared instance can be shown again.
			e.Cancel = true;
			m_searchTask.KillSearchDialog();
			this.Hide();
		}

		private void m_buttonFind_Click(object sender, System.EventArgs e) {
			m_searchTask.ShowSearchDialog();
		}

		private void m_buttonReload_Click(object sender, System.EventArgs e) {
			LoadCurrentDatabase(m_systemConfig);
		}

		private void m_buttonClose_Click(object sender, System.EventArgs e) {
			m_searchTask.KillSearchDialog();
			this.Hide();
		}
	}
}

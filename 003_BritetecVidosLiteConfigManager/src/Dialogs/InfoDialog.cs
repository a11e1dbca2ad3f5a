using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using Britetec.VidosLite.ConfigManager.Components.CBSLicensing;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.OnlineUpdate;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class InfoDialog : System.Windows.Forms.Form
	{
        /// <summary>
        /// Stored in the Tag of System list rows to mark a value as a folder or a file;
        /// m_listViewSystem_DoubleClick decides by the value's extension and does not read this
        /// tag.
        /// </summary>
        public enum ValueType
        {
            Path,
            File
        }

        /// <summary>
        /// Set by the picture box MouseEnter and MouseLeave handlers; InfoDialog_KeyUp only
        /// collects keys while it is true.
        /// </summary>
        private bool m_mouseOverPictureBox;
		/// <summary>
		/// Holds the lowercased key names typed over the picture, e.g. A then D1 gives "ad1". It is
		/// reset only when a hash matches and not on MouseLeave, so any stray key typed earlier
		/// stays as a prefix and blocks a match until the dialog is reopened.
		/// </summary>
		private string m_hiddenKeyword = "";
		/// <summary>
		/// Parsed into bExpertModeRuntimeHash at the end of the constructor; a match against it
		/// toggles expert mode for the running session only.
		/// </summary>
		private const string expertModeRuntimeHash = "DD818F4FB12A57F1B012309294CCA5785C3DB57620620BDD6604C2945B9FF17E71E6A88593BF272C4D30183ABBE28749";
		private byte[] bExpertModeRuntimeHash;
        private Design.IxdalinStyle2018.Button m_buttonClose;
        private Label m_labelMain;
        private Label m_labelVersionInfo;
        private PictureBox m_pictureBox;
        private Label m_labelDevelInfo;
        private TabPage m_tabPageSystem;
        private ListView m_listViewSystem;
        private ColumnHeader m_columnHeaderSystemName;
        private ColumnHeader m_columnHeaderSystemValue;
        private TabPage m_tabPageVersion;
        private ListView m_listViewVersion;
        private ColumnHeader m_columnHeaderName;
        private ColumnHeader m_columnHeaderVersion;
        private TabPage m_tabPageAbout;
        private PictureBox m_pictureBoxLogo;
        private RichTextBox m_richTextBoxTabPageAbout;
        private FlatTabControl.FlatTabControl m_tabControl;
        private TabPage m_tabPageLicense;
        private RichTextBox m_richTextBoxLicense;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Looks up the translation of text under the "InfoDialog" context.
		/// </summary>
		private string tr(string text) { return Translator.Translate("InfoDialog", text); }
		public InfoDialog()
		{
            //
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		    // Captions are set after InitializeComponent so the translated texts replace the
		    // English defaults written by the designer code.
		    Icon = Icons.IconManager.CmIcon;
		    Text = tr("About Configuration Manager");
		    m_tabPageAbout.Text = tr("About");
		    m_tabPageVersion.Text = tr("Versions");
		    m_tabPageSystem.Text = tr("System");
		    m_tabPageLicense.Text = tr("License");
		    m_buttonClose.Text = tr("Close");
		    m_columnHeaderName.Text = tr("Name");
		    m_columnHeaderVersion.Text = tr("Version");
		    m_columnHeaderSystemName.Text = tr("Name");
		    m_columnHeaderSystemValue.Text = tr("Value");

		    IxdalinDialog.SetStartPosition(this);

		    BackColor = ColorScheme.DialogBackgroundColor;

		    m_pictureBox.Image = VdnAppearance.Appearance.GetImage("wrench_48x48.png");
		    // Replaces the designer placeholder "Version 0.0.0" with the real product version.
		    m_labelMain.Text = tr("Configuration Manager, version") + " " + VersionInfo.ProductVersion;

            m_richTextBoxTabPageAbout.BackColor = IxdalinColors.IxdalinWhite;
            m_richTextBoxTabPageAbout.Text = Design.ToolStrip.IxdalinToolStripColorTable.CopyrightStatement;
            m_pictureBoxLogo.Image = Icons.IconManager.GetImage("ixdalin_logo");

            // Both lists are filled only here, so rows reflect settings as they were when the
            // dialog was built.
            InitVersionList();
		    InitSystemList();

            // text
            var result = FileTools.Read(Config.GetAppRootDirectory() + @"\doc\" + "eula.txt", false);
            // On a read error the License tab is left empty and no message is shown.
            if (string.IsNullOrEmpty(result.Error))
            {
                m_richTextBoxLicense.Text = result.ContentString;
            }

            // Force this to be placed last in the constructor of this form:
            bExpertModeRuntimeHash = Ut.ParseAsciiHexToByteArr(expertModeRuntimeHash, 0, 0);
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );

		    // Removes the form handlers that InitializeComponent attached.
		    Load -= InfoDialog_Load;
		    KeyDown -= InfoDialog_KeyDown;
		    KeyUp -= InfoDialog_KeyUp;
		    ResizeEnd -= InfoDialog_ResizeEnd;

        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InfoDialog));
            this.m_buttonClose = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_labelMain = new System.Windows.Forms.Label();
            this.m_labelVersionInfo = new System.Windows.Forms.Label();
            this.m_pictureBox = new System.Windows.Forms.PictureBox();
            this.m_labelDevelInfo = new System.Windows.Forms.Label();
            this.m_tabControl = new FlatTabControl.FlatTabControl();
            this.m_tabPageAbout = new System.Windows.Forms.TabPage();
            this.m_pictureBoxLogo = new System.Windows.Forms.PictureBox();
            this.m_richTextBoxTabPageAbout = new System.Windows.Forms.RichTextBox();
            this.m_tabPageVersion = new System.Windows.Forms.TabPage();
            this.m_listViewVersion = new System.Windows.Forms.ListView();
            this.m_columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.m_columnHeaderVersion = new System.Windows.Forms.ColumnHeader();
            this.m_tabPageSystem = new System.Windows.Forms.TabPage();
            this.m_tabPageLicense = new System.Windows.Forms.TabPage();
            this.m_listViewSystem = new System.Windows.Forms.ListView();
            this.m_columnHeaderSystemName = new System.Windows.Forms.ColumnHeader();
            this.m_columnHeaderSystemValue = new System.Windows.Forms.ColumnHeader();
            this.m_richTextBoxLicense = new System.Windows.Forms.RichTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
            this.m_tabControl.SuspendLayout();
            this.m_tabPageAbout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxLogo)).BeginInit();
            this.m_tabPageVersion.SuspendLayout();
            this.m_tabPageSystem.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_buttonClose
            // 
            this.m_buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonClose.Location = new System.Drawing.Point(392, 228);
            this.m_buttonClose.Name = "m_buttonClose";
            this.m_buttonClose.Size = new System.Drawing.Size(75, 23);
            this.m_buttonClose.TabIndex = 0;
            this.m_buttonClose.Text = "Close";
            // 
            // m_labelMain
            // 
            this.m_labelMain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_labelMain.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_labelMain.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_labelMain.Location = new System.Drawing.Point(8, 8);
            this.m_labelMain.Name = "m_labelMain";
            this.m_labelMain.Size = new System.Drawing.Size(458, 24);
            this.m_labelMain.TabIndex = 1;
            this.m_labelMain.Text = "Configuration Manager, Version 0.0.0";
            this.m_labelMain.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_labelVersionInfo
            // 
            this.m_labelVersionInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_labelVersionInfo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_labelVersionInfo.Location = new System.Drawing.Point(35, this.m_labelMain.Bottom + 8);
            this.m_labelVersionInfo.Name = "m_labelVersionInfo";
            this.m_labelVersionInfo.Size = new System.Drawing.Size(458, 24);
            this.m_labelVersionInfo.TabIndex = 1;
            this.m_labelVersionInfo.Text = "";
            this.m_labelVersionInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_pictureBox
            // 
            this.m_pictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.m_pictureBox.Location = new System.Drawing.Point(32, 116);
            this.m_pictureBox.Name = "m_pictureBox";
            this.m_pictureBox.Size = new System.Drawing.Size(48, 48);
            this.m_pictureBox.TabIndex = 3;
            this.m_pictureBox.TabStop = false;
            this.m_pictureBox.MouseEnter += new System.EventHandler(this.m_pictureBox_MouseEnter);
            this.m_pictureBox.MouseLeave += new System.EventHandler(this.m_pictureBox_MouseLeave);
            // 
            // m_labelDevelInfo
            // 
            this.m_labelDevelInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_labelDevelInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_labelDevelInfo.ForeColor = System.Drawing.Color.Red;
            this.m_labelDevelInfo.Location = new System.Drawing.Point(104, 228);
            this.m_labelDevelInfo.Name = "m_labelDevelInfo";
            this.m_labelDevelInfo.Size = new System.Drawing.Size(272, 23);
            this.m_labelDevelInfo.TabIndex = 4;
            // 
            // m_tabControl
            // 
            this.m_tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tabControl.Controls.Add(this.m_tabPageAbout);
            this.m_tabControl.Controls.Add(this.m_tabPageVersion);
            this.m_tabControl.Controls.Add(this.m_tabPageSystem);
            this.m_tabControl.Controls.Add(this.m_tabPageLicense);
            this.m_tabControl.Location = new System.Drawing.Point(104, 68);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            this.m_tabControl.Size = new System.Drawing.Size(360, 162);
            this.m_tabControl.TabIndex = 2;
            this.m_tabControl.SelectedIndexChanged += new System.EventHandler(this.m_tabControl_SelectedIndexChanged);
            this.m_tabControl.UseWindowDefBG = true;
            // 
            // m_tabPageAbout
            // 
            this.m_tabPageAbout.BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
            this.m_tabPageAbout.Controls.Add(this.m_pictureBoxLogo);
            this.m_tabPageAbout.Controls.Add(this.m_richTextBoxTabPageAbout);
            this.m_tabPageAbout.Location = new System.Drawing.Point(4, 25);
            this.m_tabPageAbout.Name = "m_tabPageAbout";
            this.m_tabPageAbout.Size = new System.Drawing.Size(352, 123);
            this.m_tabPageAbout.TabIndex = 0;
            this.m_tabPageAbout.Text = "About";
            // 
            // m_pictureBoxLogo
            // 
            this.m_pictureBoxLogo.Location = new System.Drawing.Point(0, 8);
            this.m_pictureBoxLogo.Name = "m_pictureBoxLogo";
            this.m_pictureBoxLogo.Size = new System.Drawing.Size(144, 32);
            this.m_pictureBoxLogo.TabIndex = 1;
            this.m_pictureBoxLogo.TabStop = false;
            // 
            // m_richTextBoxTabPageAbout
            // 
            this.m_richTextBoxTabPageAbout.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_richTextBoxTabPageAbout.Location = new System.Drawing.Point(10, 55);
            this.m_richTextBoxTabPageAbout.Name = "m_richTextBoxTabPageAbout";
            this.m_richTextBoxTabPageAbout.ReadOnly = true;
            this.m_richTextBoxTabPageAbout.Size = new System.Drawing.Size(300, 70);
            this.m_richTextBoxTabPageAbout.TabIndex = 0;
            this.m_richTextBoxTabPageAbout.TabStop = false;
            this.m_richTextBoxTabPageAbout.Text = "";
            this.m_richTextBoxTabPageAbout.BackColor = this.BackColor;
            this.m_richTextBoxTabPageAbout.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.m_richTextBoxTabPageAbout_LinkClicked);
            // 
            // m_tabPageVersion
            // 
            this.m_tabPageVersion.BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
            this.m_tabPageVersion.Controls.Add(this.m_listViewVersion);
            this.m_tabPageVersion.Location = new System.Drawing.Point(4, 25);
            this.m_tabPageVersion.Name = "m_tabPageVersion";
            this.m_tabPageVersion.Size = new System.Drawing.Size(192, 71);
            this.m_tabPageVersion.TabIndex = 2;
            this.m_tabPageVersion.Text = "Version";
            this.m_tabPageVersion.BackColor = Color.Bisque;

            // 
            // m_listViewVersion
            // 
            this.m_listViewVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_listViewVersion.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_columnHeaderName,
            this.m_columnHeaderVersion});
            this.m_listViewVersion.FullRowSelect = true;
            this.m_listViewVersion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_listViewVersion.Location = new System.Drawing.Point(8, 8);
            this.m_listViewVersion.MultiSelect = false;
            this.m_listViewVersion.Name = "m_listViewVersion";
            this.m_listViewVersion.Size = new System.Drawing.Size(181, 60);
            this.m_listViewVersion.TabIndex = 0;
            this.m_listViewVersion.UseCompatibleStateImageBehavior = false;
            this.m_listViewVersion.View = System.Windows.Forms.View.Details;
            // 
            // m_columnHeaderName
            // 
            this.m_columnHeaderName.Text = "Name";
            this.m_columnHeaderName.Width = 164;
            // 
            // m_columnHeaderVersion
            // 
            this.m_columnHeaderVersion.Text = "Version";
            this.m_columnHeaderVersion.Width = 150;
            // 
            // m_tabPageSystem
            // 
            this.m_tabPageSystem.BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
            this.m_tabPageSystem.Controls.Add(this.m_listViewSystem);
            this.m_tabPageSystem.Location = new System.Drawing.Point(4, 25);
            this.m_tabPageSystem.Name = "m_tabPageSystem";
            this.m_tabPageSystem.Size = new System.Drawing.Size(192, 71);
            this.m_tabPageSystem.TabIndex = 3;
            this.m_tabPageSystem.Text = "System";
            // 
            // m_tabPageLicense
            // 
            this.m_tabPageLicense.BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
            this.m_tabPageLicense.Controls.Add(this.m_richTextBoxLicense);
            this.m_tabPageLicense.Location = new System.Drawing.Point(4, 25);
            this.m_tabPageLicense.Name = "m_tabPageLicense";
            this.m_tabPageLicense.Size = new System.Drawing.Size(192, 71);
            this.m_tabPageLicense.TabIndex = 3;
            this.m_tabPageLicense.Text = "License";
            // 
            // m_richTextBoxLicense
            // 
            this.m_richTextBoxLicense.Dock = DockStyle.Fill;
            this.m_richTextBoxLicense.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_richTextBoxLicense.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_richTextBoxLicense.Location = new Point(0, 0);
            this.m_richTextBoxLicense.Name = "m_richTextBoxLicense";
            this.m_richTextBoxLicense.ReadOnly = true;
            this.m_richTextBoxLicense.BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
            // 
            // m_listViewSystem
            // 
            this.m_listViewSystem.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_listViewSystem.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_columnHeaderSystemName,
            this.m_columnHeaderSystemValue});
            this.m_listViewSystem.FullRowSelect = true;
            this.m_listViewSystem.Location = new System.Drawing.Point(8, 8);
            this.m_listViewSystem.Name = "m_listViewSystem";
            this.m_listViewSystem.Size = new System.Drawing.Size(181, 60);
            this.m_listViewSystem.Dock = DockStyle.Fill;
            this.m_listViewSystem.TabIndex = 0;
            this.m_listViewSystem.UseCompatibleStateImageBehavior = false;
            this.m_listViewSystem.View = System.Windows.Forms.View.Details;
            this.m_listViewSystem.DoubleClick += new System.EventHandler(this.m_listViewSystem_DoubleClick);
            // 
            // m_columnHeaderSystemName
            // 
            this.m_columnHeaderSystemName.Text = "Name";
            this.m_columnHeaderSystemName.Width = 290;
            // 
            // m_columnHeaderSystemValue
            // 
            this.m_columnHeaderSystemValue.Text = "Value";
            // 
            // InfoDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(474, 260);
            this.Controls.Add(this.m_labelDevelInfo);
            this.Controls.Add(this.m_pictureBox);
            this.Controls.Add(this.m_tabControl);
            this.Controls.Add(this.m_labelMain);
            this.Controls.Add(this.m_labelVersionInfo);
            this.Controls.Add(this.m_buttonClose);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "InfoDialog";
            this.Text = "About";
            this.Load += new System.EventHandler(this.InfoDialog_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.InfoDialog_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.InfoDialog_KeyUp);
            this.ResizeEnd += new System.EventHandler(this.InfoDialog_ResizeEnd);
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            this.m_tabControl.ResumeLayout(false);
            this.m_tabPageAbout.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxLogo)).EndInit();
            this.m_tabPageVersion.ResumeLayout(false);
            this.m_tabPageSystem.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// Adds a gray "Application" heading with an empty value, then three DLL rows whose version
		/// comes from GetFileVersionInfo (empty if the file is missing). After that it adds a gray
		/// "Video SDK" heading and one row per usable line of the versions text file. Any exception
		/// while opening or reading that file is swallowed, and rows added before it stay.
		/// </summary>
		private void InitVersionList()
		{
			ListViewItem item = new ListViewItem(tr("Application"));
			item.BackColor = Design.IxdalinColors.IxdalinGray5;
			item.SubItems.Add("");
            m_listViewVersion.Items.Add(item);

			item = new ListViewItem(tr("RCP+ SDK"));
            item.SubItems.Add(GetFileVersionInfo(Config.GetBinDirectory() + @"\rcpp4x64.dll"));
            m_listViewVersion.Items.Add(item);

			item = new ListViewItem(tr("SymbolSDK"));
            item.SubItems.Add(GetFileVersionInfo(Config.GetBinDirectory() + @"\SymbolSDK.dll"));
            m_listViewVersion.Items.Add(item);

			// Kept in a variable so that entries parsed from the versions file that equal this
			// translated caption can be skipped.
			string strPluginEntry = tr("VCA Plugins");
			item = new ListViewItem(strPluginEntry);
            item.SubItems.Add(GetFileVersionInfo(GetVCAPluginPath() + @"\plugin_display.dll"));
            m_listViewVersion.Items.Add(item);

			// read the SDK version file
			try
			{
				// The "Video SDK" heading is added only after the file opened, so a missing file
				// leaves no heading.
				using (TextReader reader = File.OpenText(Config.GetBinDirectory() + @"\Ixdalin.VideoSDK5.Core\VideoSDK-Versions.txt"))
				{
					item = new ListViewItem(tr("Video SDK"));
					item.BackColor = Design.IxdalinColors.IxdalinGray5;
					item.SubItems.Add("");
					m_listViewVersion.Items.Add(item);

					string strLine = reader.ReadLine();
					while (strLine != null)
					{
						// Splits on spaces and drops empty tokens, e.g. "Foo  Bar 1.2.3" gives
						// ["Foo", "Bar", "1.2.3"].
						string[] strArr = strLine.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
						// Skips blank lines, lines whose first token starts with "-" and lines
						// starting with "Module".
						if (strArr.Length != 0 && !strArr[0].StartsWith("-") && !strArr[0].StartsWith("Module"))
						{
							string strEntry = "";
							string strVersion = "";
							// "VideoSDK-5.1" yields entry "VideoSDK" and version "5.1", because
							// Substring(9) cuts off the nine characters of "VideoSDK-".
							if (strArr[0].StartsWith("VideoSDK-"))
							{
								strEntry = "VideoSDK";
								strVersion = strArr[0].Substring(9);
							}
							else
							{
								// Joins every token but the last with single spaces as the name
								// and takes the last token as the version: ["Foo", "Bar", "1.2.3"]
								// gives "Foo Bar" and "1.2.3". A one-token line yields an empty
								// name, which the following check drops. That check also drops
								// "VCA Plugins" in either its translated or its plain form, so
								// that row is not added twice.
								for (int i = 0; i < strArr.Length - 1; ++i)
								{
									if (strEntry.Length > 0) strEntry += " ";
									strEntry += strArr[i];
								}
								strVersion = strArr[strArr.Length - 1];
							}

							// skip two entries because already inserted
							if (strEntry.Length > 0 && strEntry.CompareTo(strPluginEntry) != 0 && strEntry.CompareTo("VCA Plugins") != 0)
							{
								item = new ListViewItem(strEntry);
								item.SubItems.Add(strVersion);
								m_listViewVersion.Items.Add(item);
							}
						}

						strLine = reader.ReadLine();
					}

					reader.Close();
				}
			}
			catch
			{
			}
		}

        /// <summary>
        /// Adds rows under the gray headings "General" and "Path". Headings have no value subitem.
        /// Value rows are tagged as Path or File.
        /// </summary>
        private void InitSystemList()
        {
            ListViewItem item = new ListViewItem(tr("General"));
            item.BackColor = Design.IxdalinColors.IxdalinGray5;
            m_listViewSystem.Items.Add(item);

            item = new ListViewItem(tr("Current input language"));
            // Shows the layout name of the current input language.
            item.SubItems.Add(System.Windows.Forms.Application.CurrentInputLanguage.LayoutName);
            m_listViewSystem.Items.Add(item);

            item = new ListViewItem(tr("Path"));
			item.BackColor = Design.IxdalinColors.IxdalinGray5;
            m_listViewSystem.Items.Add(item);

            item = new ListViewItem(tr("Working folder"));
            item.SubItems.Add(Config.GetAppRootDirectory());
            item.Tag = ValueType.Path;
            m_listViewSystem.Items.Add(item);

            item = new ListViewItem(tr("Executable"));
            item.SubItems.Add(Config.GetBinPath());
            item.Tag = ValueType.Path;
            m_listViewSystem.Items.Add(item);

            item = new ListViewItem(tr("AppData tmp folder"));
            item.SubItems.Add(ConfigXmlTools.GetTempPath());
            item.Tag = ValueType.Path;
            m_listViewSystem.Items.Add(item);

            item = new ListViewItem(tr("Documents tmp folder"));
            item.SubItems.Add(Config.GetTmpPath());
            item.Tag = ValueType.Path;
            m_listViewSystem.Items.Add(item);


            item = new ListViewItem(tr("Device database"));
            // The value depends on the root system config. If there is none, or its database is
            // not open, the value is empty. A File database shows its ID and is tagged File, a
            // Server database shows its ID without a tag, and a CBS database shows a translated
            // portal name. Any other type adds no value subitem.
            SystemConfig.ISystemConfig sc = SystemConfigCollection.RootSystemConfig;
            if (sc != null)
            {
                if (sc.IsDBOpen)
                {
                    switch (sc.Type)
                    {
                        case SCDBType.File:
                            item.SubItems.Add(sc.ID);
                            item.Tag = ValueType.File;
                            break;
                        case SCDBType.Server:
                            item.SubItems.Add(sc.ID);
                            break;
                        case SCDBType.CBS:
                            item.SubItems.Add(tr("Ixdalin Remote Portal"));
                            break;
                    }
                }
                else
                {
                    item.SubItems.Add("");
                }
            }
            else
            {
                item.SubItems.Add("");
            }

            m_listViewSystem.Items.Add(item);

            item = new ListViewItem(tr("Configuration file"));
            item.SubItems.Add(Config.AppConfigPath);
            item.Tag = ValueType.File;
            m_listViewSystem.Items.Add(item);

            item = new ListViewItem(tr("Device configuration folder"));
            item.SubItems.Add(Config.GetDeviceConfigPath());
            item.Tag = ValueType.Path;
            m_listViewSystem.Items.Add(item);

            item = new ListViewItem(tr("System configuration folder"));
            item.SubItems.Add(Config.GetSystemConfigPath());
            item.Tag = ValueType.Path;
            m_listViewSystem.Items.Add(item);

            item = new ListViewItem(tr("Configuration repository folder"));
            item.SubItems.Add(Config.ConfigurationRepositoryPath);
            item.Tag = ValueType.Path;
            m_listViewSystem.Items.Add(item);

			// Log folders

			item = new ListViewItem(tr("Application log file"));
			item.SubItems.Add(Util.Logger.Path);
			item.Tag = ValueType.File;
			m_listViewSystem.Items.Add(item);

			item = new ListViewItem(tr("CBS licensing folder"));
			item.SubItems.Add(CBSLicensing.CBSLicensingPath);
			item.Tag = ValueType.Path;
			m_listViewSystem.Items.Add(item);

			item = new ListViewItem(tr("Export folder"));
			item.SubItems.Add(Config.GetExportDatabasePath());
			item.Tag = ValueType.Path;
			m_listViewSystem.Items.Add(item);
            // Checked once, when the dialog is built; toggling expert mode later does not add or
            // remove this row in an open dialog.
            if (Settings.Settings.ExpertMode)
            {
                item = new ListViewItem(tr("Telemetry logging folder"));
                item.SubItems.Add(Config.GetTelemetryPath());
                item.Tag = ValueType.Path;
                m_listViewSystem.Items.Add(item);
            }


            item = new ListViewItem(tr("RCP+ logging folder"));
			item.SubItems.Add(Config.GetLogRcppPath(Config.App.ConfigManager));
			item.Tag = ValueType.Path;
			m_listViewSystem.Items.Add(item);

			item = new ListViewItem(tr("ONVIF logging folder"));
			item.SubItems.Add(Config.GetLogOnvifPath());
			item.Tag = ValueType.Path;
			m_listViewSystem.Items.Add(item);

			item = new ListViewItem(tr("HTTP logging folder"));
			item.SubItems.Add(Config.GetLogHttpPath());
			item.Tag = ValueType.Path;
			m_listViewSystem.Items.Add(item);

			item = new ListViewItem(tr("Discovery logging folder"));
			item.SubItems.Add(Config.GetLogDiscoveryPath());
			item.Tag = ValueType.Path;
			m_listViewSystem.Items.Add(item);

			// The translation folder row appears only when a translation database is loaded.
			if (Translator.IsDatabaseLoaded)
			{
				item = new ListViewItem(tr("Translation database folder"));
				item.SubItems.Add(Translator.TranslationDatabasePath);
				item.Tag = ValueType.Path;
				m_listViewSystem.Items.Add(item);
			}

			// licenses

			item = new ListViewItem(tr("Open source licenses"));
			// ".txt" is not among the extensions the double-click handler trims, so
			// double-clicking passes this file path itself to Process.Start.
			item.SubItems.Add(Config.GetAppRootDirectory() + @"\doc\open_source_licenses.txt");
			item.Tag = ValueType.Path;
			m_listViewSystem.Items.Add(item);

			item = new ListViewItem(tr("Open source licenses Video SDK"));
			item.SubItems.Add(Config.GetAppRootDirectory() + @"\doc\LICENSE.txt");
			item.Tag = ValueType.Path;
			m_listViewSystem.Items.Add(item);

        }

        /// <summary>
        /// Returns the path of the VCA plugins
        /// </summary>
        /// <returns></returns>
        private string GetVCAPluginPath()
        {
            // Resolves the plugin folder in this order: the HKCU VCA key's VcaPluginPathOverride,
            // then the same value under each of the two HKLM VideoSDK keys, then the folder under
            // the bin directory. A missing or empty value moves on to the next source. A registry
            // exception also ends the search and leads to the default.
            string vcaPluginPath = "";
            try
            {
                // 1) user defined override of VCA plugin path
                // Key1: HKCU/SOFTWARE/Ixdalin/VCA/VcaPluginPathOverride 
                // Value: user dependend
                RegistryKey vcaBaseKeyCU = Registry.CurrentUser.OpenSubKey(
                    "Software\\Ixdalin\\VCA", false);
                if (vcaBaseKeyCU != null)
                {

                    // read registry Values
                    object vcaPluginOverridePathObj = vcaBaseKeyCU.GetValue("VcaPluginPathOverride");
                    if (vcaPluginOverridePathObj != null)
                    {
                        vcaPluginPath = vcaPluginOverridePathObj.ToString();
                    }
                    vcaBaseKeyCU.Close();
                }

                // 2) application user independend override of VCA plugin path
                // Key1: HKLM/SOFTWARE/Ixdalin/VideoSDK/VcaPluginPathOverride or HKLM/SOFTWARE/Ixdalin/VideoSDK5/VcaPluginPathOverride
                // Value: user dependend
                string[] vcaRegernaerungsPointOverrideRegistryPath = { "Software\\Ixdalin\\VideoSDK", "Software\\Ixdalin\\VideoSDK5"};
                foreach (var registryPath in vcaRegernaerungsPointOverrideRegistryPath)
                {
                    // Stops at the first source that gave a non-empty value, so HKCU beats HKLM
                    // and the first HKLM key beats the second.
                    if (vcaPluginPath != "")
                    {
                        break;
                    }
                    RegistryKey vcaBaseKeyLM = Registry.LocalMachine.OpenSubKey(registryPath, false
                       );
                    if (vcaBaseKeyLM != null)
                    {
                        object vcaPluginPathOverrideObj = vcaBaseKeyLM.GetValue("VcaPluginPathOverride");
                        if (vcaPluginPathOverrideObj != null)
                        {
                            vcaPluginPath = vcaPluginPathOverrideObj.ToString();
                        }
                        vcaBaseKeyLM.Close();
                    }
                }
            }
            catch (Exception)
            {
                
            }
            

            // 3) default application user independend VCA plugin path
            if (vcaPluginPath == "")
            {
                vcaPluginPath = Config.GetBinDirectory() + @"\Ixdalin.VideoSDK5.Core\vca_plugins";
            }

            return vcaPluginPath;
        }

        /// <summary>
        /// Expert mode dialog
        /// </summary>
        private void ShowExpertModeDialog()
        {
            // The checkbox starts at the current mode. Cancelling leaves the setting unchanged. OK
            // stores the checked state through SetExpertMode and broadcasts the resulting value.
            CheckBoxDialog cd = new CheckBoxDialog(Settings.Settings.ExpertMode, "Expert mode", "Expert mode settings");
            if (cd.ShowDialog() != DialogResult.OK)
            {
                cd.Dispose();
                return;
            }
            Settings.Settings.SetExpertMode(cd.Checked);
            cd.Dispose();
            Settings.Settings.SendMessage("/config/ConfigManager/ExpertMode", Settings.Settings.ExpertMode, null);
        }

        /// <summary>
        /// Loads the assembly from the file and formats a version from its full name; any load
        /// failure returns an empty string.
        /// </summary>
        private string GetAssemblyVersion(string file)
        {
            try
            {
                System.Reflection.Assembly a = System.Reflection.Assembly.LoadFile(file);
                if (a != null)
                {
                    return Ut.GetAssemblyVersion(a.FullName);
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Returns an empty string when the file does not exist, when building the FileInfo throws,
        /// or when reading the version resource throws. Otherwise it returns the resource's
        /// FileVersion.
        /// </summary>
        private string GetFileVersionInfo(string path)
        {
            try
            {
                FileInfo fi = new FileInfo(path);
                if (!fi.Exists)
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }

            FileVersionInfo fvi = null;
            try
            {
                fvi = FileVersionInfo.GetVersionInfo(path);
            }
            catch
            {
                return "";
            }

            if (fvi != null)
            {
                return fvi.FileVersion;
            }
            return "";
        }

        private void AlignSystemList()
        {
            // The Name column keeps 290 px, and the Value column takes the remaining width less 24
            // px, with 60 px as the minimum. A list 400 px wide gives 400 - 290 - 24 = 86; a list
            // 352 px wide is not above 374, so the column stays at 60.
            int w1 = 290;
            int w2 = 60;
            if (m_listViewSystem.Width > w1 + w2 + 24) w2 = m_listViewSystem.Width - w1 - 24;
            m_columnHeaderSystemValue.Width = w2;
        }

        private void InfoDialog_Load(object sender, EventArgs e)
        {
            AlignSystemList();
            // Replaces whatever callback CheckUpdate.result held. The IsDisposed check skips
            // results that arrive after the dialog has closed. Statuses other than the two handled
            // leave the label blank.
            CheckUpdate.result = status =>
            {
                if (this.IsDisposed)
                {
                    return;
                }

                switch (status)
                {
                    case CheckUpdateStatus.UpdateAvailable:
                        m_labelVersionInfo.Text = tr("Configuration Manager update available.");
                        break;
                    case CheckUpdateStatus.UpToDate:
                        m_labelVersionInfo.Text = tr("Configuration Manager is up to date.");
                        break;
                }
            };
            // Starts an immediate check that shows no dialog of its own; the result reaches the
            // user only through the label.
            CheckUpdate.Check(CheckUpdate.CheckTimeEn.Now, CheckUpdate.ShowDialogEn.None);

        }

        private void InfoDialog_ResizeEnd(object sender, EventArgs e)
        {
            // A size below 474 x 240 snaps to 478 x 240. For example, dragging to 450 x 300 ends
            // at 478 x 240, so the larger height is lost too.
            if (ClientSize.Width < 474 || ClientSize.Height < 240 )
            {
                ClientSize = new Size(478, 240);
            }
            AlignSystemList();
        }

        private void InfoDialog_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set, so Escape reaches the form even when a child control has focus.
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        private void InfoDialog_KeyUp(object sender, KeyEventArgs e)
        {
            // Each key-up over the picture appends to the keyword, and the encrypted keyword is
            // compared first with the shared persistent hash and then with the runtime hash. A
            // match clears the keyword and runs the matching branch.
            if (m_mouseOverPictureBox)
            {
                m_hiddenKeyword += e.KeyCode.ToString().ToLower();
                byte[] bPwd = Cryptography.Encrypt(m_hiddenKeyword);

				bool bMatch = false;
                if (bMatch || Cryptography.Match(CommonDefs.bExpertModeHash, bPwd))
                {
                    // persistent setting to UserSettings.xml
                    m_hiddenKeyword = "";
                    ShowExpertModeDialog();
                }
                else if (Cryptography.Match(bExpertModeRuntimeHash, bPwd))
                {
                    // non-persistent setting (not stored to UserSettings.xml)
                    m_hiddenKeyword = "";
                    // Flips the current expert mode for this session only and broadcasts the new
                    // value on the same path as the persistent route.
                    Settings.Settings.SetExpertModeForRuntime(!Settings.Settings.ExpertMode);
                    Settings.Settings.SendMessage("/config/ConfigManager/ExpertMode", Settings.Settings.ExpertMode, null);
                }
            }
        }

        private void m_pictureBox_MouseEnter(object sender, EventArgs e)
        {
            m_mouseOverPictureBox = true;
        }

        private void m_pictureBox_MouseLeave(object sender, EventArgs e)
        {
            m_mouseOverPictureBox = false;
        }

        private void m_richTextBoxTabPageAbout_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            try
            {
                // Hands the clicked link text to the shell; any failure is ignored.
                Process.Start(e.LinkText);
            }
            catch
            {
            }
        }

        private void m_listViewSystem_DoubleClick(object sender, EventArgs e)
        {
            // Needs exactly one selected row with a non-empty value. Heading rows have only one
            // subitem and return at the next check.
            if (m_listViewSystem.SelectedItems.Count != 1) return;
            if (m_listViewSystem.SelectedItems[0].SubItems.Count < 2) return;
            if (m_listViewSystem.SelectedItems[0].SubItems[1].Text.Length == 0) return;

            string value = m_listViewSystem.SelectedItems[0].SubItems[1].Text;
            // File values with these extensions are cut back to their folder, e.g.
            // "C:\App\bin\app.exe" becomes "C:\App\bin". A value without a backslash makes
            // Substring throw, and the handler returns.
            if (value.EndsWith(".xml") || value.EndsWith(".exe") || value.EndsWith(".EXE") || value.EndsWith(".dll") || value.EndsWith(".lic"))
            {
                try
                {
                    value = value.Substring(0, value.LastIndexOf(@"\"));
                }
                catch
                {
                    return;
                }
            }

            try
            {
                // Opens the folder or file with its shell association; failures are ignored.
                Process.Start(value);
            }
            catch
            {
            }
        }

        private void m_tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Matches the tab by its control Name, so renaming m_tabPageSystem in the designer
            // code would stop the realignment.
            string tabName = m_tabControl.SelectedTab.Name;
            if (tabName == "m_tabPageSystem")
            {
                AlignSystemList();
            }
        }
	}
}

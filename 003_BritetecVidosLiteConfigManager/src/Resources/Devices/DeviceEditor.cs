/*
 * A modal dialog that collects a device URL and a device type, then hands them to a
 * caller-supplied CreateAction. The constructor builds a two-level tree from
 * DeviceTypes.DeviceTypeInfo: group label, then variant label, then DeviceType. The group combo
 * lists three fixed entries followed by the remaining groups in sorted order. Picking a group
 * refills the variant combo through SetTypeList, and picking a variant rewrites the URL scheme
 * through SetCurrentType and SetPrefixInURL. Every edit of the URL text is re-validated to enable
 * or disable OK. m_init suppresses the combo handlers while the code itself fills and selects
 * items.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections;
using System.Security;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;

using Britetec;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;
using TextBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox;
using CheckBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.CheckBox;
using Label = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Label;


namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
	/// <summary>
	/// The device editor dialog.
	/// </summary>
	public class DeviceEditor : System.Windows.Forms.Form
	{
		#region Private Fields
		/// <summary>
		/// When true, OK leaves the dialog open and the status label visible;
		/// OnCreateDeviceFinished closes the dialog on success or shows the error.
		/// </summary>
		private bool m_watchCreationStatus;
		/// <summary>
		/// Starts true so selections made during construction do not reach the combo handlers;
		/// SetTypeList raises it again while it refills the variant list.
		/// </summary>
		private bool m_init = true;

		/// <summary>
		/// Maps a translated group label to its variants (translated variant label to DeviceType);
		/// filled once in the constructor and read by SetTypeList.
		/// </summary>
		private Dictionary<string, Dictionary<string, DeviceType>> m_typeTree   = new Dictionary<string, Dictionary<string, DeviceType>>();
		/// <summary>
		/// -1 makes InitializeComponent fall back to the width WinUtil reports for "30chars".
		/// </summary>
		private int m_prefWidth = -1;

		private DropDownList m_comboBoxGroup;
		private Button m_buttonOK;
		private Button m_buttonCancel;
		private TextBox m_textBoxURL;
		private CheckBox m_chkboxVRM;
		private DropDownList m_comboBoxType;
		private Label m_labelStatus;
		private Panel m_buttonsPanel;
		private TableLayoutPanel m_tableLayoutPanel;
		private System.ComponentModel.Container components;
		#endregion

		#region Public Fields
		/// <summary>
		/// Backed by m_url, which OnTextChanged and the OK handler re-parse from the text box and
		/// which SetPrefixInURL and RemovePrefix replace with new Url objects.
		/// </summary>
		public Britetec.VidosLite.ConfigManager.RcppTools.Url URL
		{
			get { return m_url; }
			set { m_url = value; }
		}
		private Britetec.VidosLite.ConfigManager.RcppTools.Url	m_url   = new Britetec.VidosLite.ConfigManager.RcppTools.Url("");


		public DeviceType DeviceType
		{
			// Reads the Tag of the selected variant; an empty variant list yields
			// DeviceType.Unknown.
			get {
				ComboBoxItem cbitem = (ComboBoxItem) m_comboBoxType.SelectedItem;

				if (cbitem == null)
					return DeviceType.Unknown;

				return (DeviceType) cbitem.Tag;
			}
			set {
				// Looks the type up by its translated display name in the current variant list
				// only; when nothing matches, neither the selection nor the URL changes.
				int index = m_comboBoxType.FindString(this.tr(DeviceTypes.GetTypeString(value)));
				if (index >= 0)
				{
					m_comboBoxType.SelectedIndex = index;
					SetCurrentType();
				}
			}
		}

		/// <summary>
		/// Invoked with null by the OK handler once URL, protocol and DeviceType have been
		/// finalized.
		/// </summary>
		public Action<Object> CreateAction;
		private string tr(string text)
		{
			return Translator.Translate("DeviceEditor", text);
		}

		/// <summary>
		/// The checkbox starts checked, so this is true even when showRecordingFlag hid it.
		/// </summary>
		public bool ManagedbyVRM
		{
			get { return m_chkboxVRM.Checked; }
		}
		#endregion


		#region ctor
		/// <summary>
		/// showRecordingFlag shows the VRM checkbox and narrows the type list to recording-related
		/// entries; watchCreationStatus keeps the dialog open after OK until OnCreateDeviceFinished
		/// reports back.
		/// </summary>
		public DeviceEditor(bool showRecordingFlag, bool watchCreationStatus=false )
		{
			InitializeComponent();

			
			this.Icon   = IconManager.CmIcon;
			this.Text   = tr("Device Editor");

			m_textBoxURL.Label          = tr("URL");
			m_comboBoxGroup.Label       =  tr("Device family");
			m_comboBoxType.Label        = tr("Variant");
			m_buttonOK.Text             = tr("OK");
			m_buttonCancel.Text         = tr("Cancel");

			this.BackColor = ColorScheme.DialogBackgroundColor;

			if (showRecordingFlag)
			{
                m_chkboxVRM.Label = tr("Recording");
				m_chkboxVRM.Text  = tr("Managed by VRM");
			}
			else
				m_chkboxVRM.Visible = false;

			m_watchCreationStatus = watchCreationStatus;

			if (m_watchCreationStatus == false)
				m_labelStatus.Visible = false;


			IxdalinDialog.SetStartPosition(this);

			// The handlers are attached before the URL is prefilled, so the prefill already runs
			// OnTextChanged and sets the initial OK state.
			m_textBoxURL.TextChanged    += OnTextChanged;
			m_textBoxURL.PreviewKeyDown += M_textBoxURL_PreviewKeyDown;

			m_textBoxURL.Text           = CMSecurity.DefaultProtocol + "://";
			m_textBoxURL.SelectionStart = m_textBoxURL.Text.Length;
			m_textBoxURL.SelectionLength = 0;

			// Each fixed entry becomes its own group holding a single variant, so the variant
			// combo is hidden while one of them is chosen.
			string[] topEntries = { tr("<Auto detect>"),
				                        tr(DeviceTypes.GetDeviceTypeInfo( DeviceType.Generic ).Name),
				                        tr(DeviceTypes.GetDeviceTypeInfo(DeviceType.GenericGartevo ).Name) };



			// Duplicates are detected by untranslated name, so the first enum entry with a given
			// name wins.
			HashSet<string> seenTypeNames = new HashSet<string>();
			Dictionary<string, Dictionary<string, DeviceType>> catTree = new Dictionary<string, Dictionary<string, DeviceType>>();

			foreach (KeyValuePair<DeviceType, DeviceTypeInfo> kvp in DeviceTypes.DeviceTypeInfo)
			{
                if (kvp.Key == DeviceType.Generic) // covered by a top entry
                    continue;

                if (kvp.Key == (DeviceType.GenericGartevo))// covered by a top entry
                    continue;

                if (kvp.Key == (DeviceType.Unknown)) 
                    continue;

                if (kvp.Key == (DeviceType.VRMVideoSecurityClient)) 
                    continue;


                if (seenTypeNames.Contains(kvp.Value.Name))
					continue;

				seenTypeNames.Add(kvp.Value.Name);
				
				string name             = this.tr(kvp.Value.Name);
				string cat              = "";

				// The group is the text before the first space, e.g. "VIP X1600" gives "VIP"; a
				// name without a space, or starting with one (index 0), becomes its own group.
				int    spaceIndex       = name.IndexOf(' ');
				if (   spaceIndex > 0 )
					 cat = name.Substring(0, spaceIndex);
				else
					 cat = name;


				if (showRecordingFlag)
				{
					// In recording mode these manager types are added before the camera,
					// GenericVRM, Cfp and server exclusions below can drop them.
					if (   kvp.Key == DeviceType.GartevoManager 
                        || kvp.Key == DeviceType.UnifiedSetupGartevoManager 
                        || kvp.Key == DeviceType.MultiVRMManager 
                        || kvp.Key == DeviceType.Vms5000Manager 
                        )

                      {
						    AddTypeTreeItem(catTree, cat, name, kvp.Key);
						    continue;
					    }

					// Outside the VIP X family, camera devices are not offered when recording is
					// shown.
					if (   kvp.Value.IsVipXFamily() == false 
                        && kvp.Value.FeatureSet.HasFlag(DeviceFeature.Camera) 
                       )
					    continue;

                    if (kvp.Key == DeviceType.GenericVRM) continue;
                    if (kvp.Key == DeviceType.Cfp) 
                        continue;

                }

				// These server types are never offered; the OK handler maps them to GARTEVO
				// anyway.
				if (	kvp.Key == DeviceType.VMS5000
					 || kvp.Key == DeviceType.GARTEVO_MOBILE_SERVER
                     || kvp.Key == DeviceType.MEDIA_CLIENT
                     || kvp.Key == DeviceType.GARTEVO_CENTRAL_SERVER
                     )
					continue;

				AddTypeTreeItem(catTree, cat, name, kvp.Key);
	
			}

			Dictionary<string, DeviceType> otherCatSubTree = new Dictionary<string, DeviceType>();


			// move sub trees with few leaves into tree "other"
			foreach (KeyValuePair<string, Dictionary<string, DeviceType>> catTreeEntry in catTree )
			{
				// Groups with fewer than five variants are merged, e.g. a group of four variants
				// ends up under "<Other>".
				if (catTreeEntry.Value.Count >= 5)
					 m_typeTree.Add(catTreeEntry.Key, catTreeEntry.Value);
				else
				   foreach (KeyValuePair<string, DeviceType> item in catTreeEntry.Value)
					  otherCatSubTree.Add(item.Key, item.Value);
				
			}
			// "<Other>" is always added, even when empty; SetTypeList then hides the variant combo
			// for it.
			m_typeTree.Add("<" + this.tr("Other") + ">", otherCatSubTree);




			// The fixed entries are added after the merge step, so they are never folded into
			// "<Other>".
			AddTypeTreeItem(m_typeTree, topEntries[0], topEntries[0], DeviceType.Unknown);
			AddTypeTreeItem(m_typeTree, topEntries[1], topEntries[1], DeviceType.Generic);
			AddTypeTreeItem(m_typeTree, topEntries[2], topEntries[2], DeviceType.GenericGartevo);

			HashSet<string> topEntriesSet = new HashSet<string>();

			foreach (string topItem in topEntries)
			{
				m_comboBoxGroup.Items.Add(topItem);
				topEntriesSet.Add(topItem);
			}

			// The SortedList orders the remaining group labels alphabetically, so the group combo
			// shows the fixed entries first and then the sorted groups.
			SortedList<string, string> treeCatEntrySorted = new SortedList<string, string>();

			foreach (string treeCatKey in m_typeTree.Keys)
			{
				if (topEntriesSet.Contains(treeCatKey))
					continue; // do not doublett the top entries

				treeCatEntrySorted.Add(treeCatKey, treeCatKey);

			}


			foreach (string treeCatKey in treeCatEntrySorted.Keys)
			{
				m_comboBoxGroup.Items.Add(treeCatKey);
			}


			// m_init is still true here, so the handler is skipped and SetTypeList is called
			// explicitly, starting on "<Auto detect>" (DeviceType.Unknown).
			m_comboBoxGroup.SelectedIndex = 0;

			SetTypeList();
			m_init = false;
		}
		#endregion

		private void M_textBoxURL_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			// Return submits only while OK is enabled, i.e. while OnTextChanged found no error.
			if (e.KeyCode == Keys.Return && m_buttonOK.Enabled)
				m_buttonOK_Click(this, new EventArgs());
		}


		#region Dispose
		/// <summary>
		/// Releases all resources used by this control.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceEditor));
            m_comboBoxGroup = new DropDownList();
            m_buttonOK = new Button();
            m_buttonCancel = new Button();
            m_textBoxURL = new TextBox(TextBox.TextStyle.WarningRect);
            m_chkboxVRM = new CheckBox();
            m_comboBoxType = new DropDownList();
            m_labelStatus = new Label();
            m_buttonsPanel = new Panel();
            m_tableLayoutPanel = new TableLayoutPanel();
            double wchars = 0;
            WinUtil.TryGetSizeDouble("30chars", out wchars);
            int wMax = (m_prefWidth != -1 ? m_prefWidth : (int)wchars);
            m_buttonsPanel.SuspendLayout();
            m_tableLayoutPanel.SuspendLayout();
            SuspendLayout();
            // 
            // m_buttonsPanel
            // 

            m_buttonsPanel.Name = "m_buttonsPanel";
            m_buttonsPanel.Size = new Size(wMax, WinUtil.REM_3_0);
            m_buttonsPanel.TabIndex = 5;
            m_buttonsPanel.Margin = new Padding(WinUtil.REM_0_25, WinUtil.REM_1, WinUtil.REM_0_25, 0);
            // 
            // m_buttonCancel
            // 

            m_buttonCancel.Name = "m_buttonCancel";
            m_buttonCancel.TabIndex = 5;
            m_buttonCancel.Width = (wMax - WinUtil.REM_0_5)/2;
            m_buttonCancel.Location = new Point(m_buttonsPanel.Width - m_buttonCancel.Width, 0);
            m_buttonCancel.Padding = new Padding(0);
            m_buttonCancel.DialogResult = DialogResult.Cancel;
            // 
            // m_buttonOK
            // 

            m_buttonOK.Name = "m_buttonOK";
            m_buttonOK.TabIndex = 5;
            m_buttonOK.Width = (wMax - WinUtil.REM_0_5)/2;
            m_buttonOK.Padding = new Padding(0);
            m_buttonOK.Location = new Point(0, 0);
            m_buttonOK.Click += m_buttonOK_Click;
            m_buttonOK.Enabled = false;
            m_buttonsPanel.Controls.Add(m_buttonCancel);
            m_buttonsPanel.Controls.Add(m_buttonOK);
            // 
            // m_textBoxUser
            // 
            m_textBoxURL.Name = "m_textBoxUser";
            m_textBoxURL.TabIndex = 1;
            m_textBoxURL.Label = "URL";
            m_textBoxURL.Width = wMax;
            m_comboBoxGroup.Name = "m_comboBoxGroup";
            m_comboBoxGroup.TabIndex = 2;
            m_comboBoxGroup.Label = "Group";
            m_comboBoxGroup.Width = wMax;
            m_comboBoxGroup.SelectedIndexChanged += m_comboBoxGroup_SelectedIndexChanged;
            // 
            // m_chkboxVRM
            // 
            m_chkboxVRM.AutoSize = true;
            m_chkboxVRM.Checked = true;
            m_chkboxVRM.CheckState = CheckState.Checked;
            m_chkboxVRM.Location = new Point(149, 83);
            m_chkboxVRM.Name = "m_chkboxVRM";
            m_chkboxVRM.Size = new Size(112, 17);
            m_chkboxVRM.TabIndex = 3;
            m_chkboxVRM.Text = "Managed by VRM";
            m_chkboxVRM.UseVisualStyleBackColor = true;
            
            // 
            // m_comboBoxType
            // 

            m_comboBoxType.Name = "m_comboBoxType";
            m_comboBoxType.TabIndex = 3;
            m_comboBoxType.Label =  "URL";
            m_comboBoxType.Width = wMax;
            m_comboBoxType.FormattingEnabled = true;
            m_comboBoxType.SelectedIndexChanged += m_comboBoxType_SelectedIndexChanged;
            //
            // m_labelStatus
            //

            m_labelStatus.Dock = DockStyle.Top;
            m_labelStatus.Location = new Point(146, 108);
            m_labelStatus.Margin = new Padding(0, 5, 0, 0);
            m_labelStatus.Name = "m_labelStatus";
            m_labelStatus.Size = new Size(287, 40);
            m_labelStatus.TabIndex = 12;
            m_labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // m_tableLayoutPanel
            //
            m_tableLayoutPanel.AutoSize = true;
            m_tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_tableLayoutPanel.ColumnCount = 1;
            m_tableLayoutPanel.RowCount = 6;
            m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

            m_tableLayoutPanel.Controls.Add(m_textBoxURL, 0, 0);
            m_tableLayoutPanel.Controls.Add(m_comboBoxGroup, 0, 1);
            m_tableLayoutPanel.Controls.Add(m_comboBoxType, 0, 2);
            m_tableLayoutPanel.Controls.Add(m_chkboxVRM, 0, 3);
            m_tableLayoutPanel.Controls.Add(m_labelStatus, 0, 4);
            m_tableLayoutPanel.Controls.Add(m_buttonsPanel, 0, 5);
           
            m_tableLayoutPanel.Location = new Point(0, 0);
            m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            m_tableLayoutPanel.Size = new Size(wMax + WinUtil.REM_1, 199);
            m_tableLayoutPanel.TabIndex = 2;
            m_tableLayoutPanel.Padding = new Padding(WinUtil.REM_0_5);
            m_tableLayoutPanel.TabStop = true;
            // 
            // DeviceEditor
            // 
            AcceptButton = m_buttonOK;
            AutoScaleDimensions = new SizeF(m_tableLayoutPanel.Size.Width, 70);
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
            Name = "DeviceEditor";
            Text = "Device Editor";
            TopMost = true;
            Shown += DeviceEditor_Shown;
            m_buttonsPanel.ResumeLayout();
            m_tableLayoutPanel.ResumeLayout(false);
            m_tableLayoutPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
            return;
        }
		#endregion

		/// <summary>
		/// Creates the group on first use; a variant name already in the group keeps its first
		/// DeviceType.
		/// </summary>
		private void AddTypeTreeItem(Dictionary<string, Dictionary<string, DeviceType>> typeTree, string prefix, string name, DeviceType deviceType )
		{
			Dictionary<string, DeviceType> catTree = null;
			if (!typeTree.TryGetValue(prefix, out catTree))
			{
				catTree = new Dictionary<string, DeviceType>();
				typeTree.Add(prefix, catTree);
			}

			if (!catTree.ContainsKey(name))
				catTree.Add(name, deviceType);
		}

		#region - private methods -
		private void SetTypeList()
		{
			// Cleared first, so a missing or empty group leaves no selection and DeviceType reads
			// Unknown.
			m_comboBoxType.Items.Clear();

			string topSelectedCategory = m_comboBoxGroup.Text;

			Dictionary<string, DeviceType> selectedCatTree = null;

			if (!m_typeTree.TryGetValue(topSelectedCategory, out selectedCatTree) || (selectedCatTree.Count == 0))
			{
				m_comboBoxType.Visible = false;
				return;
			}

			m_comboBoxType.Visible = true;

			// Guards against the SelectedIndexChanged raised by the selection below;
			// SetCurrentType is called directly instead.
			m_init = true;
			{
				foreach (KeyValuePair<string, DeviceType> kvp in selectedCatTree)
					m_comboBoxType.Items.Add(new ComboBoxItem(kvp.Key, kvp.Value));

				// Sorting after the adds makes index 0 the alphabetically first variant.
				m_comboBoxType.Sorted = true;

				m_comboBoxType.SelectedIndex = 0;
				SetCurrentType();

				// A group with a single variant keeps it selected but hides the combo.
				m_comboBoxType.Visible = (selectedCatTree.Count > 1);
			}
			m_init = false;
		}


		private void SetCurrentType()
		{
			ComboBoxItem item = (ComboBoxItem) m_comboBoxType.SelectedItem; 
			if (item == null)
				return;

			m_textBoxURL.Enabled = true;

			switch ((DeviceType) item.Tag)
			{
				case DeviceType.VIP_X_1_CHANNEL_FAMILY:
				case DeviceType.VIP_X_2_CHANNEL_FAMILY:
				case DeviceType.VIP_X_4_CHANNEL_FAMILY:
				case DeviceType.VIP_X_8_CHANNEL_FAMILY:
				case DeviceType.VIP_X_15_CHANNEL_FAMILY:
				case DeviceType.VIP_X_16_CHANNEL_FAMILY:
				case DeviceType.VIP_X_24_CHANNEL_FAMILY:
				case DeviceType.VIP_X_50_CHANNEL_FAMILY:
				case DeviceType.VIP_XD_16_CHANNEL_FAMILY:
				case DeviceType.VIP_XD_H01_FAMILY:
				case DeviceType.VIP_XD_SLIM_FAMILY:
				case DeviceType.VIP_XM_FAMILY:
				case DeviceType.VIP_XM_FAMILY_FA:
					SetPrefixInURL("", true);
					break;


				case DeviceType.GARTEVO:
				case DeviceType.VMS5000:
				case DeviceType.GARTEVO_MOBILE_SERVER:
				case DeviceType.GARTEVO_CENTRAL_SERVER:
					SetPrefixInURL("gartevo://");
					break;

				default:
					SetPrefixInURL(CMSecurity.DefaultProtocol + "://", false);
					break;
			}
		}

		/// <summary>
		/// The prefix replaces an existing scheme only when overrideVal is set or the current
		/// scheme is gartevo. An empty prefix strips any scheme. An empty URL text is left untouched.
		/// </summary>
		private void SetPrefixInURL(string prefix, bool overrideVal = true)
		{
			if (prefix.Length == 0)
			{
				RemovePrefix();
				return;
			}

			if (m_textBoxURL.Text.Length == 0)
				return;

			// Returning early avoids rewriting the text and re-running OnTextChanged.
			if (m_textBoxURL.Text.StartsWith(prefix))
				return;

			if (m_textBoxURL.Text.Contains("://"))
			{
				if (  !overrideVal 
                    && m_textBoxURL.Text.Contains("gartevo://") == false
                    )
					return;
			}

			RemovePrefix();

			// The text box is rewritten with the new scheme, and m_url follows it.
			string rest = m_textBoxURL.Text;
			int schemeIndex = rest.IndexOf("://");
			if (schemeIndex >= 0)
				rest = rest.Substring(schemeIndex + 3);
			// Assigning Text runs OnTextChanged, which re-parses into the old m_url before the
			// next line replaces it.
			m_textBoxURL.Text = prefix + rest;
			URL = new Url(m_textBoxURL.Text);
		}


		/// <summary>
		/// Only URL changes; the text box keeps the scheme as typed, and text without "://" is left
		/// alone.
		/// </summary>
		private void RemovePrefix()
		{
			string url = m_textBoxURL.Text;

			int index = url.IndexOf("://");
			if (index < 0)
				return;

			URL = new Url(url.Substring(index + 3));
		}

		private bool IPv4OutOfRange()
		{
			if (m_url.IpAddressV4.StartsWith("0.0.0"))
				return true;

			string[] parts = m_url.IpAddressV4.Split('.');
			int first = 0;
			if (parts.Length != 4
					|| int.TryParse(parts[0], out first) == false
					|| first > 223)
				return true;

			return false;
		}
		#endregion


		#region - event handling -


		/// <summary>
		/// Moves the result to the UI thread with BeginInvoke; a failure with an empty message
		/// changes nothing on screen.
		/// </summary>
		public void OnCreateDeviceFinished(DeviceCreator dc, DCEventArgs e)
		{
			EventHandler handler = delegate
				{
					if (e.Success)
						Close();
					else
					  if (String.IsNullOrEmpty(e.ErrorMessage) == false)
					  {
						  m_labelStatus.Text = e.ErrorMessage;
						  m_labelStatus.ForeColor = System.Drawing.Color.Red;
						  System.Media.SystemSounds.Beep.Play();
					  }
				};

			// Without a window handle BeginInvoke cannot post, so the result is dropped.
			if(!IsHandleCreated)
				return;

			BeginInvoke(handler);
		}

		private void DeviceEditor_Shown(object sender, EventArgs e)
		{
			this.m_tableLayoutPanel_Resize(sender, e);
		}


		private void m_tableLayoutPanel_Resize(object sender, EventArgs e)
		{
			// The height is the table bottom plus one button height and five rem of spacing.
			this.Height = m_tableLayoutPanel.Bottom + m_buttonOK.Height + WinUtil.REM_1 * 5;
		}



		private void m_buttonOK_Click(object sender, System.EventArgs e)
		{
			m_buttonCancel.Text = tr("Close");
			m_labelStatus.Text = tr("Verifying device information ...");

			// No variant selected means an empty group such as "<Other>", so nothing is submitted.
			ComboBoxItem cbitem = (ComboBoxItem) m_comboBoxType.SelectedItem;
			if (cbitem == null)
				return;

			DeviceType vidosType = (DeviceType)cbitem.Tag;
			m_textBoxURL.Text = m_textBoxURL.Text.Trim();

			// Rejected when parsing fails or when an IPv4 address fails IPv4OutOfRange; the &&
			// binds tighter than ||.
			if ( !m_url.ParseUrl(m_textBoxURL.Text, true)
					|| (int) m_url.IPVersion == (int) Url.IPVersionEn.IPv4 && IPv4OutOfRange() )
			{
				TopMostMessageBox.Show(
					   tr("Invalid URL."), 
					   tr("Attention"), 
					   MessageBoxButtons.OK, 
					   MessageBoxIcon.Exclamation);
				return;
			}

			m_buttonOK.Enabled    = false;
			m_textBoxURL.Enabled  = false;

			m_comboBoxGroup.Enabled   = false;
			m_comboBoxType.Enabled = false;
			m_chkboxVRM.Enabled   = false;
			
			if (String.IsNullOrEmpty(m_url.Suffix) == false && m_url.Suffix == "/")
				m_url.Suffix = null;

			DeviceTypeInfo dti = DeviceTypes.GetDeviceTypeInfo(vidosType);

			// For types without a platform and a URL without a scheme, the type info of an already
			// known device with a matching URL is used instead, e.g. "<Auto detect>" with a host
			// already configured.
			if (dti.Platform == DTPlatform.Invalid && String.IsNullOrEmpty(m_url.Protocol))
			{ 
				IDevice device = DeviceManager.GetDeviceByAllPossibleUrlID(m_url);
				if (device != null)
					dti = device.TypeInfo;
			}

            switch (vidosType)

            {
				case DeviceType.VMS5000:
				case DeviceType.GARTEVO_MOBILE_SERVER:
				case DeviceType.GARTEVO_CENTRAL_SERVER:
				{
					// These server types are always created as GARTEVO with the gartevo scheme. Setting
					// DeviceType re-selects the variant by name only if GARTEVO is in the current
					// list.
					DeviceType = DeviceType.GARTEVO;
					m_url.Protocol = GARTEVO;
				}
				break;
				
                default: break;
			}
		

			// A scheme that is still empty is filled in. gartevo is used for GARTEVO platforms. The
			// default protocol is used for unknown, RCP+ or ONVIF devices. Other devices keep an
			// empty protocol.
			if (String.IsNullOrEmpty(m_url.Protocol))
			{
				if( dti.Platform.HasFlag(DTPlatform.Gartevo) )
                    m_url.Protocol = GARTEVO;
                else if(  (dti.Platform == DTPlatform.Invalid) 
                    || dti.Protocol.HasFlag(DTProtocol.RcpPlus) 
                    || (dti.Platform == DTPlatform.Onvif)
                    )
                       m_url.Protocol = CMSecurity.DefaultProtocol;
            }

			// A gartevo scheme typed by hand also switches the type to GARTEVO.
			if ((m_url.Protocol == GARTEVO) && (vidosType != DeviceType.GARTEVO))
				DeviceType = DeviceType.GARTEVO;
            
			
			CreateAction?.Invoke(null);

			// Without status watching the dialog closes with OK right after CreateAction;
			// otherwise it waits for OnCreateDeviceFinished.
			if (m_watchCreationStatus == false)
			  {
				  this.DialogResult = DialogResult.OK;
				  this.Close();
			  }
		}


		private void m_comboBoxGroup_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Skips selections made while the constructor or SetTypeList fills the combos.
			if (m_init)
				return;

			SetTypeList();
		}

		private void m_comboBoxType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (m_init)
				return;

			SetCurrentType();
		}



		protected void OnTextChanged(object sender, EventArgs e)
		{
			// The URL setter accepts null, so a fresh Url is created before parsing.
			if (m_url == null)
				m_url = new Url();

			string errmsg = null;

			// Text ending in "://", such as the initial prefill, is not reported as an error while
			// the user is still typing.
			if (!m_url.ParseUrl(m_textBoxURL.Text, true) && !m_textBoxURL.Text.EndsWith("://"))
				errmsg = DynTextBoxBase<WebDynTextBoxControl>.InvalidIP;
			else
			{
				if (URL.Host == null && !m_textBoxURL.Text.EndsWith("://"))
					errmsg = DynTextBoxBase<WebDynTextBoxControl>.InvalidIP;

				// null allows a URL without a scheme. When encryption is required, plain http and
				// rcpp are removed.
				string[] allowedProtocolls = { null , GARTEVO, "http", "https", Url.RCPP };
				switch (CMSecurity.EncryptConnection)
				{
					case CMSecurity.EncryptionEn.Required:
						allowedProtocolls = new string[] { null, GARTEVO, "https" };
						break;
				}



				// The null entry matches a URL without a scheme.
				if (allowedProtocolls.Contains(URL.Protocol) == false)
					errmsg = tr("Protocol not allowed");
				else
				{
					if ( (errmsg == null) && !String.IsNullOrEmpty(URL.Host) )
						errmsg = ContentCheck.Check(  ContentType.host 
							                        | ContentType.ipv4 
													| ContentType.ipv6
						                            , URL.Host );

					// The all-zero host passes the content check but is still refused.
					if (errmsg == null && URL.Host == "0.0.0.0")
						errmsg = DynTextBoxBase<WebDynTextBoxControl>.InvalidIP;
				}
			}

			if (errmsg != null)
			{
				m_textBoxURL.SetDisplayStatus(ControlStatus.Error, errmsg);
				m_buttonOK.Enabled = false;
			}
			else
			{
				m_textBoxURL.SetDisplayStatus(ControlStatus.Default);
				m_buttonOK.Enabled = true;
			}
		}

		#endregion

		/// <summary>
		/// The scheme name without "://"; compared with Url.Protocol and listed among the allowed
		/// protocols.
		/// </summary>
		private static readonly string GARTEVO = "gartevo";
	}
}

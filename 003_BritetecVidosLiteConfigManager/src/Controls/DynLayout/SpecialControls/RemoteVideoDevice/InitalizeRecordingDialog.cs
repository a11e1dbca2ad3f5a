/*
 * A fixed-size dialog that asks which of the camera's recording settings to overwrite with
 * defaults, and with which recording mode. The constructor builds the controls and sets their
 * translated text, then hooks the Load, CheckedChanged and FormClosing handlers. The OK and Cancel
 * buttons carry their DialogResult values, so pressing either one closes the form when it is shown
 * with ShowDialog. On every close, the control states are copied into a UserChoiceInitRecording
 * object, which is exposed as FormData. A small helper class next to the dialog measures the pixel
 * size of a string in a given font.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice {
	public class InitalizeRecordingDialog : Form
	{
		/// <summary>
		/// The close handler writes into whichever object is stored here, so an instance assigned
		/// before closing receives the user's choices.
		/// </summary>
		public UserChoiceInitRecording FormData { get { return m_formData; } set { m_formData = value; } }
		
		private TableLayoutPanel m_layout;
		private Label m_lblHeader;

		private Label m_lblRecordingMode;
		private ComboBox m_cbRecordingMode;
		
		private Label m_lblOverwrite;
		
		private CheckBox m_chkBoxRecordingScheduler;
		private CheckBox m_chkBoxRecordingProfile;
		private CheckBox m_chkBoxMotionDetector;
		
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_btnOK;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_btnCancel;

		/// <summary>
		/// Looks up the text under the "InitalizeRecordingDialog" context, so these strings are
		/// translated apart from those of other dialogs.
		/// </summary>
		private string tr(string text)
		{
			return Translator.Translate("InitalizeRecordingDialog", text);
		}
		
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Private data

		private TableLayoutPanel m_tableLayout = new TableLayoutPanel();
		private UserChoiceInitRecording m_formData = new UserChoiceInitRecording();

		#endregion

		public InitalizeRecordingDialog()
		{
			InitializeComponent();

			BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;
			
			m_lblHeader.Text = tr("Mark the camera's recording settings that you want to overwrite with the defaults:");
			m_lblRecordingMode.Text = tr("with recording mode:");
			
			// The order of the items sets RecordingModeIndex: 0 is Pre-alarm and 1 is Continuous.
			m_cbRecordingMode.Items.Add(tr("Pre-alarm"));
			m_cbRecordingMode.Items.Add(tr("Continuous"));
			// Selecting the first item means the combo always holds a value, even while the
			// designer keeps it disabled.
			m_cbRecordingMode.SelectedIndex = 0;

			m_chkBoxRecordingScheduler.Text = tr("Recording Scheduler");
			m_chkBoxRecordingProfile.Text = tr("Recording Profiles");
			m_chkBoxMotionDetector.Text = tr("VCA");
			
			m_btnOK.Text = tr("OK");
			m_btnCancel.Text = tr("Cancel");
			
			Text = tr("Configuration");
			
			Load += new EventHandler(InitalizeRecordingDialog_Load);
			// Only the Recording Profiles checkbox is wired, so the mode combo follows that one
			// checkbox alone.
			m_chkBoxRecordingProfile.CheckedChanged += new EventHandler(OnCheckChanged);
			FormClosing += new FormClosingEventHandler(OnCloseEvent);
		}

		void InitalizeRecordingDialog_Load(object sender, EventArgs e)
		{
			SuspendLayout();
		}

		/// <summary>
		/// Enables the mode combo while the sender is checked and disables it when unchecked; a
		/// sender that is not a CheckBox is ignored.
		/// </summary>
		private void OnCheckChanged(object o, EventArgs arg) {
			CheckBox ckBox = o as CheckBox;
			if (ckBox != null) {
				if (ckBox.Checked) {
					m_cbRecordingMode.Enabled = true;
				} else {
					m_cbRecordingMode.Enabled = false;
				}
			}
		}
		
		/// <summary>
		/// This runs for every close, Cancel included, so callers must read FormData together with
		/// the DialogResult.
		/// </summary>
		private void OnCloseEvent(object o, FormClosingEventArgs args) {
			// The text is translated, so code that checks the mode should use RecordingModeIndex
			// rather than this string.
			m_formData.RecordingMode = m_cbRecordingMode.Text;
			m_formData.RecordingModeIndex = m_cbRecordingMode.SelectedIndex;
			m_formData.OverrideRecordingScheduler = (m_chkBoxRecordingScheduler.Checked) ? true : false;
			m_formData.OverrideRecordingProfile = (m_chkBoxRecordingProfile.Checked) ? true : false;
			m_formData.OverrideMotionDetector = (m_chkBoxMotionDetector.Checked) ? true : false;
		}
		
		private void m_lblHeader_Click(object sender, EventArgs e)
		{
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_layout = new System.Windows.Forms.TableLayoutPanel();
			this.m_lblHeader = new System.Windows.Forms.Label();
			this.m_chkBoxRecordingProfile = new System.Windows.Forms.CheckBox();
			this.m_cbRecordingMode = new System.Windows.Forms.ComboBox();
			this.m_chkBoxRecordingScheduler = new System.Windows.Forms.CheckBox();
			this.m_chkBoxMotionDetector = new System.Windows.Forms.CheckBox();
			this.m_btnOK = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_btnCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_lblRecordingMode = new System.Windows.Forms.Label();
			this.m_lblOverwrite = new System.Windows.Forms.Label();
			this.m_layout.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_layout
			// 
			this.m_layout.ColumnCount = 2;
			this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.m_layout.Controls.Add(this.m_lblHeader, 0, 0);
			this.m_layout.Controls.Add(this.m_chkBoxRecordingProfile, 0, 1);
			this.m_layout.Controls.Add(this.m_cbRecordingMode, 1, 2);
			this.m_layout.Controls.Add(this.m_chkBoxRecordingScheduler, 0, 3);
			this.m_layout.Controls.Add(this.m_chkBoxMotionDetector, 0, 4);
			this.m_layout.Controls.Add(this.m_btnOK, 0, 5);
			this.m_layout.Controls.Add(this.m_btnCancel, 1, 5);
			this.m_layout.Controls.Add(this.m_lblRecordingMode, 0, 2);
			this.m_layout.Location = new System.Drawing.Point(12, 12);
			this.m_layout.Name = "m_layout";
			this.m_layout.RowCount = 6;
			this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
			this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
			this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
			this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
			this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
			this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
			this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
			this.m_layout.Size = new System.Drawing.Size(360, 200);
			this.m_layout.TabIndex = 0;
			// 
			// m_lblHeader
			// 
			this.m_lblHeader.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.m_lblHeader.AutoSize = true;
			this.m_layout.SetColumnSpan(this.m_lblHeader, 2);
			this.m_lblHeader.Location = new System.Drawing.Point(3, 13);
			this.m_lblHeader.Name = "m_lblHeader";
			this.m_lblHeader.Size = new System.Drawing.Size(354, 13);
			this.m_lblHeader.TabIndex = 0;
			this.m_lblHeader.Click += new System.EventHandler(this.m_lblHeader_Click);
			// 
			// m_chkBoxRecordingProfile
			// 
			this.m_chkBoxRecordingProfile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.m_chkBoxRecordingProfile.AutoSize = true;
			this.m_layout.SetColumnSpan(this.m_chkBoxRecordingProfile, 2);
			this.m_chkBoxRecordingProfile.Location = new System.Drawing.Point(3, 45);
			this.m_chkBoxRecordingProfile.Name = "m_chkBoxRecordingProfile";
			this.m_chkBoxRecordingProfile.Size = new System.Drawing.Size(354, 14);
			this.m_chkBoxRecordingProfile.TabIndex = 5;
			this.m_chkBoxRecordingProfile.UseVisualStyleBackColor = true;
			// 
			// m_cbRecordingMode
			// 
			this.m_cbRecordingMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
			this.m_cbRecordingMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cbRecordingMode.Enabled = false;
			this.m_cbRecordingMode.FormattingEnabled = true;
			this.m_cbRecordingMode.Location = new System.Drawing.Point(183, 68);
			this.m_cbRecordingMode.Name = "m_cbRecordingMode";
			this.m_cbRecordingMode.Size = new System.Drawing.Size(100, 21);
			this.m_cbRecordingMode.TabIndex = 2;
			// 
			// m_chkBoxRecordingScheduler
			// 
			this.m_chkBoxRecordingScheduler.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.m_chkBoxRecordingScheduler.AutoSize = true;
			this.m_layout.SetColumnSpan(this.m_chkBoxRecordingScheduler, 2);
			this.m_chkBoxRecordingScheduler.Location = new System.Drawing.Point(3, 95);
			this.m_chkBoxRecordingScheduler.Name = "m_chkBoxRecordingScheduler";
			this.m_chkBoxRecordingScheduler.Size = new System.Drawing.Size(354, 14);
			this.m_chkBoxRecordingScheduler.TabIndex = 4;
			this.m_chkBoxRecordingScheduler.UseVisualStyleBackColor = true;
			// 
			// m_chkBoxMotionDetector
			// 
			this.m_chkBoxMotionDetector.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.m_chkBoxMotionDetector.AutoSize = true;
			this.m_layout.SetColumnSpan(this.m_chkBoxMotionDetector, 2);
			this.m_chkBoxMotionDetector.Location = new System.Drawing.Point(3, 120);
			this.m_chkBoxMotionDetector.Name = "m_chkBoxMotionDetector";
			this.m_chkBoxMotionDetector.Size = new System.Drawing.Size(354, 14);
			this.m_chkBoxMotionDetector.TabIndex = 6;
			this.m_chkBoxMotionDetector.UseVisualStyleBackColor = true;
			// 
			// m_btnOK
			// 
			this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(77, 158);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(100, 23);
			this.m_btnOK.TabIndex = 7;
			this.m_btnOK.UseVisualStyleBackColor = true;
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(183, 158);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(100, 23);
			this.m_btnCancel.TabIndex = 8;
			this.m_btnCancel.UseVisualStyleBackColor = true;
			// 
			// m_lblRecordingMode
			// 
			this.m_lblRecordingMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.m_lblRecordingMode.AutoSize = true;
			this.m_lblRecordingMode.Location = new System.Drawing.Point(20, 71);
			this.m_lblRecordingMode.Margin = new System.Windows.Forms.Padding(20, 0, 0, 0);
			this.m_lblRecordingMode.Name = "m_lblRecordingMode";
			this.m_lblRecordingMode.Size = new System.Drawing.Size(160, 13);
			this.m_lblRecordingMode.TabIndex = 1;
			// 
			// m_lblOverwrite
			// 
			this.m_lblOverwrite.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.m_lblOverwrite.AutoSize = true;
			this.m_lblOverwrite.Location = new System.Drawing.Point(3, 67);
			this.m_lblOverwrite.Name = "m_lblOverwrite";
			this.m_lblOverwrite.Size = new System.Drawing.Size(354, 13);
			this.m_lblOverwrite.TabIndex = 3;
			// 
			// InitalizeRecordingDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(387, 214);
			this.Controls.Add(this.m_layout);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.BackColor = global::Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InitalizeRecordingDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.m_layout.ResumeLayout(false);
			this.m_layout.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}

	internal class MeasureString
	{
		/// <summary>
		/// A 1x1 bitmap supplies a Graphics object for measuring without any visible control, and
		/// both are disposed when the using blocks end.
		/// </summary>
		public static SizeF MeasureStringAndFont(string str, Font font) {

			using (Bitmap b = new Bitmap(1, 1))
				using (Graphics bg = Graphics.FromImage(b)) {
					return bg.MeasureString(str, font);
				}
		}		
	}
}

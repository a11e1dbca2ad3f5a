/*
 * Wraps an OpenFileTextBox as a dynamic-layout control whose text holds a file or directory path,
 * configured by SetAttribute keys such as mode, filter, drivetype, check and defval. The open
 * button routes by mode to a file or save dialog or to a folder browser, and each dialog takes its
 * start folder from GetDrivePath. GetDrivePath falls back from the current text to the configured
 * drive type, then the default value, then the first fixed drive. Programmatic text writes raise
 * m_init so textBox_TextChanged ignores them, while user edits clear the multiple-value state and
 * set IsValueChanged.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Britetec.VidosLite.ConfigManager.Utility;


namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynOpenFileTextBox : DynControl<OpenFileTextBox>
		{
		/// <summary>
		/// Chooses which dialog the open button shows and what IsValidData checks; Save paths are
		/// not checked for existence.
		/// </summary>
		public enum ModeEnum
			{
			File,
			Directory,
			Save,
			};

		/// <summary>
		/// Built on the first GetClassInfo call and then shared by every instance.
		/// </summary>
		private static ClassInfo m_classInfo = null;

		public static string FilePath = tr ("Path");
		/// <summary>
		/// Set by the "check" attribute; when false, the open dialog accepts names of files that do
		/// not exist and the save dialog does not ask before overwriting.
		/// </summary>
		private bool m_check = true;
		/// <summary>
		/// Last value written through the ValueString setter; Reset clears it.
		/// </summary>
		private string m_svcValue = "";

		public DynOpenFileTextBox ()
		{
		m_control = new OpenFileTextBox ();

		DControl.TextChanged += textBox_TextChanged;
		DControl.KeyPress += textBox_KeyPress;
		DControl.KeyDown += this_KeyDown;
		DControl.openClicked += m_buttonOpen_Click;
		}

		/// <summary>
		/// Matching is exact and case-sensitive, so "File" or an unknown string leaves the mode
		/// unchanged; a fresh instance starts in File mode, the enum's first member.
		/// </summary>
		public void SetMode (string mode)
			{
			if (mode == "directory")
				m_mode = ModeEnum.Directory;

			else if (mode == "file")
				m_mode = ModeEnum.File;

			else if (mode == "save")
				m_mode = ModeEnum.Save;
			}

		/// <summary>
		/// The text is replaced only on OK, and because m_init is false at that point, TextChanged
		/// marks the value as changed.
		/// </summary>
		private void SetFile ()
			{
			FileDialog dlg;

			if (m_mode == ModeEnum.Save)
				dlg = new SaveFileDialog ();
			else
				dlg = new OpenFileDialog ();

			if (!m_check)
				{
				if (dlg is SaveFileDialog)
					(dlg as SaveFileDialog).OverwritePrompt = false;
				else
					dlg.CheckFileExists = false;
				}

			string fileName = DControl.Text;

			if (m_mode == ModeEnum.Save)
				{
				// Save mode pre-fills only the name part and takes the folder from GetDrivePath;
				// for "C:\out\rec.avi" the dialog opens in "C:\out" with "rec.avi" filled in.
				dlg.FileName = Path.GetFileName (DControl.Text);
				dlg.CheckFileExists = false;
				}

			dlg.InitialDirectory = GetDrivePath ();
			// An empty filter falls back to all files; the string uses the dialog's
			// "description|pattern" pairs, and the first pair is preselected.
			dlg.Filter = string.IsNullOrEmpty (m_filer) ? "All files (*.*)|*.*" : m_filer;
			dlg.FilterIndex = 1;
			dlg.RestoreDirectory = true;

			if (dlg.ShowDialog () == DialogResult.OK)
				DControl.Text = dlg.FileName;
			}

		/// <summary>
		/// Picks the dialog's start folder by precedence: the current text (its folder part outside
		/// Directory mode), otherwise the drive type, otherwise DefaultValue, otherwise the first
		/// fixed drive's root. With empty text and drivetype Removable but no removable drive
		/// present, the result is the first fixed drive's root, or an empty string if none exists.
		/// </summary>
		private string GetDrivePath ()
			{
			string path = string.Empty;
			bool errDefault = false;

			if (DControl.Text.Length > 0)
				{
				if (m_mode == ModeEnum.Directory)
					{
					path = DControl.Text;
					}
				else
					{
					// A bare name such as "rec.avi" has no folder part, so the default value is
					// used instead when one is set.
					path = Path.GetDirectoryName (DControl.Text);
					if (string.IsNullOrEmpty (path) && !string.IsNullOrEmpty (DefaultValue))
						path = DefaultValue;
					}
				}

			else if (m_drivetype != DriveType.Unknown)
				{
				// NoRootDirectory is mapped to the shell's My Computer folder rather than to a
				// real drive.
				if (m_drivetype == DriveType.NoRootDirectory)
					path = "shell:MyComputerFolder";

				else
					{
					DriveInfo drive = DriveInfo.GetDrives ().Where (d => d.DriveType == m_drivetype).FirstOrDefault ();
					if (drive != null)
						path = drive.RootDirectory.FullName;
					else
						errDefault = true;
					}
				}
			else
				{
				// The default value is returned as is, skipping the fixed-drive fallback.
				if (!string.IsNullOrEmpty (DefaultValue))
					return DefaultValue;
				errDefault = true;
				}


			if (errDefault)
				{
				DriveInfo drive = DriveInfo.GetDrives ().Where (d => d.DriveType == DriveType.Fixed).FirstOrDefault ();
				if (drive != null)
					path = drive.RootDirectory.FullName;
				}

			return path;
			}

		private void SetDirectory ()
			{
			FolderBrowserDialog dlg = new FolderBrowserDialog ();
			dlg.Description = tr ("Select directory:");
			dlg.SelectedPath = GetDrivePath ();

			DialogResult result = dlg.ShowDialog ();
			if (result == DialogResult.OK)
				DControl.Text = dlg.SelectedPath;
			}

		private static string tr (string text)
			{
			return Britetec.Translator.Translate ("DynOpenFileTextBox", text);
			}

		/// <summary>
		/// User edits leave the multiple-value state and flag the value as changed; writes made
		/// while m_init is set are ignored.
		/// </summary>
		private void textBox_TextChanged(object sender, EventArgs e)
			{
			if (m_init)
				return;

			if (m_multipleValue)
				m_multipleValue = false;

			IsValueChanged = true;
			}

		#region Properties

		public override ClassInfo ClassInfo
			{
			get { return GetClassInfo (); }
			}

		public override string ValueString
			{
			// The getter passes the text through RemoveEvilChars with the characters < > | & and
			// double quote.
			get { return XmlStringValueController.RemoveEvilChars (DControl.Text, "<>|&\""); }
			set
				{
				m_svcValue = value;
				bool bInit = m_init;
				// Raised so the TextChanged fired by the assignment below does not set
				// IsValueChanged.
				m_init = true;
				m_multipleValue = false;
				DControl.Text = m_svcValue;
				SetState (ControlState.Loaded);
				m_init = false;
				}
			}

		// check filexist on validation
		public override bool IsValidData ()
			{
			// An empty path counts as valid, so the field is optional.
			if (DControl.Text.Length == 0)
				return true;

			bool isExisting = true;
			// Save mode leaves isExisting true, so any save path passes.
			if (m_mode == ModeEnum.Directory)
				isExisting = Directory.Exists (DControl.Text);

			else if (m_mode == ModeEnum.File)
				isExisting = File.Exists (DControl.Text);
			if (!isExisting)
				{
				AddErrorMessage (string.Format (tr ("Path {0} does not exist."), DControl.Text));
				return false;
				}
			return true;
			}

		public override bool MultipleValue
			{
			get { return m_multipleValue; }
			// The assigned value is ignored: any assignment enters the multiple-value state and
			// shows the placeholder text until the user edits it.
			set
				{
				bool bInit = m_init;
				m_init = m_multipleValue = true;
				DControl.Text = DynLayoutTools.MultipleText_tr;
				m_init = bInit;
				SetState (ControlState.Loaded);
				}
			}
		#endregion

		#region DynControl Members

		public static IDynControl CreateDynControl (Attributes a)
			{
			return new DynOpenFileTextBox ();
			}

		public static ClassInfo GetClassInfo ()
			{
			if (m_classInfo == null)
				{
				m_classInfo = new ClassInfo ();
				m_classInfo.SetName ("openfiletextbox");
				m_classInfo.SetProperties (DCProperties.ValueString);
				m_classInfo.createControl = new ClassInfo.CreateControlDelegate (CreateDynControl);
				}

			return m_classInfo;
			}

		/// <summary>
		/// The base class sees every key first; unknown keys are left to it alone.
		/// </summary>
		public override void SetAttribute (string key, string val)
			{
			base.SetAttribute (key, val);
			switch (key)
				{
				case "check":
					{
					m_check = DynLayoutTools.ToBool (val);
					break;
					}
				case "width":
					DynSizeTools.SetWidth (val, Control);
					break;
				case "filter":
					m_filer = val;
					break;
				case "maxval":
					MaxLength = DynLayoutTools.ToInt (val);
					break;
				case "drivetype":
					// Enum.Parse expects a DriveType member name such as "Removable", is
					// case-sensitive, and throws on an unknown name.
					m_drivetype = (DriveType)Enum.Parse (typeof (DriveType), val);
					break;
				case "mode":
					SetMode (val);
					break;
				case "readonly":
					// This attribute can only switch read-only on, never off.
					if (DynLayoutTools.ToBool (val))
						ReadOnly = true;
					break;
				case "defval":
					// Only "mydocuments" is recognised; any other value leaves DefaultValue
					// unchanged.
					if (val == "mydocuments")
						DefaultValue = Config.GetPersonalPath ();
					break;
				}
			}

		public override void Reset ()
			{
			// Held while the text is cleared so Reset is not recorded as a user edit.
			m_init = true;
			m_svcValue = "";
			base.Reset ();
			DControl.Text = "";
			m_init = false;
			}

		#endregion

		public int MaxLength
			{
			set { DControl.MaxLength = value; }
			}

		public ModeEnum Mode
			{
			get { return m_mode; }
			set { m_mode = value; }
			}

		private ModeEnum m_mode;
		private DriveType m_drivetype;
		private string m_filer;
		private bool m_init;

		protected void textBox_KeyPress (object sender, KeyPressEventArgs e)
			{
			// Characters rejected by KeyPassed are marked handled and never reach the text box.
			e.Handled = !XmlStringValueController.KeyPassed (e.KeyChar);
			}

		private void this_KeyDown (object sender, KeyEventArgs e)
			{
			CheckControlKey (e.KeyCode, this);
			}

		private void m_buttonOpen_Click (object sender, EventArgs e)
			{
			switch (m_mode)
				{
				case ModeEnum.File:
				case ModeEnum.Save:
				SetFile ();
				break;

				case ModeEnum.Directory:
				SetDirectory ();
				break;
				}
			}

		}
	}

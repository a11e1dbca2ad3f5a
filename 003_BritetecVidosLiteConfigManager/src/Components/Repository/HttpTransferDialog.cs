/*
 * Runs one transfer per device and shows each device as a row in a TransferTree. Subclasses do the
 * actual work for a row in CreateTask. The constructor builds the columns, sizing them to their
 * content, and adds one DeviceNode per Device. Start puts every row in a queue. RunWaitingTasks
 * then starts queued rows up to m_taskstoRunAtOnce at a time, and a 500 ms timer refreshes the
 * rows, starts more and stops once all are finished. CheckAllDone changes Abort to Close. Closing
 * early asks the user, marks unfinished rows as errors and cancels CTS, after which SetError and
 * SetStatus do nothing.
 */
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility.Comparer;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using TextBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox;

namespace Britetec.VidosLite.ConfigManager.Components.Repository 
{
	public abstract partial class HttpTransferDialog : Form
	{
		/// <summary>
		/// One tree column, keyed either by a DBProperty or by a TreeViewCol. The property
		/// constructor leaves Column at Undefined, and the column constructor sets Property to
		/// Undefined.
		/// </summary>
		public class Header
		{
			public DBProperty Property;
			public TreeViewCol Column = TreeViewCol.Undefined;
			public string Label;
			/// <summary>
			/// Starts as the preferred width. The dialog constructor may widen it in place, and the
			/// same Header objects are later handed to every DeviceNode.
			/// </summary>
			public int LabelWidth;
			public bool IsMaster;
			public DevComponents.AdvTree.ColumnHeader ColumnHeader;

			public Header(DBProperty property, string label, int labelWidth, bool isMaster, DevComponents.AdvTree.ColumnHeader columnHeader = null)
			{
				Property = property;
				Label = label;
				LabelWidth = labelWidth;
				IsMaster = isMaster;
				ColumnHeader = columnHeader;
			}

			public Header(TreeViewCol column, string label, int labelWidth, bool isMaster, DevComponents.AdvTree.ColumnHeader columnHeader = null)
			{
				Property = DBProperty.Undefined;
				Column = column;
				Label = label;
				LabelWidth = labelWidth;
				IsMaster = isMaster;
				ColumnHeader = columnHeader;
			}

		}

		/// <summary>
		/// Cache behind Headers, filled on first access so that every later call returns the same
		/// instances.
		/// </summary>
		protected List<Header> m_headers;

		/// <summary>
		/// Builds a header with sorting off and a string comparer bound to the given column index.
		/// </summary>
		protected AdvTreeColumnHeader GetHeader(int column)
		{
			AdvTreeColumnHeader columnHeader = new();
			columnHeader.SortingEnabled = false;			
			columnHeader.SortComparer = new StringAdvTreeComparer(columnHeader, column);
			return columnHeader;
		}

		/// <summary>
		/// Six columns whose preferred widths add up to 985. Only the first, the IP column, is
		/// master and compares by IP address rather than as strings.
		/// </summary>
		protected virtual List<Header> Headers
		{
			get
			{
				if (m_headers != null)
				{
					return m_headers;
				}

				m_headers = new List<Header>();
				AdvTreeColumnHeader header = new ();
				header.SortingEnabled = false;
				header.SortComparer = new IpAddressAdvTreeComparer(header, 0);
				m_headers.Add(new Header(DBProperty.UrlID, tr("IP address"), 140, true, header));
				m_headers.Add(new Header(DBProperty.MacAddress, tr("MAC address"), 110, false, GetHeader(1)));
				m_headers.Add(new Header(DBProperty.Type, tr("Type"), 165, false, GetHeader(2)));
				m_headers.Add(new Header(DBProperty.Name, tr("Name"), 225, false,GetHeader(3)));
				m_headers.Add(new Header(TreeViewCol.Status, tr("Status"), 205, false, GetHeader(4)));
				m_headers.Add(new Header(TreeViewCol.Progress, tr("Progress"), 140, false,GetHeader(5)));

				return m_headers;
			}
		}

		protected List<IDevice> Devices;
		/// <summary>
		/// Setting None hides the path box. UpdateDirectories also treats None as a path that
		/// always exists.
		/// </summary>
		protected BrowseType BrowseType
		{
            get
            {
				return m_browseType;
			}
            set
            {
                if (value == BrowseType.None)
                {
					m_pathTextBox.Visible = false;
				}
                else
                {
					m_pathTextBox.Visible = true;

				}

				m_browseType = value;
            }
		}
		protected BrowseType m_browseType = BrowseType.Dir;
		/// <summary>
		/// Filled by GetBackupPassword, reused on later calls, and cleared in OnClosing.
		/// </summary>
		protected string BackupPassword;
		/// <summary>
		/// When true, CheckAllDone closes the dialog once all rows are finished, but only if no row
		/// ended in Error.
		/// </summary>
		protected bool m_closeOnDone;
		/// <summary>
		/// Set at the end of OnClosing so that a later CheckAllDone does not call Close a second
		/// time.
		/// </summary>
		protected bool m_closing = false;
		/// <summary>
		/// Limit on rows that are neither Inactive, Error nor Completed, as counted in
		/// RunWaitingTasks.
		/// </summary>
		protected int m_taskstoRunAtOnce = 10;

		/// <summary>
		/// Started by OnStart, stopped once IsTaskDone(true) holds, on closing, and in Dispose.
		/// </summary>
		protected System.Timers.Timer m_updateTimer = new (500);
		/// <summary>
		/// Enabled state of the path box saved by OnStart, so that CheckAllDone can restore it
		/// rather than always enabling it.
		/// </summary>
		bool panelBrowseEnabled;


		/// <summary>
		/// Device classes accepted by SettingsSupported.
		/// </summary>
		public static DeviceClassType[] TransferSupported =
		{
			DeviceClassType.Rcpp,
			DeviceClassType.Onvif,
		};

		private static string tr(string text)
		{
			return Translator.Translate("HttpTransferDialog", text);
		}

		/// <summary>
		/// Linear search of the tree rows by URL ID. Returns null when no row matches.
		/// </summary>
		protected DeviceNode GetDeviceNode(IDevice device)
		{
			foreach (DeviceNode deviceNode in m_treeView.DeviceNodes)
			{
				if (deviceNode.Device.URL.ID == device.URL.ID)
				{
					return deviceNode;
				}
			}

			return null;
		}

		/// <summary>
		/// Cancelled only by OnClosing when the user aborts. From then on OnStart returns early and
		/// SetError and SetStatus are ignored.
		/// </summary>
		internal CancellationTokenSource CTS = new ();
		protected string Path
		{
			get { return m_pathTextBox.Text; }
		}

		public virtual string ModeName
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public HttpTransferDialog(IEnumerable<IDevice> devices)
		{
			InitializeComponent();
			Devices = devices.ToList();
			Icon = IconManager.CmIcon;
			BackColor = ColorScheme.DialogBackgroundColor;
			m_pathTextBox.Label = DynOpenFileTextBox.FilePath;
			m_pathTextBox.Text = Config.ConfigurationRepositoryPath;
			m_pathTextBox.AddButton(new TextBox.ButtonInfo("\uE17D", null));
			m_pathTextBox.ButtonClicked += OnPathSelect;

			m_buttonStart.Text = tr("Start");
			m_buttonClose.Text = tr("Cancel");
			m_useOnetimePassword.Text = tr("Use custom password");
			AcceptButton = m_buttonStart;
			CancelButton = m_buttonClose;
			m_message.Visible = false;
			m_buttonClose.DialogResult = DialogResult.OK;
			m_buttonClose.Click += M_buttonClose_Click;

			Britetec.VidosLite.ConfigManager.Dialogs.IxdalinDialog.SetStartPosition(this);

			m_treeView = new TransferTree();
			m_treeView.Location = new System.Drawing.Point(WinUtil.REM_0_5, WinUtil.REM_0_5);
			m_treeView.Size = new System.Drawing.Size(ClientSize.Width - WinUtil.REM_1, ClientSize.Height - (m_panelBrowse.Height + WinUtil.REM_1));
			m_treeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_treeView.ImageList = IconList.List;

			// Spare width beyond the summed preferred widths, handed out to columns from left to
			// right. For example, a 1100-pixel tree against 985 leaves 115.
			int delta = m_treeView.Size.Width - Headers.Sum(x => x.LabelWidth);
			foreach (Header h in Headers)
			{
				int labelWidth = System.Windows.Forms.TextRenderer.MeasureText(h.Label, m_treeView.Font).Width;
				// Character length of the longest text seen so far in this column. Only values
				// longer in characters than that are measured in pixels.
				int longest = h.Label.Length;

				foreach (IDevice d in Devices)
				{
					string value = m_treeView.GetColumnPropertyValue(d, h.Property);
					if (value != null && value.Length > longest)
					{
						int tw = System.Windows.Forms.TextRenderer.MeasureText(value, m_treeView.Font).Width;
						// The first column reserves two icon widths for the row image; the others
						// get half a rem of padding.
						if (h == Headers.First())
							tw += m_treeView.ImageList.Images[0].Width * 2;
						else
							tw += WinUtil.REM_0_5;
						if (tw > labelWidth)
						{
							labelWidth = tw;
						}
						longest = value.Length;
					}
				}
				// Grows a column by its shortfall, but only out of the remaining spare width. With
				// 115 spare, Name needing 300 instead of 225 takes 75, leaving 40, so a later
				// column short by 60 gets only 40. Columns never shrink.
				int extend = labelWidth - h.LabelWidth;
				if (delta > 0 && extend > 0)
				{
					if (delta < extend)
						extend = delta;
					h.LabelWidth += extend;
					delta -= extend;
				}
				m_treeView.AddColumnHead(h.Property, h.Label, h.LabelWidth, h.IsMaster, h.ColumnHeader);
			}
			this.Controls.Add(m_treeView);

			if (devices != null)
			{
				foreach (IDevice device in Devices)
				{
					// Only Device instances get a row. Other IDevice implementations stay in
					// Devices but are not shown or run.
					Device deviceNode = device as Device;
					if (deviceNode != null)
					{
						DeviceNode node = new DeviceNode(deviceNode, Headers);
						// Every status change of a row re-checks completion.
						node.statusChanged += (a, b, c) => CheckAllDone();
						m_treeView.AddNode(null, node);
					}
				}
			}
			Load += OnLoad;
			Closing += OnClosing;

			// Marshals Elapsed onto the thread of DeviceManager's synchronizing object.
			m_updateTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
			m_updateTimer.Elapsed += OnUpdateTimer;

		}

		/// <summary>
		/// Repaints all rows in one batched update and then starts more queued rows. Passing true
		/// makes rows in RebootingDevice count as unfinished, so the timer keeps polling them.
		/// </summary>
		protected virtual void OnUpdateTimer(object? sender, System.Timers.ElapsedEventArgs e)
		{
			m_treeView.SuspendLayout();

			m_treeView.ManagedBeginUpdate();

			foreach (DeviceNode deviceNode in m_treeView.DeviceNodes)
			{
				deviceNode.UpdateGUI();
			}
			m_treeView.ManagedEndUpdate();

			m_treeView.ResumeLayout();

			RunWaitingTasks();

			if (IsTaskDone(true))
			{
				m_updateTimer?.Stop();
				CheckAllDone();
			}
		}

		private void M_buttonClose_Click(object? sender, EventArgs e)
		{
			Close();
		}

		private ConcurrentQueue<DeviceNode> toRunQueue = new();

		/// <summary>
		/// Always runs on the UI thread, re-posting itself if needed. Free slots are the cap minus
		/// active rows: with a cap of 10, 7 active and 5 queued, it starts 3 and leaves 2.
		/// </summary>
		protected void RunWaitingTasks()
		{
			if (InvokeRequired)
			{
				BeginInvoke(RunWaitingTasks, new object[] { });
				return;
			}
			var running = m_treeView.DeviceNodes.Where(x => x.Status != DeviceNode.StatusEn.Inactive && x.Status != DeviceNode.StatusEn.Error && x.Status != DeviceNode.StatusEn.Completed);
			int toRun = m_taskstoRunAtOnce - running.Count();
			DeviceNode toGo = null;
			while (toRun > 0 && !toRunQueue.IsEmpty)
			{
				if (toRunQueue.TryDequeue(out toGo))
				{
					// Marked Dequeued before CreateTask, so the row already counts as active on
					// the next pass.
					SetStatus(toGo, DeviceNode.StatusEn.Dequeued);
					CreateTask(toGo);
				}
				// Counted even when TryDequeue fails, so the loop always ends.
				toRun--;
			}
		}
		
		protected abstract void CreateTask(DeviceNode deviceNode);

		/// <summary>
		/// Returns early once disposed, cancelled or closing. Otherwise it locks the inputs, turns
		/// Close into Abort and queues every row.
		/// </summary>
		protected virtual void OnStart(object? sender, EventArgs e)
		{
			if (IsDisposed || Disposing || CTS.IsCancellationRequested)
			{
				return;
			}

			if (DialogResult != DialogResult.None)
				return;

			panelBrowseEnabled = m_pathTextBox.Enabled;

			m_buttonStart.Enabled = false;
			m_useOnetimePassword.Enabled = false;
			m_pathTextBox.Enabled = false;
			m_buttonClose.Enabled = true;
			m_sealConfig.Enabled = false;
			m_buttonClose.Text = tr("Abort");

			// A new queue each time, so rows left over from an earlier run are dropped.
			toRunQueue = new ConcurrentQueue<DeviceNode>();
			foreach (DeviceNode deviceNode in m_treeView.DeviceNodes)
			{
				toRunQueue.Enqueue(deviceNode);
			}

			m_updateTimer.Start();
			RunWaitingTasks();

			/*
			 * Timing problem here, if there are no run able tasks, status can never change!
			 */
			CheckAllDone();
		}

		/// <summary>
		/// Returns true with BackupPassword set, or false if the user dismisses a dialog.
		/// </summary>
		protected bool GetBackupPassword()
		{
			if (BackupPassword != null)
				return true;


			// A one-time password is used for this dialog only and is not written to the vault.
			if (m_useOnetimePassword.Checked)
			{
				PasswordInputDialog pasDlg = new PasswordInputDialog("", "", tr("Provide a single time RtcImage password"), false, false, this);
				if (pasDlg.ShowDialog() != DialogResult.OK)
				{
					return false;
				}
				BackupPassword = pasDlg.Password;
				return true;
			}
			else
			{
				bool pwdUpdate = false;
				var pwd = Settings.PasswordVault.Get(Settings.PasswordVault.Keys.ConfigurationFiles);
				// The vault is empty: ask for a new password, with a ticked confirmation required,
				// then store it in the vault.
				if (pwd == null)
				{
					PasswordInputDialog pasDlg = new PasswordInputDialog("", "", tr("Password for configuration backups"), true, false, this, true, false,tr( "All configuration backups on this PC will be encrypted. Please select a strong password and confirm that you have stored it at a secure place.") + "\n" +
																							tr("Note that for convenience purposes the PC hardware remembers the password for successive backup and retrieval operations. This information may be lost on hardware failures."));
					pasDlg.CheckBox.Label = tr("The password has been stored in a safe place.");
					pasDlg.RequiresCheck = true;

					if (pasDlg.ShowDialog() != DialogResult.OK)
					{
						return false;
					}

					pwdUpdate = true;
					BackupPassword = pasDlg.Password;
					Settings.PasswordVault.Set(Settings.PasswordVault.Keys.ConfigurationFiles, new System.Net.NetworkCredential(string.Empty, pasDlg.Password));
				}
				else
				{
					var timestamp = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Repository/PwdConfirmation", null);
					// Re-entry is required when the confirmation time is missing, cannot be
					// parsed, or is more than 7 days old.
					if (timestamp == null || DateTime.TryParse(timestamp, out DateTime timeval) == false || (DateTime.Now - timeval).TotalDays > 7)
					{
						/*
						 * Present password request dialog
						 */
						var pasDlg = new PasswordInputDialog("", "", tr("Password for configuration backups"), false, false, this, false, false, tr("The remembered password must provided to ensure it still known and configuration backups can be decrypted and used."));
						// Accepts only input equal to the vault password and marks the field as an
						// error otherwise.
						pasDlg.onCheck = (u, p1, p2) =>
						{
							bool c = p1 == pwd.Password;
							pasDlg.PasswordControl.SetDisplayStatus(c ? ControlStatus.Normal : ControlStatus.Error, c ? null : tr("Password does not match"));
							return c;
						};

						if (pasDlg.ShowDialog() != DialogResult.OK)
						{
							return false;
						}
						pwdUpdate = true;
					}
					BackupPassword = pwd.Password;
				}

				// The confirmation time is refreshed only after one of the dialogs succeeded.
				if (pwdUpdate)
				{
					Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Repository/PwdConfirmation", DateTime.Now.ToString());
				}
			}

			return true;
		}

		protected virtual void BeforeClose()
		{
		}

		/// <summary>
		/// When true, the network scan is suspended in OnLoad and resumed in OnClosing.
		/// </summary>
		protected bool m_suspendNetworkScan = true;
		protected virtual void OnClosing(object? sender, CancelEventArgs e)
		{
			// any is true once a row has left Inactive; done comes from CheckAllDone.
			bool any = m_treeView.DeviceNodes.Any(dn => dn.Status != DeviceNode.StatusEn.Inactive);
			bool done = CheckAllDone();

			if (any && !done)
			{

				if (TopMostMessageBox.Show(RunningMessage, tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
				{
					e.Cancel = true;
					return;
				}

				// Rows must be marked before CTS.Cancel, because SetError ignores calls after
				// cancellation.
				foreach (DeviceNode deviceNode in m_treeView.DeviceNodes)
				{
					if (deviceNode.Status != DeviceNode.StatusEn.Completed)
					{
						SetError(deviceNode, tr("Operation canceled"));
					}
				}
				CTS.Cancel();
				// Abort after a confirmed abort, OK when all started work finished, Cancel when
				// nothing was started.
				DialogResult = DialogResult.Abort;
			}
			else if (any)
			{
				DialogResult = DialogResult.OK;
			}
			else
			{
				DialogResult = DialogResult.Cancel;
			}

			if (m_suspendNetworkScan)
				NetworkScanRcpPlusDevices.Resume();

			m_updateTimer.Stop();
			BackupPassword = null;
			m_closing = true;

		}

		/// <summary>
		/// Confirmation text OnClosing shows when work is still running. Subclasses can override
		/// it.
		/// </summary>
		protected virtual string RunningMessage
		{
			get
			{
				return tr("Download in progress.") + "\n" +
																tr("If you abort the download device(s) will stand in inconsistent state.") + "\n\n" +
																tr("Do you want to abort the settings download?");
			}
		}


		/// <summary>
		/// Dir opens a folder dialog at the current path or C:\, and File opens a .ct or .xml
		/// picker. Both feed UpdateDirectories. For None nothing happens.
		/// </summary>
		protected void OnPathSelect(TextBox.ButtonInfo info) 
		{
			if (BrowseType == BrowseType.Dir)
			{
				FolderBrowserDialog folderDlg = new FolderBrowserDialog();
				folderDlg.Description = tr("Select directory:");
				if (this.Path.Length > 0)
				{
					folderDlg.SelectedPath = this.Path;
				}
				else
				{
					folderDlg.SelectedPath = @"c:\";
				}

				if (folderDlg.ShowDialog() == DialogResult.OK)
				{
					UpdateDirectories(folderDlg.SelectedPath);
				}

			}
			else if (BrowseType == BrowseType.File)
			{
				OpenFileDialog fileDlg = new OpenFileDialog();

				fileDlg.Filter = "ct files (*.ct)|*.ct|XML files (*.xml)|*.xml";
				fileDlg.FilterIndex = 1;
				fileDlg.RestoreDirectory = true;

				if (fileDlg.ShowDialog() == DialogResult.OK)
				{
					UpdateDirectories(fileDlg.FileName);
				}
			}

		}

		private void OnLoad(object? sender, EventArgs e)
		{
			if (m_suspendNetworkScan)
				NetworkScanRcpPlusDevices.Suspend();
		}
		
		/// <summary>
		/// Start is enabled only if the chosen directory or file exists, always for None, and never
		/// for any other BrowseType.
		/// </summary>
		protected void UpdateDirectories(string path)
		{
			m_pathTextBox.Text = path;
			bool isPresent = false;
			switch (BrowseType)
			{
				case BrowseType.Dir:
					isPresent = Directory.Exists(Path);
					break;
				case BrowseType.File:
					isPresent = File.Exists(Path);
					break;
				case BrowseType.None:
					isPresent = true;
					break;
				default:
					break;

			}
			m_buttonStart.Enabled = isPresent;
		}

		/// <summary>
		/// Rejects classes outside TransferSupported, and Rcpp devices reporting a version below
		/// 1024. An Rcpp device with an empty SWVersion passes. A rejected row is marked as an
		/// error.
		/// </summary>
		protected bool SettingsSupported(DeviceNode deviceNode)
		{
			if (!TransferSupported.Contains(deviceNode.Device.DeviceClassType) ||
				(deviceNode.Device.DeviceClassType == DeviceClassType.Rcpp && !String.IsNullOrEmpty(deviceNode.Device.SWVersion) && deviceNode.Device.SWVersionInt < 1024))
			{
				SetError(deviceNode, tr("Device not supported"));
				return false;
			}
			return true;
        }
        /// <summary>
        /// Ignored after disposal or cancellation. The tooltip defaults to the error text, and the
        /// call is re-posted to DeviceManager's synchronizing thread when needed.
        /// </summary>
        internal void SetError(DeviceNode deviceNode, string error, string tooltip = null)
		{
			if (IsDisposed)
			{
				return;
			}

			if (CTS.IsCancellationRequested)
			{
				return;
			}

			if (tooltip == null)
				tooltip = error;

			if (DeviceManager.SynchronizingObject.InvokeRequired)
			{
				DeviceManager.SynchronizingObject.BeginInvoke(new Action<DeviceNode, string, string>(SetError), new object[] { deviceNode, error, tooltip });
				return;
			}

			deviceNode.SetError(error, tooltip);
		}
		/// <summary>
		/// Same guards as SetError, but the status is written on the calling thread without
		/// marshaling.
		/// </summary>
		internal void SetStatus(DeviceNode deviceNode, DeviceNode.StatusEn deviceNodeStatus)
		{
			if (IsDisposed)
			{
				return;
			}

			if (CTS.IsCancellationRequested)
			{
				return;
			}

			deviceNode.Status = deviceNodeStatus;
		}

		/// <summary>
		/// True when every row is Completed or Error, and also RebootingDevice unless timerUpdate
		/// is set. An empty tree counts as done.
		/// </summary>
		protected bool IsTaskDone(bool timerUpdate = false)
		{
			return m_treeView.DeviceNodes.All(dn => dn.Status == DeviceNode.StatusEn.Completed || dn.Status == DeviceNode.StatusEn.Error || (!timerUpdate && dn.Status == DeviceNode.StatusEn.RebootingDevice));
		}

		/// <summary>
		/// Returns false while disposed or before the handle exists, even if all rows are done. The
		/// UI changes are posted with BeginInvoke, so it can be called from any thread.
		/// </summary>
		protected virtual bool CheckAllDone()
		{
			bool done = IsTaskDone();

			if (IsDisposed)
			{
				return false;
			}

			if (IsHandleCreated == false)
			{
				return false;
			}
			if (done == true)
			{
				this.BeginInvoke(() =>
				{
					m_buttonClose.Text = "";
					m_buttonClose.Text = tr("Close");

					m_buttonClose.Invalidate();
					Invalidate();

					m_useOnetimePassword.Enabled = true;
					m_sealConfig.Enabled = true;
					m_pathTextBox.Enabled = panelBrowseEnabled;

					// Auto-close only when requested, not already closing, and no row ended in
					// Error.
					if (m_closeOnDone && !m_closing)
					{
						if (!m_treeView.DeviceNodes.Any(d => d.Status == DeviceNode.StatusEn.Error))
						{
							Close();
						}
					}
				});
			}

			return done;
		}

		/// <summary>
		/// Unhooks and stops the timer before dropping it, so no tick reaches a disposed form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (m_updateTimer != null)
			{
				m_updateTimer.Elapsed -= OnUpdateTimer;
				m_updateTimer.Stop();
				m_updateTimer = null;
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);

		}

		#region Windows.Form Designer generated code
		private System.ComponentModel.IContainer components;
		protected TransferTree m_treeView;
		protected Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonStart;
		protected Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonClose;
		protected System.Windows.Forms.Panel m_panelBrowse;
		protected Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox m_pathTextBox;
		protected Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.CheckBox m_useOnetimePassword;
		protected Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.CheckBox m_sealConfig;
		protected Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox m_message;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_buttonStart = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonClose = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_panelBrowse = new System.Windows.Forms.Panel();
			this.m_message = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox(Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox.TextStyle.BottomBorder);
			this.m_pathTextBox = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox(Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox.TextStyle.BottomBorder);
			this.m_useOnetimePassword = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.CheckBox();
			this.m_sealConfig = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.CheckBox();
			this.m_panelBrowse.SuspendLayout();
			this.SuspendLayout();
			// 
			// HttpTransferDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size((int)(1000.0F * Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Scale.WinScale), (int)(600.0F * Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Scale.WinScale));

			this.m_panelBrowse.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_panelBrowse.Size = new System.Drawing.Size(this.ClientSize.Width, Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.WinUtil.REM(7.5));
			this.m_panelBrowse.Location = new System.Drawing.Point(0, this.Height - this.m_panelBrowse.Height);
			this.m_panelBrowse.Name = "m_panelBrowse";
			this.m_panelBrowse.TabIndex = 5;
			// 
			// m_buttonClose
			// 
			this.m_buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.m_buttonClose.Location = new System.Drawing.Point(this.m_panelBrowse.Width - (m_buttonClose.Width + Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.WinUtil.REM_0_5), m_panelBrowse.Height - (m_buttonClose.Height + Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.WinUtil.REM_0_5));
			this.m_buttonClose.Name = "m_buttonClose";
			this.m_buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonClose.TabIndex = 1;
			this.m_buttonClose.Text = tr("Cancel");
			this.m_buttonClose.SizeChanged += m_buttonClose_SizeChanged;
			this.m_buttonClose.DefaultChars = this.m_buttonClose.Text.Length;
			this.m_buttonClose.AdjustSize = true;
			this.m_buttonClose.UseVisualStyleBackColor = false;
			// 
			// m_buttonStart
			// 
			this.m_buttonStart.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.m_buttonStart.Location = new System.Drawing.Point(m_buttonClose.Left - (m_buttonStart.Width + Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.WinUtil.REM_0_5), m_buttonClose.Top);
			this.m_buttonStart.Name = "m_buttonStart";
			this.m_buttonStart.FlatStyle = FlatStyle.System;
			this.m_buttonStart.TabIndex = 0;
			this.m_buttonStart.Text = "Start";
			this.m_buttonStart.DefaultChars = this.m_buttonStart.Text.Length;
			this.m_buttonStart.SizeChanged += m_buttonClose_SizeChanged;
			this.m_buttonStart.AdjustSize = true;
			this.m_buttonStart.Click += new System.EventHandler(this.OnStart);
			// 
			// m_message
			// 
			this.m_message.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.m_message.Location = new System.Drawing.Point(WinUtil.REM_0_5, WinUtil.REM_0_5);
			this.m_message.Multiline = true;
			this.m_message.Name = "m_message";
			this.m_message.Width = this.Width / 2;
			this.m_message.TabIndex = 7;
			// 
			// m_pathTextBox
			// 
			this.m_pathTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.m_pathTextBox.Location = new System.Drawing.Point(WinUtil.REM_0_5, m_message.Bottom + WinUtil.REM_0_5);
			this.m_pathTextBox.Name = "m_pathTextBox";
			this.m_pathTextBox.Width = this.Width / 2;
			// The browse button is drawn and hit-tested below the text line: the box takes its style's height (Mono keeps a one-line box at its font height).
			this.m_pathTextBox.Multiline = true;
			this.m_pathTextBox.Height = this.m_pathTextBox.Style.Height;
			this.m_pathTextBox.TabIndex = 1;
			// 
			// m_sealConfig
			// 
			this.m_sealConfig.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.m_sealConfig.Location = new System.Drawing.Point(this.Width / 2 + WinUtil.REM_0_5, WinUtil.REM_0_5);
			this.m_sealConfig.Name = "m_sealConfig";
			this.m_sealConfig.TabIndex = 6;
			this.m_sealConfig.Text = "Seal configuration";
			this.m_sealConfig.UseVisualStyleBackColor = true;
			this.m_sealConfig.Visible = false;
			// 
			// m_useOnetimePassword
			// 
			this.m_useOnetimePassword.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.m_useOnetimePassword.Location = new System.Drawing.Point(this.Width / 2 + WinUtil.REM_0_5, m_sealConfig.Bottom - WinUtil.REM_0_5);
			this.m_useOnetimePassword.Name = "m_useGlobalPassword";
			this.m_useOnetimePassword.TabIndex = 6;
			this.m_useOnetimePassword.Text = "Use one time password";
			this.m_useOnetimePassword.UseVisualStyleBackColor = true;
			this.m_useOnetimePassword.Visible = false;
			// 
			// m_panelBrowse
			//
			this.m_panelBrowse.Controls.Add(this.m_message);
			this.m_panelBrowse.Controls.Add(this.m_pathTextBox);
			this.m_panelBrowse.Controls.Add(this.m_useOnetimePassword);
			this.m_panelBrowse.Controls.Add(this.m_sealConfig);
			this.m_panelBrowse.Controls.Add(this.m_buttonClose);
			this.m_panelBrowse.Controls.Add(this.m_buttonStart);
			// 
			// HttpTransferDialog
			// 
			this.Controls.Add(this.m_panelBrowse);
			this.MinimumSize = new System.Drawing.Size(this.Width, this.Height);
			this.Name = "HttpTransferDialog";
			this.Text = "Download/upload settings";
			this.m_panelBrowse.ResumeLayout(false);
			this.m_panelBrowse.PerformLayout();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Keeps Close at the bottom right of the panel and Start to its left, whenever either
		/// button resizes as its text changes.
		/// </summary>
		private void m_buttonClose_SizeChanged(object? sender, EventArgs e)
		{
			this.m_buttonClose.Location = new Point(m_panelBrowse.Width - (m_buttonClose.Width + Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.WinUtil.REM_0_5), m_panelBrowse.Height - (m_buttonClose.Height + Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.WinUtil.REM_0_5));
			this.m_buttonStart.Location = new Point(m_buttonClose.Left - (m_buttonStart.Width + Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.WinUtil.REM_0_5), m_buttonClose.Top);
		}

		#endregion
	}
}

/*
 * Edits a custom tour on the connected devices. The left list holds up to 50 tour slots in order,
 * the right list holds the pre-position scenes not flagged as deleted, and the buttons move scenes
 * between and within the two lists. Download reads every slot, plus each scene's tour, title and
 * deleted values, from every device; SetValue counts each answer, and CheckReceiveStatus fills
 * both lists once all reads are in. Upload first sends the custom-reset read; once its answers are
 * counted, a second timer builds one write per listed scene and sends them in batches of ten, with
 * ValueWritten and CheckSaveStatus advancing through the batches. CreateControls must run before
 * the other calls, and LoadValues sizes the scene arrays that Download needs.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.BiComTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	public class G4adCustomTourControl
		: System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Looks up the text's translation under the "G4adCustomTour" context.
		/// </summary>
		private static string tr(string text)
		{
			return Translator.Translate("G4adCustomTour", text);
		}

		//--- Properties ---
		private bool m_sendRequestDone = true;
		/// <summary>
		/// Devices captured by the last Download; the reset command and the upload writes go to
		/// this same set.
		/// </summary>
		private ArrayList m_devices = new ArrayList();
		private G4adCustomTour m_parent;  
		/// <summary>
		/// Answers counted by SetValue, compared with the number of issued reads in
		/// CheckReceiveStatus.
		/// </summary>
		private int m_receivedCount;
		private int m_valuesToReceive;
		/// <summary>
		/// Writes acknowledged in the current batch versus writes issued in it; both start over for
		/// each batch.
		/// </summary>
		private int m_savedCount;
		private int m_valuesToSave;
		/// <summary>
		/// Errors reported through RWError; added to the counted answers to detect a run that ended
		/// with errors.
		/// </summary>
		private int m_rwErrorCount;
		/// <summary>
		/// False while a batch of writes is being issued, so CheckSaveStatus cannot close the batch
		/// early.
		/// </summary>
		private bool m_sendDone;
		/// <summary>
		/// Number of tour slots; bounds both the slot reads and the length of the added-scenes
		/// list.
		/// </summary>
		private const int SlotCount = 50;
		/// <summary>
		/// Replaced in LoadValues by the scene count for the current devices; every loop over
		/// scenes uses it.
		/// </summary>
		int SceneCount = 99;  
		/// <summary>
		/// Index in m_commands of the next write to send; the upload is finished when it reaches
		/// the command count.
		/// </summary>
		private int m_valuesToSaveIndex;
		/// <summary>
		/// Holds the reads built by Download, later replaced by the writes built in
		/// CreateUploadList.
		/// </summary>
		private ArrayList m_commands = new ArrayList();
		/// <summary>
		/// Runs Download or Upload on its tick after a button click.
		/// </summary>
		private System.Windows.Forms.Timer m_ioTimer;
		/// <summary>
		/// Starts the write phase after the reset answers of an upload are counted.
		/// </summary>
		private System.Windows.Forms.Timer m_resetTimer;
		/// <summary>
		/// Set while the custom-reset command is in flight; makes CheckReceiveStatus skip filling
		/// the lists.
		/// </summary>
		private bool m_prePositonsCustomReset;
		/// <summary>
		/// Marks a reset that belongs to an upload, so its completion leads on to the writes.
		/// </summary>
		private bool m_uploadRunning;
		/// <summary>
		/// Chooses Download (true) or Upload (false) for the next I/O timer tick.
		/// </summary>
		private bool m_ioTimerLoadValues = true;  
		/// <summary>
		/// Per-scene arrays indexed by scene number minus one; null when LoadValues finds no
		/// scenes.
		/// </summary>
		private UInt16ValueContainer[] m_ivcPrepositionTour;
		private StringValueContainer[] m_svcPrepositionTitle;
		/// <summary>
		/// Per-scene deleted flag; only scenes reading 0 appear in the available list.
		/// </summary>
		private UInt16ValueContainer[] m_ivcPrepositionSceneDeleted;
		/// <summary>
		/// Per-slot tour values; the low byte holds the scene number, and 0 marks an empty slot.
		/// </summary>
		private UInt16ValueContainer[] m_ivcTourBSlot = new UInt16ValueContainer[SlotCount];
		//--- Controls ---
		private System.Windows.Forms.ListView m_listViewAddedScenes;
		private System.Windows.Forms.ListView m_listViewAvailableScenes;
		private System.Windows.Forms.ColumnHeader m_columnHeaderAddedScenes;
		private System.Windows.Forms.ColumnHeader m_columnHeaderAvailableScenes;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonLeft;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonRight;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonUp;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonDown;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonReset;			
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonDownload;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonUpload;
		/// <summary> 
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		//------------
		// CONSTRUCTOR
		//------------
		public G4adCustomTourControl(G4adCustomTour parent)
		{
			// Dieser Aufruf ist für den Windows Form-Designer erforderlich.
			InitializeComponent();
			// Replaces the designer's fixed texts with translated ones, so this must follow
			// InitializeComponent.
			m_columnHeaderAddedScenes.Text = tr("Added Scenes");
			m_columnHeaderAvailableScenes.Text = tr("Available Scenes");
			m_buttonReset.Text = tr("Reset");
			m_buttonDownload.Text = tr("Download");
			m_buttonUpload.Text = tr("Upload");
			m_parent = parent;
		}

		//-----------------
		// PUBLIC METHODES
		//-----------------
		/// <summary> 
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		//-----------------
		// PRIVATE METHODES
		//-----------------
		#region Vom Komponenten-Designer generierter Code

		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{             
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(G4adCustomTourControl));
			this.m_listViewAddedScenes = new System.Windows.Forms.ListView();
			this.m_columnHeaderAddedScenes = new System.Windows.Forms.ColumnHeader();
			this.m_listViewAvailableScenes = new System.Windows.Forms.ListView();
			this.m_columnHeaderAvailableScenes = new System.Windows.Forms.ColumnHeader();
			this.m_buttonLeft = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonRight = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonUp = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonDown = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonReset = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonDownload = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonUpload = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.SuspendLayout();
			// 
			// m_listViewAddedScenes
			// 
			this.m_listViewAddedScenes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																									 this.m_columnHeaderAddedScenes});
			
			this.m_listViewAddedScenes.HideSelection = false;
			this.m_listViewAddedScenes.Location = new System.Drawing.Point(0, 0);
			this.m_listViewAddedScenes.MultiSelect = false;
			this.m_listViewAddedScenes.Name = "m_listViewAddedScenes";
			this.m_listViewAddedScenes.Size = new System.Drawing.Size(121, 248);
			this.m_listViewAddedScenes.TabIndex = 0;
			this.m_listViewAddedScenes.UseCompatibleStateImageBehavior = false;
			this.m_listViewAddedScenes.View = System.Windows.Forms.View.Details;
			// 
			// m_columnHeaderAddedScenes
			// 
			this.m_columnHeaderAddedScenes.Text = "Added Scenes";
			this.m_columnHeaderAddedScenes.Width = 116;
			// 
			// m_listViewAvailableScenes
			// 
			this.m_listViewAvailableScenes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																										 this.m_columnHeaderAvailableScenes});
			
			this.m_listViewAvailableScenes.HideSelection = false;
			this.m_listViewAvailableScenes.Location = new System.Drawing.Point(176, 0);
			this.m_listViewAvailableScenes.MultiSelect = false;
			this.m_listViewAvailableScenes.Name = "m_listViewAvailableScenes";
			this.m_listViewAvailableScenes.Size = new System.Drawing.Size(121, 248);
			this.m_listViewAvailableScenes.TabIndex = 1;
			this.m_listViewAvailableScenes.UseCompatibleStateImageBehavior = false;
			this.m_listViewAvailableScenes.View = System.Windows.Forms.View.Details;
			// 
			// m_columnHeaderAvailableScenes
			// 
			this.m_columnHeaderAvailableScenes.Text = "Available Scenes";
			this.m_columnHeaderAvailableScenes.Width = 117;
			// 
			// m_buttonLeft
			// 
			this.m_buttonLeft.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonLeft.Image")));
			this.m_buttonLeft.Location = new System.Drawing.Point(136, 88);
			this.m_buttonLeft.Name = "m_buttonLeft";
			this.m_buttonLeft.Size = new System.Drawing.Size(32, 32);
			this.m_buttonLeft.TabIndex = 2;
			
			this.m_buttonLeft.Click += new System.EventHandler(this.m_buttonLeft_Click);
			// 
			// m_buttonRight
			// 
			this.m_buttonRight.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonRight.Image")));
			this.m_buttonRight.Location = new System.Drawing.Point(136, 128);
			this.m_buttonRight.Name = "m_buttonRight";
			this.m_buttonRight.Size = new System.Drawing.Size(32, 32);
			this.m_buttonRight.TabIndex = 3;
			
			this.m_buttonRight.Click += new System.EventHandler(this.m_buttonRight_Click);
			// 
			// m_buttonUp
			// 
			this.m_buttonUp.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonUp.Image")));
			this.m_buttonUp.Location = new System.Drawing.Point(24, 256);
			this.m_buttonUp.Name = "m_buttonUp";
			this.m_buttonUp.Size = new System.Drawing.Size(32, 32);
			this.m_buttonUp.TabIndex = 4;
			
			this.m_buttonUp.Click += new System.EventHandler(this.m_buttonUp_Click);
			// 
			// m_buttonDown
			// 
			this.m_buttonDown.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonDown.Image")));
			this.m_buttonDown.Location = new System.Drawing.Point(64, 256);
			this.m_buttonDown.Name = "m_buttonDown";
			this.m_buttonDown.Size = new System.Drawing.Size(32, 32);
			this.m_buttonDown.TabIndex = 5;
			
			this.m_buttonDown.Click += new System.EventHandler(this.m_buttonDown_Click);
			// 
			// m_buttonReset
			// 
			this.m_buttonReset.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonReset.Location = new System.Drawing.Point(0, 304);
			this.m_buttonReset.Name = "m_buttonReset";
			this.m_buttonReset.Size = new System.Drawing.Size(75, 23);
			this.m_buttonReset.TabIndex = 6;
			this.m_buttonReset.Text = "Reset";
			
			this.m_buttonReset.Click += new System.EventHandler(this.m_buttonReset_Click);
			// 
			// m_buttonDownload
			// 
			this.m_buttonDownload.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonDownload.Location = new System.Drawing.Point(112, 304);
			this.m_buttonDownload.Name = "m_buttonDownload";
			this.m_buttonDownload.Size = new System.Drawing.Size(75, 23);
			this.m_buttonDownload.TabIndex = 7;
			this.m_buttonDownload.Text = "Download";
			
			this.m_buttonDownload.Click += new System.EventHandler(this.m_buttonDownload_Click);
			// 
			// m_buttonUpload
			// 
			this.m_buttonUpload.Enabled = false;
			this.m_buttonUpload.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonUpload.Location = new System.Drawing.Point(224, 304);
			this.m_buttonUpload.Name = "m_buttonUpload";
			this.m_buttonUpload.Size = new System.Drawing.Size(75, 23);
			this.m_buttonUpload.TabIndex = 8;
			this.m_buttonUpload.Text = "Upload";
			
			this.m_buttonUpload.Click += new System.EventHandler(this.m_buttonUpload_Click);
			// 
			// G4adCustomTourControl
			// 
			this.Controls.Add(this.m_buttonUpload);
			this.Controls.Add(this.m_buttonDownload);
			this.Controls.Add(this.m_buttonReset);
			this.Controls.Add(this.m_buttonDown);
			this.Controls.Add(this.m_buttonUp);
			this.Controls.Add(this.m_buttonRight);
			this.Controls.Add(this.m_buttonLeft);
			this.Controls.Add(this.m_listViewAvailableScenes);
			this.Controls.Add(this.m_listViewAddedScenes);
			this.Name = "G4adCustomTourControl";
			this.Size = new System.Drawing.Size(304, 328);
			
			
			this.ResumeLayout(false);
		}
		#endregion
		// PUBLIC
		public void CreateControls()
		{
			// Value Countainer
			for (int i = 0; i < SlotCount;i++)
			{
				// Creates every slot container and both timers; Download, Reset and SetValue
				// dereference these.
				m_ivcTourBSlot[i] = new UInt16ValueContainer();
			}

			// IO 
			m_ioTimer = new System.Windows.Forms.Timer();
			// Both timers stop themselves in their Tick handler, so each Start yields a single
			// deferred call.
			m_ioTimer.Interval = 100;   // ms
			m_ioTimer.Tick += new System.EventHandler(IoTimerEventProcessor);

			// ResetTimer 
			m_resetTimer = new System.Windows.Forms.Timer();
			m_resetTimer.Interval = 100;   // ms
			m_resetTimer.Tick += new System.EventHandler(ResetTimerEventProcessor);

		}
		/// <summary>
		/// Counts a completed slot write and re-checks the batch; other ids, and everything while
		/// the parent is missing or frozen, are ignored.
		/// </summary>
		public void ValueWritten(string id)
		{
			if (m_parent == null || m_parent.State == ControlState.Freeze)
				return;

			if (id.CompareTo("bicom:0006018501us&81") == 0)
			{
				m_savedCount++;
				ProgressDialog.Instance.Value++;
				CheckSaveStatus();
				return;
			}
		}
		// PRIVATE
		private void InitGUI()
		{
			// Fills both lists from the downloaded values, then enables Upload. A slot value of
			// 0x0305 gives scene 5 from the low byte, shown with title index 4, or as
			// "Pre-position 5" when that title is empty or starts with a null character. The Tag
			// keeps the 1-based scene number that the upload writes back.
			ProgressDialog.KillDialog();
			int index = 0;

			// populate SelectedScenes
			for (int i = 0; i < SlotCount; i++)
			{
				if (!m_ivcTourBSlot[i].MultipleValue)
				{
					index = m_ivcTourBSlot[i].Value & 0xFF;
					// Skips empty slots (0) and scene numbers beyond the title array.
					if (index > 0 && index - 1 <  m_svcPrepositionTitle.Length)
					{
						ListViewItem lvi = null;
						// populate title
						if (m_svcPrepositionTitle[index - 1].Value.Length > 0 && !m_svcPrepositionTitle[index - 1].Value.StartsWith("\0"))
							lvi = m_listViewAddedScenes.Items.Add(m_svcPrepositionTitle[index - 1].Value);
						else
							lvi = m_listViewAddedScenes.Items.Add(tr("Pre-position ") + index.ToString());
						lvi.Tag = index;
					}
				}
			}
			// populate AvailableScenes
			for (int i = 0; i < SceneCount; i++) 
			{
				// Containers flagged MultipleValue are left out of the list.
				if (!m_ivcPrepositionSceneDeleted[i].MultipleValue)
				{
					if (m_ivcPrepositionSceneDeleted[i].Value == 0) // 0 = not deleted
					{
						if (!m_svcPrepositionTitle[i].MultipleValue)
						{
							ListViewItem lvi = null;
							// populate title
							if (m_svcPrepositionTitle[i].Value.Length > 0 && !m_svcPrepositionTitle[i].Value.StartsWith("\0"))
								lvi = m_listViewAvailableScenes.Items.Add(m_svcPrepositionTitle[i].Value);
							else
								lvi = m_listViewAvailableScenes.Items.Add(tr("Pre-position ") + (i + 1).ToString()
								);
							lvi.Tag = (i + 1);
						}
					}
				}
			}
			m_buttonUpload.Enabled = true;
		}
		/// <summary>
		/// Only freezing has an effect: it closes the progress dialog.
		/// </summary>
		public void Freeze(bool on)  
		{  
			if (!on)  
				return;
			Britetec.VidosLite.ConfigManager.Dialogs.ProgressDialog.KillDialog();
		}
		public void LoadValues()
		{
			// Reads the scene count for the current devices. A count of zero drops all scene
			// arrays, which makes Download stop after resetting the slots. Arrays are rebuilt only
			// when missing or too short, so a smaller count keeps the longer arrays.
			SceneCount = DynLayoutTools.GetG4ADMaxScenes(m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList());
			// dispose of dynamic resources if no G4ad device is available 
			if (SceneCount == 0)  
			{ 
				m_ivcPrepositionTour = null;
				m_svcPrepositionTitle = null;
				m_ivcPrepositionSceneDeleted = null;
				return; 
			}
			if (m_ivcPrepositionTour == null || m_ivcPrepositionTour.Length < SceneCount)
			{
				m_ivcPrepositionTour = new UInt16ValueContainer[SceneCount];
				for (int i = 0; i < SceneCount; i++) 
				{
					m_ivcPrepositionTour[i] = new UInt16ValueContainer();
				}
			}
			if (m_svcPrepositionTitle == null || m_svcPrepositionTitle.Length < SceneCount)
			{
				m_svcPrepositionTitle = new StringValueContainer[SceneCount];
				for (int i = 0; i < SceneCount; i++) 
				{
					m_svcPrepositionTitle[i] = new StringValueContainer();
				}
			}
			if (m_ivcPrepositionSceneDeleted == null || m_ivcPrepositionSceneDeleted.Length < SceneCount)
			{
				m_ivcPrepositionSceneDeleted = new UInt16ValueContainer[SceneCount];
				for (int i = 0; i < SceneCount; i++) 
				{
					m_ivcPrepositionSceneDeleted[i] = new UInt16ValueContainer();
				}
			}
			// Tells the parent the values are ready; no device reads happen here.
			m_parent.SendEventValueReceived();
		}  
		private void Download()
		{  
			// Captures the target devices, clears all values and both lists, then queues one read
			// per slot and three per scene. With 99 scenes this is 50 + 297 = 347 commands, each
			// sent to every device.
			System.Collections.Generic.IEnumerable<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice> devs = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices;
			if (null == devs) 
				return;
			m_uploadRunning = false;
			m_devices.Clear();
			m_commands.Clear();
			System.Collections.IEnumerator dev1 = devs.GetEnumerator();
			while (dev1.MoveNext())
			{
				IDevice dev = (IDevice)dev1.Current;
				if (dev != null)
					m_devices.Add(dev);
			}
			for (int i = 0; i < SlotCount; i++)
				m_ivcTourBSlot[i].Reset();
			// only go on when there is a G4ad device
			if (m_ivcPrepositionTour == null || 
				m_svcPrepositionTitle == null || 
				m_ivcPrepositionSceneDeleted == null) 
				return;
			for (int i = 0; i < SceneCount; i++)
			{
				m_ivcPrepositionTour[i].Reset();
				m_svcPrepositionTitle[i].Reset();
				m_ivcPrepositionSceneDeleted[i].Reset();
			}
			m_listViewAddedScenes.Items.Clear();
			m_listViewAvailableScenes.Items.Clear();
			m_prePositonsCustomReset = false;
			m_receivedCount = 0;
			m_valuesToReceive = 0;
			m_rwErrorCount = 0;
			for (int i = 0; i < SlotCount; i++)
				m_commands.Add(new Command("bicom:0006018501us&81", (UInt16)i, i));
			for (int i = 0; i < SceneCount; i++)
			{
				// Scene reads address instance i and return i as vo.iTag.
				m_commands.Add(new Command(BiComValue.SetIdInstance("bicom:0006200B01us", i), i)); // PrepositionTourPrepositionTourBell
				m_commands.Add(new Command(BiComValue.SetIdInstance("bicom:0006200201s", i), i)); // PrepositionTourPrepositionTitle
				m_commands.Add(new Command(BiComValue.SetIdInstance("bicom:0006200701us", i), i)); // PrepositionTourPrepositionTourBellConfigured
			}
			ProgressDialog.Instance.Value = 0;
			// The progress maximum is the command count multiplied by the parent's RequestCount.
			ProgressDialog.Instance.Maximum = m_commands.Count * m_parent.RequestCount;
			ProgressDialog.Instance.Show();
			LoadValuesPriv();
		}  
		private void LoadValuesPriv()
		{ 
			// Sends every queued read to every device and counts them. m_sendRequestDone stays
			// false during the loop, so answers arriving meanwhile cannot complete the download
			// early. The final CheckReceiveStatus catches the case where every answer arrived
			// before the flag was set; with no devices it finishes at once.
			m_valuesToReceive = 0;
			m_sendRequestDone = false;
			System.Collections.IEnumerator command = m_commands.GetEnumerator();
			while (command.MoveNext())
			{
				Command cmd = (Command)command.Current;
				if (cmd == null || cmd.Cmd.Length == 0)
				{
					continue;
				}
				System.Collections.IEnumerator dev1 = m_devices.GetEnumerator();
				while (dev1.MoveNext())
				{
					IDevice dev = (IDevice)dev1.Current;
					if (dev != null)
					{
						m_valuesToReceive++;
						// Commands built with a payload use the big-endian payload overload;
						// others send only the id.
						if (cmd.PayloadSet)
							dev.ReadBiComValue(cmd.Cmd, cmd.Payload, Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte.ByteOrder.BigEndian, m_parent.GetValueOptions().IntTag(cmd.ID));
						else
							dev.ReadBiComValue(cmd.Cmd, m_parent.GetValueOptions().IntTag(cmd.ID));
					}
				}
			}
			m_sendRequestDone = true;
			CheckReceiveStatus();
		}
		private void Upload()
		{ 
			// Starts an upload by sending the custom-reset command; the writes follow only after
			// its answers are counted.
			m_uploadRunning = true;
			// CREATE RESET OF PREPOSITIONTOUR
			m_prePositonsCustomReset = true;
			SendCmd("bicom:0006018080us");
		}
		private void CreateUploadList()
		{
			// Builds one write per listed scene, in list order, and starts the first batch.
			m_commands.Clear();
			m_valuesToSave = 0;
			m_savedCount = 0;
			m_valuesToSaveIndex = 0;
			m_rwErrorCount = 0;
			int Slot = 0;
			ListViewItem lvi = null;
			System.Collections.IEnumerator dev1 = m_listViewAddedScenes.Items.GetEnumerator();
			while (dev1.MoveNext())
			{
				lvi = (ListViewItem)dev1.Current;
				if (lvi != null)
				{
					// The slot goes in the high byte and the scene number in the low byte: scene 7
					// in the third row gives (2 << 8) | 7 = 519.
					int payload = Slot << 8;
					payload |= (int)lvi.Tag;
					m_commands.Add(new Command(BiComValue.SetOperation("bicom:0006018501us&81", 3), (UInt16)payload, Slot));				
					Slot++;
				}
			}
			ProgressDialog.Instance.Value = 0;
			ProgressDialog.Instance.Maximum = m_commands.Count * m_parent.RequestCount;
			ProgressDialog.Instance.Show();
			UploadValuesContingent();
		}
		private void UploadValuesContingent()
		{ 
			// Sends up to ten commands, each to every device, counting them in m_valuesToSave.
			// CheckSaveStatus calls this method again whenever a batch is fully acknowledged,
			// until the index reaches the command count; for example, 23 scenes go out as batches
			// of 10, 10 and 3.
			m_valuesToSave = 0;
			m_sendDone = false;
			// send at most 10 commands per batch
			for (int i = 0; i < 10; i++)
			{
				if (m_valuesToSaveIndex >= m_commands.Count)
				{
					break;
				}
				Command cmd = (Command)m_commands[m_valuesToSaveIndex];
				if (cmd != null && cmd.Cmd.Length > 0)
				{
					System.Collections.IEnumerator dev1 = m_devices.GetEnumerator();
					while (dev1.MoveNext())
					{
						IDevice dev = (IDevice)dev1.Current;
						if (dev != null)
						{
							m_valuesToSave++;
							dev.WriteBiComValue(cmd.Cmd, cmd.Payload, m_parent.GetValueOptions().IntTag(cmd.ID));
						}
					}
					m_valuesToSaveIndex++;
				}
			}
			m_sendRequestDone = true;
			m_sendDone = true;
			CheckSaveStatus();
		}
		/// <summary>
		/// One queued request: an id string, an optional 16-bit payload, and an ID that travels as
		/// the value options' integer tag. PayloadSet is true only when a payload is given to the
		/// constructor.
		/// </summary>
		public class Command
		{
			public Command() {}
			public Command(string cmd) { Cmd = cmd; }
            public Command(string cmd, int id)
            {
                Cmd = cmd;
                ID = id;
            }
            public Command(string cmd, UInt16 payload, int id)
                {
				Cmd = cmd;
				Payload = payload;
				PayloadSet = true;
				ID = id;
			}
			public string Cmd = "";
			public UInt16 Payload;
			public bool PayloadSet;
			public int ID;
		}
		private void SendCmd(string cmd)
		{
			// Sends one id as a read to every captured device and tracks the answers the same way
			// as a download, so CheckReceiveStatus sees its completion; with no devices it
			// completes immediately.
			m_receivedCount = 0;
			m_valuesToReceive = 0;
			m_sendRequestDone = false;
			System.Collections.IEnumerator dev1 = m_devices.GetEnumerator();
			while (dev1.MoveNext())
			{
				IDevice dev = (IDevice)dev1.Current;
				if (dev != null)
				{
					m_valuesToReceive++;
					dev.ReadBiComValue(cmd, m_parent.GetValueOptions(cmd));
				}
			}
			m_sendRequestDone = true;
			CheckReceiveStatus();
		}
		public void Reset()
		{
			// Clears counters, flags, all value containers and both lists, and closes the progress
			// dialog; the captured devices and commands are kept.
			m_valuesToReceive = 0;
			m_savedCount = 0;
			m_valuesToSave = 0;
			m_receivedCount = 0;
			m_rwErrorCount = 0;
			m_uploadRunning = false;
			m_prePositonsCustomReset = false;
			ProgressDialog.KillDialog();
			for (int i = 0; i < SlotCount; i++)
				m_ivcTourBSlot[i].Reset();
			// only reset when there is a G4ad device
			if (m_ivcPrepositionTour != null && 
				m_svcPrepositionTitle != null && 
				m_ivcPrepositionSceneDeleted != null) 
			{
				for (int i = 0; i < SceneCount; i++)
				{
					m_ivcPrepositionTour[i].Reset();
					m_svcPrepositionTitle[i].Reset();
					m_ivcPrepositionSceneDeleted[i].Reset();
				}
			}
			m_listViewAddedScenes.Items.Clear();
			m_listViewAvailableScenes.Items.Clear();
		}
		public void SetValue(string id, Object val, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo)
		{
			// Routes each answer by id into the container at vo.iTag and counts it. A value that
			// fails to convert still counts, so the run can finish, but a null value does not
			// count. Answers to the reset command count without moving the progress bar.
			if (id.StartsWith("bicom:"))
			{
				if (vo == null)
					return;
				if (id.CompareTo("bicom:0006018501us&81") == 0) // PrepositionTourConfigure
				{
					if (val == null)
						return;
					try
					{
						m_ivcTourBSlot[vo.iTag].Value = Convert.ToUInt16(val);
					}
					catch
					{
					}
					m_receivedCount++;
					ProgressDialog.Instance.Value++;
					CheckReceiveStatus();
					return;
				}
				else if (Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom.BiCom.RegexPrepositionTour.Match(id).Success) // PrepositionTourPrepositionTourBell
				{
					if (val == null)
						return;
					try
					{
						m_ivcPrepositionTour[vo.iTag].Value = Convert.ToUInt16(val);
					}
					catch
					{
					}
					m_receivedCount++;
					ProgressDialog.Instance.Value++;
					CheckReceiveStatus();
					return;
				}
				else if (Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom.BiCom.RegexPrepositionTitle.Match(id).Success) // PrepositionTourPrepositionTitle
				{
					if (val == null)
						return;
					try
					{
						m_svcPrepositionTitle[vo.iTag].Value = val.ToString();
					}
					catch
					{
					}

					m_receivedCount++;
					ProgressDialog.Instance.Value++;
					CheckReceiveStatus();
					return;
				}
				else if (Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom.BiCom.RegexPrepositionSceneDeleted.Match(id).Success) // PrepositionTourPrepositionTourBellConfigured  
				{
					if (val == null)
						return;
					try
					{
						m_ivcPrepositionSceneDeleted[vo.iTag].Value = Convert.ToUInt16(val);
					}
					catch
					{
					}
					m_receivedCount++;
					ProgressDialog.Instance.Value++;
					CheckReceiveStatus();
					return;
				} 
				else if (id.CompareTo("bicom:0006018080us") == 0) // PrepositionTourPrepositionCustomReset
				{
					m_receivedCount++;
					CheckReceiveStatus();
				}
			}
		}
		// event adds methodes
		private void AddScene()
		{
			// Copies the selected available scene into the tour, after the selected tour row or at
			// the end. Nothing happens when the tour already holds 50 scenes or already has a row
			// with the same text; duplicates are judged by displayed text, not by scene number.
			if (m_listViewAvailableScenes.SelectedItems.Count != 1) return;
			if (m_listViewAddedScenes.Items.Count >= SlotCount) return;
			ListViewItem srcLvi = m_listViewAvailableScenes.SelectedItems[0];
			if (srcLvi == null)
				return;
			int srcSceneIndNr = (int)srcLvi.Tag;
			if (srcSceneIndNr < 0)
				return;
			ListViewItem destLvi = null;
			// check if scene is in list
			System.Collections.IEnumerator dev1 = m_listViewAddedScenes.Items.GetEnumerator();
			while (dev1.MoveNext())
			{
				destLvi = (ListViewItem)dev1.Current;
				if (destLvi.Text == srcLvi.Text)
					return;
			}
			// check if scene is selected
			if (m_listViewAddedScenes.SelectedIndices.Count > 0)
			{
				int pos = m_listViewAddedScenes.SelectedIndices[m_listViewAddedScenes.SelectedIndices.Count - 1];
				destLvi = m_listViewAddedScenes.Items.Insert(pos + 1, srcLvi.Text);
				destLvi.Tag = (int)srcLvi.Tag;
				return;
			}
			// add to end of list
			destLvi = m_listViewAddedScenes.Items.Add(srcLvi.Text);
			destLvi.Tag = (int)srcLvi.Tag;	
		}
		private void RemoveScene()
		{
			// Removes the selected tour row; the scene remains in the available list.
			if (m_listViewAddedScenes.SelectedItems.Count != 1) return;
			ListViewItem lvi = m_listViewAddedScenes.SelectedItems[0];
			if (lvi == null)
				return;
			m_listViewAddedScenes.Items.Remove(lvi);
		}
		private void MoveSceneUp()
		{
			// Swaps text and tag with the row above instead of moving the item, then selects that
			// row so the selection follows the scene; the top row stays put.
			if (m_listViewAddedScenes.SelectedItems.Count != 1) return;
			ListViewItem lvi = m_listViewAddedScenes.SelectedItems[0];
			if (lvi == null || lvi.Index == 0)
				return;
			ListViewItem lvi2 = m_listViewAddedScenes.Items[lvi.Index - 1];
			if (lvi2 == null)
				return;
			string text = lvi2.Text;
			int tag = (int)lvi2.Tag;
			lvi2.Text = lvi.Text;
			lvi2.Tag = (int)lvi.Tag;
			lvi.Text = text;
			lvi.Tag = tag;
			lvi2.Selected = true;
		}
		private void MoveSceneDown()
		{
			// Mirror of MoveSceneUp: swaps with the row below, and the last row stays put.
			if (m_listViewAddedScenes.SelectedItems.Count != 1) return;
			ListViewItem lvi = m_listViewAddedScenes.SelectedItems[0];
			if (lvi == null || lvi.Index == m_listViewAddedScenes.Items.Count - 1)
				return;
			ListViewItem lvi2 = m_listViewAddedScenes.Items[lvi.Index + 1];
			if (lvi2 == null)
				return;
			string text = lvi2.Text;
			int tag = (int)lvi2.Tag;
			lvi2.Text = lvi.Text;
			lvi2.Tag = (int)lvi.Tag;
			lvi.Text = text;
			lvi.Tag = tag;
			lvi2.Selected = true;
		}
		private void ResetScene()
		{
			// After confirmation, empties the tour list and sends the custom-reset command.
			// m_uploadRunning stays false, so when the answers are counted CheckReceiveStatus
			// neither refills the lists nor starts writes.
			DialogResult result = TopMostMessageBox.Show(tr("Are you sure you want to reset the custom tour?") + "\n" + tr("All saved positions will be lost."), tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (result == DialogResult.No) return;
			m_listViewAddedScenes.Items.Clear();
			m_prePositonsCustomReset = true;
			SendCmd("bicom:0006018080us");
		}
		// ERROR HANDLING
		public void RWError(string id, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo)
		{
			// ignore errors, which don't belong to custom tour
			if (vo.sTag != "bicom:0006018501us&81" && // PrepositionTourConfigure
				!Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom.BiCom.RegexPrepositionTour.Match(vo.sTag).Success && // PrepositionTourPrepositionTourBell
				!Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom.BiCom.RegexPrepositionTitle.Match(vo.sTag).Success && // PrepositionTourPrepositionTitle
				!Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom.BiCom.RegexPrepositionSceneDeleted.Match(vo.sTag).Success && // PrepositionTourPrepositionTourBellConfigured 
				vo.sTag != "bicom:0006018080us" // PrepositionTourPrepositionCustomReset
				)
				return;

			// Only errors for the tour's own ids reach this point. Each one closes the progress
			// dialog and is counted, then the matching status check runs, so a run whose answers
			// plus errors reach the expected count sets the parent's ReadWriteError.
			ProgressDialog.KillDialog();
			m_rwErrorCount++;
			if (vo.IsReadOperation)
				CheckReceiveStatus();
			else
				CheckSaveStatus();
		}
		// EVENT PROCESSING METHODES
		private void IoTimerEventProcessor(Object myObject, System.EventArgs myEventArgs) 
		{      
			// Stopping first makes the tick act once per Start.
			m_ioTimer.Stop(); 
			if (m_ioTimerLoadValues)
				Download();
			else
				Upload();
		}
		private void ResetTimerEventProcessor(Object myObject, System.EventArgs myEventArgs) 
		{      
			// Starts the write phase from a timer tick rather than inside the answer callback that
			// completed the reset.
			m_resetTimer.Stop(); 
			CreateUploadList();
		}
		private void m_buttonLeft_Click(object sender, System.EventArgs e)
		{
			AddScene();
		}
		private void m_buttonRight_Click(object sender, System.EventArgs e)
		{
			RemoveScene();
		}
		private void m_buttonUp_Click(object sender, System.EventArgs e)
		{
			MoveSceneUp();
		}
		private void m_buttonDown_Click(object sender, System.EventArgs e)
		{
			MoveSceneDown();
		}
		private void m_buttonReset_Click(object sender, System.EventArgs e)
		{
			ResetScene();
		}
		private void m_buttonDownload_Click(object sender, System.EventArgs e)
		{
			m_ioTimerLoadValues = true;
			m_ioTimer.Start();
		}
		private void m_buttonUpload_Click(object sender, System.EventArgs e)
		{
			// Upload stays disabled until the last batch is acknowledged or new values are shown.
			m_buttonUpload.Enabled = false;
			m_ioTimerLoadValues = false;
			m_ioTimer.Start();          
		}
		/// <summary>
		/// Decides when a read phase ends. When every issued read is answered, a plain download
		/// fills the lists, a reset belonging to an upload starts the reset timer, and a reset from
		/// the Reset button stops there. When errors make up the difference, only the parent's
		/// error flag is set; for example, 347 reads with 345 answers and 2 errors sets the flag.
		/// </summary>
		private void CheckReceiveStatus()
		{
			if (m_receivedCount == m_valuesToReceive && m_sendRequestDone == true)
			{
				// Cleared so a later callback cannot match the same count again.
				m_receivedCount = 0;
				if (m_prePositonsCustomReset)
				{
					if (m_uploadRunning)
					{
						m_uploadRunning = false;
						m_resetTimer.Start();
					}
				}
				else
				{
					InitGUI();
				}
			}
			else if (m_receivedCount + m_rwErrorCount == m_valuesToReceive && m_sendRequestDone == true)
			{
				m_parent.ReadWriteError = true;
			}
		}
		/// <summary>
		/// Ends a batch once all its writes are acknowledged, then either sends the next batch or
		/// closes the dialog and re-enables Upload. When errors make up the difference, it only
		/// sets the parent's error flag, so no further batch is sent.
		/// </summary>
		public void CheckSaveStatus()
		{
			if (m_savedCount == m_valuesToSave && m_sendDone == true)
			{
				m_savedCount = 0;
				if (m_valuesToSaveIndex != m_commands.Count)
				{
					UploadValuesContingent();
				}
				else 
				{
					ProgressDialog.KillDialog();
					m_buttonUpload.Enabled = true;
				}
			}
			else if (m_savedCount + m_rwErrorCount == m_valuesToSave && m_sendDone == true)
			{
				m_parent.ReadWriteError = true;
			}
		}
	}
}

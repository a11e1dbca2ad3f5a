/*
 * Edits the title and tour flag of one numbered pre-position on every device in the parent's
 * target list. LoadValues fills the selector from the device limit, sends three reads per device
 * and keeps the panel disabled until CheckReceive has counted every reply. Title edits are written
 * after a one-second pause and tour changes are written at once. CheckSaveStatus counts the write
 * confirmations and, after a tour write, reloads through the parent. Read and write errors are
 * counted in the same way, and the parent's ReadWriteError is set once replies plus errors cover
 * all requests.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	public class G4adPrePositionControl: System.Windows.Forms.FlowLayoutPanel
  {
    
     /// <summary>
     /// Owning dynamic control; it supplies the device list, value options and request count, and
     /// its LoadValues is used for reloads.
     /// </summary>
     private   G4adPrePosition			m_parent;
		 
     /// <summary>
     /// While true, the change handlers ignore events, so filling fields from device replies does
     /// not start a save.
     /// </summary>
     private   bool							m_init					= true;
		 /// <summary>
		 /// False while read requests are still being sent, so replies that arrive during the send
		 /// loop cannot finish the load early.
		 /// </summary>
		 private   bool							m_sendRequestDone		= true;
		 
     private   int							m_receivedCount;
		 private   int							m_valuesToReceive;
		 
     private   int							m_savedCount;
		 private   int							m_valuesToSave;
		 
     private   int							m_rwErrorCount;
		 
     /// <summary>
     /// False while writes are still being sent; CheckSaveStatus only judges a save once it is
     /// true.
     /// </summary>
     private   bool							m_sendDone;
		 /// <summary>
		 /// When true, CheckReceive finishes a load without raising the parent's value-received
		 /// event.
		 /// </summary>
		 private   bool							m_doNotSendValueReceived;
		 /// <summary>
		 /// Set by SaveTitle so that confirmed title writes do not reload the panel; tour writes
		 /// leave it false and do reload.
		 /// </summary>
		 private   bool							m_doNotReloadSettings;

     private   ArrayList					m_devices		= new ArrayList();
     /// <summary>
     /// Zero-based index of the pre-position last chosen by the user; InitSceneControl restores it
     /// after refilling the list.
     /// </summary>
     private   int							m_lastPrePositionNumber;
     /// <summary>
     /// Receives the deleted flag of the current pre-position; UpdateControls reads it to decide
     /// whether the tour combo is enabled.
     /// </summary>
     private   UInt16ValueContainer		m_ivcOutputSceneDeleted = new UInt16ValueContainer();

	  private static string tr(string text)
	   {
		   // Looks up the text under the "G4adPrePosition" translation context.
		   return Britetec.Translator.Translate("G4adPrePosition", text);
	   }
		
	   // Fields
	   private System.Windows.Forms.Timer			m_saveTimer;
	   private DynTextBox          m_textBoxTitle;
	   private DynComboBox			m_comboBoxTour;
	   private DropDownList			m_comboBoxPrePositionNumber;
	   private System.ComponentModel.Container components;
		
		 #region Windows Form code
		 public void CreateControls()
	   {
	    	// Event handlers stay muted until the whole panel is built, so setting up the fields
	    	// cannot trigger a save.
	    	m_init = true;
	    	int controlWidth = IxdalinStyle.GetControlWidth(this);
	    					
			m_comboBoxPrePositionNumber		= new DropDownList();
			
			m_textBoxTitle				= Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents.DynControlFactory.CreateDynControl<DynTextBox>("Title", m_parent);
			m_comboBoxTour			    = Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents.DynControlFactory.CreateDynControl<DynComboBox>("Tour", m_parent);
			
			m_comboBoxPrePositionNumber.DropDownStyle		= ComboBoxStyle.DropDownList;
			m_comboBoxPrePositionNumber.Width							= controlWidth;
			m_comboBoxPrePositionNumber.TabIndex							= 0;
			m_comboBoxPrePositionNumber.SelectedIndexChanged	+= new EventHandler( this.m_comboBoxPrePositionNumber_SelectedIndexChanged );

			m_textBoxTitle.DControl.Width					= controlWidth;
			m_textBoxTitle.DControl.TabIndex				= 1;
			// The title is limited to 16 characters.
			m_textBoxTitle.DControl.MaxLength					= 16;
			m_textBoxTitle.valueChanged						+= new DynLayoutDefs.ValueChangedDelegate( OnTitleChanged );

			m_comboBoxTour.DControl.Width 				= controlWidth;
			m_comboBoxTour.DControl.TabIndex					= 2;
			m_comboBoxTour.DControl.DropDownStyle			= ComboBoxStyle.DropDownList;
			// The tour combo shows the translated labels while its values stay "0" and "1", which
			// SaveTour converts to a number.
			m_comboBoxTour.SetValueMap( tr("0=No|1=Yes") );
			m_comboBoxTour.valueChanged						+= new DynLayoutDefs.ValueChangedDelegate( OnTourChanged );

			m_comboBoxPrePositionNumber.Label			= tr("Pre-position #");
			
			m_textBoxTitle.Info.Label				= tr("Title");
			m_comboBoxTour.Info.Label				= tr("In tour");

			Controls.Add(m_comboBoxPrePositionNumber);
			Controls.Add(m_textBoxTitle.Control);
			Controls.Add(m_comboBoxTour.Control);
			
			// The panel height is the sum of each child's height plus one REM_1 gap, so three
			// children give three heights plus three gaps.
			int totalHeight = 0;
			Margin = new System.Windows.Forms.Padding(0);
			Padding = new System.Windows.Forms.Padding(0);
			
			//Alle Labels + DynControls haben den gleichen Abstand zu Ihrem Nachbarn
			foreach (Control c in Controls)
			{
			    c.Margin = new System.Windows.Forms.Padding(0, 0, 0, WinUtil.REM_1);
			    c.Padding = new Padding(0);
			    totalHeight += c.Height + WinUtil.REM_1;
			}
			
			Size = new Size(controlWidth, totalHeight);
			
			m_saveTimer							= new System.Windows.Forms.Timer();
			// The one-second interval lets OnTitleChanged delay title writes until typing pauses.
			m_saveTimer.Interval				= 1000;
			m_saveTimer.Tick					+= new System.EventHandler(this.SaveTimerEventProcessor);

			m_init = false;
		}
	   #endregion

		/// <summary>
		/// Only the empty flow panel is set up here; the fields are built later by CreateControls.
		/// </summary>
		public G4adPrePositionControl(G4adPrePosition parent) 
		{
			// Dieser Aufruf ist für den Windows Form-Designer erforderlich.
			InitializeComponent();

			Font = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font;

			// Sichern Sie das Elternelement
			m_parent = parent;
		}

		// Ungenutzte Ressourcen bereinigen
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

		#region Vom Komponenten-Designer generierter Code
		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();
			// 
			// G4adPrePositionControl
			// 
			Name = "G4adPrePositionControl";
			FlowDirection	= System.Windows.Forms.FlowDirection.TopDown;
			AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			AutoSize = true;
			Size = new Size(304, 96);
			ResumeLayout(false);
			PerformLayout();

		}
		#endregion


		//###################################################################
		// public methods
		//###################################################################
		
		public void ValueWritten(string id)
		{
			// Write confirmations are ignored while the parent is frozen.
			if(m_parent == null || m_parent.State == ControlState.Freeze)
				return;
				
			// Only the three ids of the currently selected pre-position count as confirmations;
			// ids for any other index are not counted.
			int preId = m_comboBoxPrePositionNumber.SelectedIndex;
			
			if( id.CompareTo(BiComValue.SetIdInstance("bicom:0006200201s",  preId)) == 0 || 
				id.CompareTo(BiComValue.SetIdInstance("bicom:0006200701us", preId)) == 0 ||
				id.CompareTo(BiComValue.SetIdInstance("bicom:0006200B01us", preId)) == 0)
			{
				m_savedCount++;
				CheckSaveStatus();
			}
		}

		//###################################################################
		// private methods
		//###################################################################

		// Init
		//==================================================================
		private void InitGUI()
		{
			UpdateControls();

			Enabled	= true;
			m_init		= false;
		}
		
		private void InitSceneControl()
		{
			// The list holds the numbers 1 to N while ids use the zero-based index; with 8
			// positions and a remembered index of 5, "6" is selected, and with a remembered index
			// of 9 the first entry is selected.
			m_comboBoxPrePositionNumber.Items.Clear();

			// If the devices report no positions the list stays empty and SelectedIndex remains
			// -1.
			int iMaxPositions = DynLayoutTools.GetG4ADMaxScenes(m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList());

			if(iMaxPositions > 0)
			{
				for(int i = 1; i <= iMaxPositions; i++)
				{
					m_comboBoxPrePositionNumber.Items.Add(i.ToString());
				}
				
				// Setting SelectedIndex fires SelectedIndexChanged; LoadValues sets m_init first,
				// so the handler returns early.
				if(m_lastPrePositionNumber <= m_comboBoxPrePositionNumber.Items.Count - 1)
					m_comboBoxPrePositionNumber.SelectedIndex = m_lastPrePositionNumber;
				else
					m_comboBoxPrePositionNumber.SelectedIndex = 0;
			}
		}

		// Send
		//==================================================================
		public void Freeze(bool on)
		{
			// Turning freeze on drops any title edit still waiting for the timer; turning it off
			// does not restart the timer.
			if (on)
				m_saveTimer.Stop();
		}

		public void LoadValues()
		{
			System.Collections.Generic.IEnumerable<IDevice> deviceList = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices;
			
			// Without a device list nothing is requested, and the panel keeps its current state.
			if (deviceList == null)
				return;

			m_init = true;
			
			InitSceneControl();

			// The panel stays disabled until InitGUI runs after every reply has arrived.
			Enabled = false;
	
			m_devices.Clear();
			
			foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device in deviceList)
			{
				if (device != null) m_devices.Add(device);
			}

			int preId = m_comboBoxPrePositionNumber.SelectedIndex;
			
			// An empty selector (-1) is read as index 0.
			if(preId < 0)
				preId = 0;

			m_receivedCount		= 0;
			m_valuesToReceive	= 0;
			m_rwErrorCount			= 0;

			m_textBoxTitle.Reset();
			m_comboBoxTour.Reset();
			
			m_textBoxTitle.RequestCount		= m_parent.RequestCount;
			m_comboBoxTour.RequestCount		= m_parent.RequestCount;

			m_ivcOutputSceneDeleted.Reset();

			string biComId		= "";

			m_sendRequestDone = false;

			foreach (IDevice device in m_devices)
			{
				if (device != null)
				{
					// The expected count is raised before each read, so a reply that arrives at
					// once never meets a lower target; with two devices six replies are expected.
					m_valuesToReceive++;
					biComId = BiComValue.SetIdInstance("bicom:0006200201s",  preId);
					device.ReadBiComValue(biComId, m_parent.GetValueOptions(biComId));

					m_valuesToReceive++;
					biComId = BiComValue.SetIdInstance("bicom:0006200701us", preId);
					device.ReadBiComValue(biComId, m_parent.GetValueOptions(biComId));

					m_valuesToReceive++;
					biComId = BiComValue.SetIdInstance("bicom:0006200B01us", preId);
					device.ReadBiComValue(biComId, m_parent.GetValueOptions(biComId));
				}
			}

			m_sendRequestDone = true;
			// Covers replies that all came in during the loop, and an empty device list, where 0
			// equals 0 and the panel is enabled at once.
			CheckReceive();
		}
		
		private void SaveTitle(int preId)
		{
			// When the title box shows multiple values, nothing is written, so differing titles
			// are not replaced with the shown text.
			if(m_textBoxTitle.MultipleValue)
				return;
		
			string title = m_textBoxTitle.ValueString;
			
			string biComId = BiComValue.SetIdInstance("bicom:0006200201s", preId);
			
			m_valuesToSave	= 0;
			m_savedCount	= 0;
			m_rwErrorCount	= 0;
			
			m_sendDone 				= false;
			// A confirmed title write ends without a reload, so the text being typed is not
			// replaced by a reload.
			m_doNotReloadSettings 	= true;

			foreach (IDevice device in m_devices)
			{
				if (device != null)
				{
					m_valuesToSave++;
	
					device.WriteBiComValue(biComId, title, m_parent.GetValueOptions(biComId));
				}
			}
			
			m_sendDone = true;
			CheckSaveStatus();
		}
		
		private void SaveTour()
		{
			int preId = m_comboBoxPrePositionNumber.SelectedIndex;
			
			if(m_comboBoxTour.MultipleValue)
				return;

			ushort tour = 0;
			
			// A tour value that cannot be converted to a number cancels the save before any write
			// is sent.
			try{tour = Convert.ToUInt16(m_comboBoxTour.ValueString);}catch{return;}
			
			string biComId = BiComValue.SetIdInstance("bicom:0006200B01us", preId);
			
			m_valuesToSave	= 0;
			m_savedCount	= 0;
			
			m_sendDone	= false;

			foreach (IDevice device in m_devices)
			{
				if (device != null)
				{
					m_valuesToSave++;
	
					device.WriteBiComValue(biComId, tour, m_parent.GetValueOptions(biComId));
				}
			}
			
			m_sendDone = true;
			CheckSaveStatus();
		}
		
		// Reset
		//==================================================================
		public void Reset()
		{
			// Zeroes every counter and clears both suppression flags, so the next load or save
			// starts fresh.
			m_init					= true;
			
			m_valuesToReceive		= 0;
			
			m_savedCount			= 0;
			m_valuesToSave			= 0;
			
			m_rwErrorCount			= 0;
			
			m_receivedCount			= 0;
			m_doNotSendValueReceived	= false;
			
			m_doNotReloadSettings	= false;
			
			m_init					= false;
		}

		// Update Controls
		//==================================================================
		private void UpdateControls()
		{
			bool bEnableTour = false;

			// The tour combo is enabled only for one shared flag value other than 1; a value of 1
			// or multiple values disable it.
			if(!m_ivcOutputSceneDeleted.MultipleValue)
			{
				bool bOutputSceneDeleted = false;
				
				if(m_ivcOutputSceneDeleted.Value == 1)
					bOutputSceneDeleted = true;
					
				bEnableTour = !bOutputSceneDeleted;
			}
			
			m_comboBoxTour.DControl.Enabled = bEnableTour;
		}
		
		// Set Value
		//==================================================================
		public void SetValue(string id, object val, ValueOptions vo)
		{
			
			// Replies are matched against ids for the currently selected index; replies for any
			// other index are not counted.
			int preId		= m_comboBoxPrePositionNumber.SelectedIndex;

			// Scene Title
			if(id.CompareTo(BiComValue.SetIdInstance("bicom:0006200201s", preId)) == 0)
			{
				m_textBoxTitle.AddValue(id, val, vo);
				
				m_receivedCount++;
				CheckReceive();
			}
			
			// Scene Deleted
			else if(id.CompareTo(BiComValue.SetIdInstance("bicom:0006200701us", preId)) == 0)
			{
				// If conversion fails the previous flag value is kept, but the reply still counts
				// toward completion.
				try{m_ivcOutputSceneDeleted.Value = Convert.ToUInt16(val);}catch{}

				m_receivedCount++;
				CheckReceive();
			}
			
			// Scene Tour
			else if(id.CompareTo(BiComValue.SetIdInstance("bicom:0006200B01us", preId)) == 0)
			{
				int iVal = -1;
				
				try{iVal = Convert.ToInt32(val);}catch{}
				
				// Negative or unconvertible tour values are not shown, but the reply is still
				// counted.
				if(iVal >= 0)
					m_comboBoxTour.AddValue(id, iVal.ToString(), vo);
					
				m_receivedCount++;
				CheckReceive();
			}
			
		}

		// Read/Write Error
		//==================================================================
		public void RWError(string id, ValueOptions vo)
		{

			int preId			= m_comboBoxPrePositionNumber.SelectedIndex;
			// The value id is taken from the options' Tag, which must hold the id string.
			string biComId		= (string)vo.Tag;
			
			if(  	biComId != BiComValue.SetIdInstance("bicom:0006200201s", preId)	 &&
			    	biComId != BiComValue.SetIdInstance("bicom:0006200701us", preId) &&
			    	biComId != BiComValue.SetIdInstance("bicom:0006200B01us", preId))
				return;
				
			m_rwErrorCount++;
			
			// Read errors can complete a load check and write errors can complete a save check.
			if(vo.IsReadOperation)
				CheckReceive();
			else	
				CheckSaveStatus();
		}
		


		// Events
		//==================================================================
		private void SaveTimerEventProcessor(Object myObject, EventArgs myEventArgs)
		{
			// Stopping first makes one pause produce a single write.
			m_saveTimer.Stop();
			// The title is written to the pre-position that is selected when the timer fires.
			SaveTitle(m_comboBoxPrePositionNumber.SelectedIndex);
		}

		// Index Changed Eventhandler m_comboBoxPrePositionNumber
		//==================================================================
		private void m_comboBoxPrePositionNumber_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Index changes made by code while loading or building are ignored.
			if (m_init)
				return;
			
			// A title edit still waiting for the timer is saved to the pre-position it was typed for.
			if (m_saveTimer.Enabled)
			{
				m_saveTimer.Stop();
				SaveTitle(m_lastPrePositionNumber);
			}

			m_doNotSendValueReceived	= true;
			// The new index is remembered before reloading so InitSceneControl selects it again.
			m_lastPrePositionNumber		= m_comboBoxPrePositionNumber.SelectedIndex;
			// Reloading through the parent resets the counters and then reads the values of the
			// new pre-position.
			m_parent.LoadValues();			
		}
		
		private void OnTitleChanged(IDynControl idc)
		{
			if (m_init) return;

			// Restarting the timer on each change delays the write until one second after the last
			// keystroke; typing five characters quickly gives one write.
			m_saveTimer.Stop();
			m_saveTimer.Start();	
		}
		
		private void OnTourChanged(IDynControl idc)
		{
			if (m_init) return;

			// Tour changes are written at once, without the delay used for the title.
			SaveTour();
		}

		// CheckReceive
		//==================================================================
		private void CheckReceive()
		{
			// A load succeeds only when every expected reply arrived after all requests were sent;
			// for example, with six expected, six replies and no errors enable the panel.
			if (m_receivedCount == m_valuesToReceive && m_sendRequestDone)
			{
				m_receivedCount = 0;
				
				InitGUI();
				
				if(m_doNotSendValueReceived == false)
					m_parent.SendEventValueReceived();			
			}
			else
			{
				// If some requests failed, replies plus errors still add up to the expected total;
				// with five replies and one error out of six, the parent is flagged and the panel
				// stays disabled.
				if(m_receivedCount + m_rwErrorCount == m_valuesToReceive && m_sendRequestDone)
					m_parent.ReadWriteError = true;
			}
		}
		
		// CheckSaveStatus
		//==================================================================
		public void CheckSaveStatus()
		{
			// A save is complete once every write is confirmed and sending has finished.
			if (m_savedCount == m_valuesToSave && m_sendDone)
			{
				if (m_doNotReloadSettings)
				{
					m_doNotReloadSettings = false;
					return;
				}
				else
				{
					m_doNotReloadSettings = false;
					// After a tour save the values are read again, so the fields show what the
					// devices now hold.
					m_doNotSendValueReceived = true;
					m_parent.LoadValues();

					return;
				}		
			}
			else
			{
				// If replies plus errors cover all writes but some writes failed, the parent is
				// flagged.
				if (m_savedCount + m_rwErrorCount == m_valuesToSave && m_sendDone)
					m_parent.ReadWriteError = true;
			}
		}
  }
}

/*
 * Shows one storage device as a list row and keeps two recording check boxes in step with that
 * device's descriptor. The constructor fills the columns and sets the boxes' starting state. The
 * owner then attaches a change handler and drives the row through Update, the check and enable
 * setters and the reset methods. Update rewrites the size and status columns, may ask whether the
 * storage should be formatted or migrated, and recomputes whether the boxes can be used. A chosen
 * format or migrate action is written into the shared descriptor, and CreateRecInfo turns a
 * checked box into recording data for that descriptor.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using StorageDescriptor = Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement.StorageList.StorageDescriptor;
using StorageStatus = Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement.StorageStatus;
using RecSpanMgrData = Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement.RecSpanManager.RecSpanMgrData;
using FsSpanReader = Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement.FsSpanReader;


namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	internal class StorageListViewItem : ListViewItem
	{
		#region Members

        /// <summary>
        /// Handler stored by SetCheckChangedHandler; Update raises it when a format or migrate
        /// prompt changes the descriptor's span-manager action.
        /// </summary>
        event EventHandler m_changed;

		StorageDescriptor m_descriptor;		
		CheckBoxListViewSubItem m_rec1;
		CheckBoxListViewSubItem m_rec2;

		/// <summary>
		/// Once true, Update stops calling StorageManagementControl.HandleFormatting for this row;
		/// it is set by SetSilent or by a prompt that returned anything other than ON.
		/// </summary>
		bool m_asked;

		/// <summary>
		/// Check state saved by InitiateRecordingBoxes; ResetCheckState puts the boxes back to it.
		/// </summary>
		bool m_currentRec1;
		bool m_currentRec2;

		/// <summary>
		/// Whether each box may be enabled. Update computes these from the device state ANDed with
		/// the matching user flag, and ResetEnableState applies them to the boxes.
		/// </summary>
		bool m_enableRec1;
		bool m_enableRec2;

        /// <summary>
        /// Set through UserEnableRecordingBoxes; Update ANDs them into m_enableRec1/2, so a box
        /// disabled this way stays disabled after a refresh.
        /// </summary>
        private bool m_userEnableRec1 = true;
        private bool m_userEnableRec2 = true;

		#endregion
		#region Properties

		public StorageDescriptor Descriptor
		{
			get { return m_descriptor; }
		}


		public CheckBoxListViewSubItem CheckBoxRec1
		{
			get { return m_rec1; }
		}


		public CheckBoxListViewSubItem CheckBoxRec2
		{
			get { return m_rec2; }
		}

		#endregion
		#region Methods

		public StorageListViewItem(StorageDescriptor desc, bool enable1)
		{
			m_descriptor = desc;
			// no ip part needed for local storage
            this.Text = (desc.ipAddress == 0) ? StorageManagementControl.tr("Local Media"): desc.FullStorageAddress;
			// type
			this.SubItems.Add(new ListViewSubItem(this, StorageDescriptor.ToShortString(desc.type)));
			// size
            this.SubItems.Add(new ListViewSubItem(this, ""));
			// status
            this.SubItems.Add(new ListViewSubItem(this, ""));
			// storage 1
			this.SubItems.Add(m_rec1 = new CheckBoxListViewSubItem(this));
			// storage 2
            this.SubItems.Add(m_rec2 = new CheckBoxListViewSubItem(this));

			// Recording 1 starts checked only for a newly added storage when enable1 is set;
			// recording 2 starts unchecked. No CheckedChanged handler is attached yet, so these
			// writes notify nobody.
			InitiateRecordingBoxes(1, desc.newlyAdd && enable1);
			InitiateRecordingBoxes(2, false);

		}

		/// <summary>
		/// The same handler watches both boxes and is kept for Update's format and migrate
		/// notifications, so one listener sees every change on this row.
		/// </summary>
		public  void  SetCheckChangedHandler(EventHandler h)
		{
			m_rec1.CheckedChanged += h;
			m_rec2.CheckedChanged += h;
			m_changed = h; 

		}

		/// <summary>
		/// false sets the action back to ON, which also clears a pending migrate; Update then
		/// rewrites the status column, e.g. "Action: format" for an existing storage.
		/// </summary>
		internal void SetFormat(bool p)
		{
			if (p)
			{
 				m_descriptor.spanManager = StorageDescriptor.SpanManager.FORMAT_AND_START;
			}
			else
			{
				m_descriptor.spanManager = StorageDescriptor.SpanManager.ON;
			}
			Update();
		}

		/// <summary>
		/// false sets the action back to ON, which also clears a pending format; Update then
		/// rewrites the status column.
		/// </summary>
		internal void SetMigrate(bool p)
		{
			if (p)
			{
 				m_descriptor.spanManager = StorageDescriptor.SpanManager.MIGRATE_AND_START;
			}
			else
			{
				m_descriptor.spanManager = StorageDescriptor.SpanManager.ON;
			}
			Update();
		}

		/// <summary>
		/// Call this to prevent any actions on the item.
		/// </summary>
		public void SetSilent()
		{
			m_asked = true;
		}

		#endregion
		#region Internal
		internal bool IsMigrate()
		{
			return m_descriptor.spanManager == StorageDescriptor.SpanManager.MIGRATE_AND_START;

		}
		internal bool IsFormat()
		{
			return m_descriptor.spanManager == StorageDescriptor.SpanManager.FORMAT_AND_START;
		}

		/// <summary>
		/// Storage counts as local when it carries no IP (0) or the device's own IP.
		/// </summary>
		internal bool IsLocalStorage(uint devip)
		{
			return 
				m_descriptor.ipAddress == 0 || 
				m_descriptor.ipAddress == devip;
		}

		/// <summary>
		/// Only recordings 1 and 2 map to boxes; any other number reports unchecked.
		/// </summary>
		internal  bool  IsChecked(ushort recording)
		{
			if (recording == 1)
			{
				return m_rec1.Checked;
			}
			if (recording == 2)
			{
				return m_rec2.Checked;
			}
			return false;
		}
		/// <summary>
		/// The box is enabled only when both this caller and the stored device-derived flag allow
		/// it. The caller's choice is saved so the next Update keeps honouring it.
		/// </summary>
		public  void  UserEnableRecordingBoxes(ushort recording, bool enable)
		{
			if (recording == 1)
			{
				m_rec1.Enabled = enable && m_enableRec1;
                m_userEnableRec1 = enable;
			}
			else if (recording == 2)
			{
				m_rec2.Enabled = enable && m_enableRec2;
                m_userEnableRec2 = enable;
			}

		}
		public  void  CheckRecordingBoxes(ushort recording, bool check)
		{
			if (recording == 1)
			{
				m_rec1.Checked = check;
			}
			else if (recording == 2)
			{
				m_rec2.Checked = check;
			}
		}


		/// <summary>
		/// Sets both the box and its saved baseline and marks the box as allowed; the Enabled
		/// property itself only changes later, in Update or ResetEnableState.
		/// </summary>
		public  void  InitiateRecordingBoxes(ushort recording, bool check)
		{

			if (recording == 1)
			{
				m_rec1.Checked = m_currentRec1 = check;
				m_enableRec1 = true;
			}
			else if (recording == 2)
			{
				m_rec2.Checked = m_currentRec2 = check;
				m_enableRec2 = true;
			}
			
		}

		/// <summary>
		/// Changes the stored flags only. The boxes pick them up at the next ResetEnableState, and
		/// Update overwrites them for storage that is not newly added.
		/// </summary>
		public  void  Enable(bool enable)
		{
			m_enableRec1 = enable;
			m_enableRec2 = enable;
		}



        public  void  ResetCheckState(ushort recording)
        {
            if (recording == 1)
            {
                m_rec1.Checked = m_currentRec1;
            }
            else if (recording == 2)
            {
                m_rec2.Checked = m_currentRec2;
            }
        }

        /// <summary>
        /// Both user flags return to true whichever recording is given, so calling this for
        /// recording 1 also clears a user disable on recording 2.
        /// </summary>
        public void ResetEnableState(ushort recording)
        {
            if (recording == 1)
            {
                m_rec1.Enabled = m_enableRec1;
            }
            else if (recording ==2)
            {
                m_rec2.Enabled = m_enableRec2;
            }
            m_userEnableRec1 = true;
            m_userEnableRec2 = true;
        }


		/// <summary>
		/// Check and enable states are restored first. Update then recomputes the enable flags from
		/// the device state and the freshly reset user flags, and for storage that is not newly
		/// added it applies them to the boxes.
		/// </summary>
		public  void  ResetRecordingInfo()
		{
			ResetCheckState(1);
			ResetCheckState(2);

            ResetEnableState(1);
            ResetEnableState(2);
			
			this.Update();
		}

		internal void Update()
		{
			// size
			if (m_descriptor.fsSpan.internalError == FsSpanReader.FsSpan.InternalErrorType.NO_ERROR)
			{
				// SubItems[2] is the size column. Index 0 is the item's own text, followed by
				// type, size, status and the two boxes.
				this.SubItems[2].Text = m_descriptor.fsSpan.Size.ToString();
			}
			else
			{
                this.SubItems[2].Text = StorageManagementControl.tr("Unknown");
			}

			// status


			if (m_descriptor.newlyAdd == false)
			{
				// first ask if the storage is to be formated.

				if ((
					m_asked == false) &&
					(m_descriptor.mgrStatus != StorageDescriptor.ManagerStatus.FORMATING) &&
					(m_descriptor.mgrStatus != StorageDescriptor.ManagerStatus.MIGRATING))
				{

					// The prompt is skipped while the device is already formatting or migrating.
					// An ON answer leaves m_asked false, so the question can come again on the
					// next Update.
					StorageDescriptor.SpanManager spm = StorageManagementControl.HandleFormatting(m_descriptor, false, this.ListView);

					if (spm != StorageDescriptor.SpanManager.ON)
					{
						m_asked = true;
					}
						
					// format?
					if (spm == StorageDescriptor.SpanManager.FORMAT_AND_START)
					{
						m_descriptor.spanManager = StorageDescriptor.SpanManager.FORMAT_AND_START;
						if (m_changed != null)
							m_changed(this, new EventArgs());
					}
						// migrate?
					else if (spm == StorageDescriptor.SpanManager.MIGRATE_AND_START)
					{
						m_descriptor.spanManager = StorageDescriptor.SpanManager.MIGRATE_AND_START;
						if (m_changed != null)
							m_changed(this, new EventArgs());
					}
					
				}
				
				// A pending action takes precedence over any device status or error text.
				if (m_descriptor.spanManager == StorageDescriptor.SpanManager.FORMAT_AND_START)
				{
					this.SubItems[3].Text = StorageManagementControl.tr("Action: format");
					
				}
				else 
				if (m_descriptor.spanManager == StorageDescriptor.SpanManager.MIGRATE_AND_START)
				{
					this.SubItems[3].Text = StorageManagementControl.tr("Action: migrate");
				}
				else if (
					(m_descriptor.fsSpan.internalError == FsSpanReader.FsSpan.InternalErrorType.NO_ERROR) ||
					(m_descriptor.mgrStatus == StorageDescriptor.ManagerStatus.MIGRATING ||
					(m_descriptor.mgrStatus == StorageDescriptor.ManagerStatus.FORMATING)))

                {
                    // Used when the span was read without error, or while a format or migrate is
                    // running.
                    this.SubItems[3].Text = m_descriptor.ToStatusString();
				}
				else if (m_descriptor.fsSpan.internalError == FsSpanReader.FsSpan.InternalErrorType.SPECIFIC)
				{
					this.SubItems[3].Text = StorageManagementControl.tr("Error:") + " " +StorageStatus.GetErrorString(m_descriptor.fsSpan.error, -1);
				}
				else if ((ushort)m_descriptor.fsSpan.internalError == 0)
				{
					// A raw internalError value of 0 is shown as still retrieving.
					this.SubItems[3].Text = StorageManagementControl.tr("Retrieving status");
				}
				else if (m_descriptor.fsSpan.internalError == FsSpanReader.FsSpan.InternalErrorType.NOT_POSSIBLE)
				{
					this.SubItems[3].Text = m_descriptor.ToStatusString();
				}
				else
				{
					this.SubItems[3].Text = StorageManagementControl.tr("Not accessible");
				}
				{
					// Boxes are usable when the manager is ONLINE or in ERROR, or for _MICRO_VRM
					// storage in any state. For example, ONLINE with recording 2 disabled by the
					// user gives m_enableRec1 true and m_enableRec2 false.
					bool enable =
						m_descriptor.mgrStatus == StorageDescriptor.ManagerStatus.ONLINE ||
                        m_descriptor.type == StorageDescriptor.StorageType._MICRO_VRM ||
						m_descriptor.mgrStatus == StorageDescriptor.ManagerStatus.ERROR;

					m_enableRec1 = enable && m_userEnableRec1;
					m_enableRec2 = enable && m_userEnableRec2;
				}
                // Applies the newly computed flags to the boxes straight away.
                m_rec1.Enabled = m_enableRec1;
                m_rec2.Enabled = m_enableRec2;
			}
			else
			{
				// Newly added storage only shows the planned action; its enable flags and boxes
				// are left as they are.
				if (m_descriptor.spanManager == StorageDescriptor.SpanManager.FORMAT_AND_START)
				{
					this.SubItems[3].Text = StorageManagementControl.tr("Action: add and format");
					
				}
				else 
				if (m_descriptor.spanManager == StorageDescriptor.SpanManager.MIGRATE_AND_START)
				{
					this.SubItems[3].Text = StorageManagementControl.tr("Action: add and migrate");
				}
				else
				{
					this.SubItems[3].Text = StorageManagementControl.tr("Action: add");
				}
			}

			// Redraws only when the row already belongs to a list, because there is no index to
			// redraw before that.
			if (this.ListView != null)
				this.ListView.RedrawItems(this.Index, this.Index, false);
		}


        /// <summary>
        /// Any recording up to 1, including 0, is checked against box 1, and anything from 2 up
        /// against box 2. An unchecked box gives null; otherwise the descriptor is converted with
        /// the requested recording number and span-manager IP.
        /// </summary>
        public RecSpanMgrData CreateRecInfo(ushort recording, uint spanMgrIp)
        {
                if (recording <= 1 && !m_rec1.Checked)
                {
                    return null;
                }
                else if (recording >= 2 && !m_rec2.Checked)
                {
                    return null;
                }
            
            return RecSpanMgrData.CreateFromStorageDescriptor(m_descriptor, recording, spanMgrIp, false);
        }

		#endregion
        
    }
}

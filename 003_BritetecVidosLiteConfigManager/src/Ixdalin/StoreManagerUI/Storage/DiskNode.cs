/*
 * Represents one LUN of an iSCSI target as a tree node and derives its displayed state, message
 * and icon from its size, lock status, filesystem code and span data. Both constructors pass
 * through setParameters, which assigns the fields with updates muted and then runs UpdateState
 * once. SetSpan later supplies span data and runs UpdateState again. UpdateState leaves the
 * FORMATTING, QUEUED and ERROR states untouched, so those persist until other code assigns
 * LunState directly. formatCapacity is a standalone helper that scales megabytes into a display
 * value and a unit label.
 */
using System;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using static Britetec.VidosLite.ConfigManager.SystemConfig.SCTreeView;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Utility.JobInformation;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using static Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.LunItem;
using Britetec.VidosLite.ConfigManager.Resources;
using LunType = Britetec.VidosLite.ConfigManager.Utility.JobInformation.LunType;

namespace Ixdalin.StoreManagerUI.Storage
{
	public class DiskNode : CustomDeviceNode
	{
		/// <summary>
		/// Size in MB as given to the constructor; zero or less makes UpdateState report an invalid
		/// LUN size, but only when a lock status is present.
		/// </summary>
		int m_diskSizeInt = 0;
		public bool NotInDB = false;
		/// <summary>
		/// While true, UpdateState returns at once, so setParameters can assign its fields without
		/// the state being evaluated from half-set values.
		/// </summary>
		private bool m_silent;
		public LunState LunState;
		public string LunMessage;
		private LunType m_lunType;

		public bool IsBusy
		{
			get
			{
				// These are two of the states that UpdateState refuses to overwrite; ERROR is not
				// counted here, so a failed LUN is not busy.
				return LunState == LunState.FORMATTING || LunState == LunState.QUEUED;
			}
		}

		public enum FileSystemType
		{
			NotFormated = 0x00,
			FAT_12 = 0x01,
			XENIX_root = 0x02,
			XENIX_usr = 0x03,
			DOS_16_bit_minor_32MB = 0x04,
			Extended = 0x05,
			DOS_16_bit_larger_32MB = 0x06,
			OS2_HPFS = 0x07,
			AIX = 0x08,
			AIX_bootable = 0x09,
			OS2_Boot_Manager = 0x0A,
			FAT32 = 0x0B,
			FAT32_LBA = 0x0C,
			FAT16_LBA = 0x0E,
			FAT_Extended_LBA = 0x0F,
			Venix_80286 = 0x40,
			Novell = 0x51,
			Microport = 0x52,
			GNU_HURD = 0x63,
			Novell_Netware_286 = 0x64,
			Novell_Netware_386 = 0x65,
			PIC_IX = 0x75,
			Old_MINIX = 0x80,
			Linux_MINUX = 0x81,
			Linux_swap = 0x82,
			Linux_native = 0x83,
			Linux_extended = 0x85,
			Amoeba = 0x93,
			Amoeba_BBT = 0x94,
			BSD_386 = 0xA5,
			OpenBSD = 0xA6,
			NEXTSTEP = 0xA7,
			BSDI_fs = 0xB7,
			BSDI_swap = 0xB8,
			Syrinx = 0xC7,
			CP_M = 0xDB,
			DOS_access = 0xE1,
			DOS_R_O = 0xE3,
			DOS_secondary = 0xF2,
			BBT = 0xFF
		}

		private string m_lockStatus = "";
		public string m_filesystem = "?";

		/// <summary>
		/// -1 means no span data has been set; only an explicit 0 from SetSpan marks the LUN
		/// unformatted.
		/// </summary>
		private int m_spanAmount = -1;
		private int m_spanSize = -1;

		public static string TextInSystem = tr("In system");
		public DiskNode(string diskID, string type, TargetNode parent, string databaseID) :
			base("", "", tr("LUN"), null)
		{
			// This overload has no size, lock status or filesystem, so with lockStatus null
			// UpdateState skips its state checks and only sets the plain icon.
			setParameters(diskID, type, 0, null, "?", parent, databaseID);
			Type = 1024;
		}

		public DiskNode(string diskID, int diskSize, string lockStatus, string filesystem, TargetNode parent, string databaseID) :
			base("", "", tr("LUN"), null)
		{
			setParameters(diskID, "0", diskSize, lockStatus, filesystem, parent, databaseID);
			Type = 1024;
		}



		private void setParameters(string diskID, string type, int diskSize, string lockStatus, string filesystem, TargetNode parent, string databaseID)
		{
			m_silent = true;

			DatabaseID = databaseID;

			ImageIndex = IconList.MapIndex(CM_DeviceStatusIcon.Online, DeviceStatusFlag.None, Britetec.VidosLite.ConfigManager.Resources.Devices.Device.IconIndexSet.Lun, FirmwareUpdateStatus.None);

			m_id = diskID;
			// Pads the ID to three digits, so ID "7" yields "Disk 007"; longer IDs stay as they
			// are.
			Text = string.Format(tr("Disk {0}"), diskID.ToString().PadLeft(3, '0'));

			if (type != null && type.Length > 0)
			{
				m_lunType = LunTypeFromString(type);
			}
			else
			{
				m_lunType = LunType.Unknown;
			}
			
			m_diskSizeInt = diskSize;
			m_filesystem = filesystem;
			m_lockStatus = lockStatus;

			m_silent = false;
			UpdateState();
		}

		public void SetSpan(uint nbrOfSpans, uint spanSize)
		{
			m_spanSize = (int)spanSize;
			m_spanAmount = (int)nbrOfSpans;
			// Runs after both values are stored, so a span count or size of 0 switches the node to
			// UNFORMATED, provided a lock status is set.
			UpdateState();
		}

		public string GetDiskID()
		{
			return m_id;
		}

		public int GetDiskSizeMB()
		{
			return m_diskSizeInt;
		}

		public string GetLockStatus()
		{
			return m_lockStatus;
		}

		public string GetLunTypeString()
		{
			// Produces the enum's numeric value as text, which LunUtil.SaveLunType stores in the
			// database.
			return ((ushort)m_lunType).ToString();
		}

		public LunType GetLunType()
		{
			return m_lunType;
		}

		public static void formatCapacity(int capacityMB, bool eseries, ref string capacity, ref string unit)
		{
			int i = 0;
			// Divides by 1024 while the value exceeds 100000, at most three times, with integer
			// division. For example, 250000 MB becomes 244 with i=1 (GB), and 500000000 becomes
			// 488281 and then 476 with i=2 (TB).
			while (capacityMB > 100.0 * 1000.0 && i < 3)
			{
				capacityMB /= 1024;
				i++;
			}
			capacity = capacityMB.ToString();
			switch (i)
			{
				case 0:
					unit = tr("Physical capacity [MB]");
					break;
				case 1:
					unit = tr("Physical capacity [GB]");
					break;
				case 2:
					unit = tr("Physical capacity [TB]");
					break;
				// i can reach at most 3, which lands here as PB.
				default:
					unit = tr("Physical capacity [PB]");
					break;
			}
		}

		public void UpdateState()
		{
			//Do not change the status of a node that is currently being formatted
			//Do not change the status of a queued node
			//Do not change the status of a node that failed formatting etc
			if (m_silent || LunState == LunState.FORMATTING || LunState == LunState.QUEUED || LunState == LunState.ERROR)
			{
				return;
			}

			//First the overriding state checks:
			string lockedBy = null;
			string newFS = null;
			uint fsti;
			bool madeItWarning = false;
			// Without a lock status this whole block is skipped and the state stays as it was;
			// only the icon and the message cell are refreshed.
			if (m_lockStatus != null || LunState == LunState.ERROR)
			{
				// A zero span count, a zero span size or filesystem code "00" takes precedence
				// over all other checks and marks the LUN unformatted with the warning icon.
				if (m_spanAmount == 0 || m_spanSize == 0 || m_filesystem == "00")
				{
					LunState = LunState.UNFORMATED;
					LunMessage = null;
					madeItWarning = true;
				}
				else
				{
					// The LUN counts as locked only when the status does not contain the initiator
					// name returned by StorageResourceView.VRM_INITIATOR_NAME for this
					// DatabaseID's config.
					if (m_lockStatus != null && m_lockStatus.StartsWith("Locked by") && m_lockStatus.IndexOf(StorageResourceView.VRM_INITIATOR_NAME(SystemConfigCollection.Get(DatabaseID))) < 0)
					{
						// Skips the first ten characters, the nine of "Locked by" plus the one
						// after them, leaving the rest as the lock holder.
						lockedBy = m_lockStatus.Substring(10);
					}
					uint u;

					// An empty code is shown as NotFormated, unlike "00", which already took the
					// unformatted branch above.
					if (m_filesystem == "")
					{
						newFS = FileSystemType.NotFormated.ToString();
					}
					else if (uint.TryParse(m_filesystem, out u))
					{
						// LINUX side failure. Disks with FAT32 filesystem will be reported as 11 or 12, and not 
						// 0b and 0c. 
						// Because of this, ignore FAT32 filesystems.
						fsti = Convert.ToUInt32(m_filesystem, 16);

						// The code must first parse as a decimal number and is then read as
						// hexadecimal, so "83" becomes 0x83, Linux_native. A code with hex letters
						// such as "0b" fails the decimal test and is kept as given, and values not
						// in FileSystemType print as their decimal number.
						if (fsti != (int)FileSystemType.FAT32 &&
							fsti != (int)FileSystemType.FAT32_LBA
							)
						{
							newFS = ((FileSystemType)fsti).ToString();
						}
					}

					// When no name was derived (FAT32 codes or non-numeric strings), m_filesystem
					// keeps its previous text.
					if (newFS != null)
					{
						m_filesystem = newFS;
					}

					// READY is the baseline: the lock check and then the size check may override
					// it, so an invalid size wins over a lock.
					LunState = LunState.READY;
					LunMessage = null;

					if (lockedBy != null)
					{
						LunState = LunState.LOCKED;

						LunMessage = tr("Locked by:") + " " + lockedBy;
						madeItWarning = true;
					}
					if (m_diskSizeInt <= 0)
					{
						LunState = LunState.ERROR;
						LunMessage = tr("Invalid LUN size.");
						madeItWarning = true;
					}
				}
			}

			// The unformatted, locked and invalid-size cases all share the icon built with the
			// Locked status flag.
			if (madeItWarning)
			{
				//Make the warning: Icon
				ImageIndex = IconList.MapIndex(CM_DeviceStatusIcon.Online, DeviceStatusFlag.Locked, Britetec.VidosLite.ConfigManager.Resources.Devices.Device.IconIndexSet.Lun, FirmwareUpdateStatus.None);
			}
			else
			{
				ImageIndex = IconList.MapIndex(CM_DeviceStatusIcon.Online, DeviceStatusFlag.None, Britetec.VidosLite.ConfigManager.Resources.Devices.Device.IconIndexSet.Lun, FirmwareUpdateStatus.None);
			}

            // Writes the message to cell 1; the cell is cleared whenever LunMessage was reset to
            // null above.
            GetCellInfo(1).Text = LunMessage;
		}
	}
}

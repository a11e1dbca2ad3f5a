/*
 * Tree node for one iSCSI target, whose DiskNode children are its LUNs. Its data source is an
 * IscsiTarget, obtained from the parent iSCSI device through AddGetTarget or, in the second
 * constructor, created without a device. The remaining methods query the child LUN nodes or
 * compare them with a list.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources.Iscsi;
using static Britetec.VidosLite.ConfigManager.SystemConfig.SCTreeView;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Utility.JobInformation;
using LunType = Britetec.VidosLite.ConfigManager.Utility.JobInformation.LunType;

namespace Ixdalin.StoreManagerUI.Storage
{
	public class TargetNode : CustomDeviceNode, ITargetNodeAutocompleteFilter
	{
		/// <summary>
		/// Null if m_dataSource holds something other than an IscsiTarget.
		/// </summary>
		public IscsiTarget NodeData => m_dataSource as IscsiTarget;

		public bool ReadonlyLUNs
		{
			get
			{
				List<DiskNode> disks = GetDisks();
				foreach (DiskNode disk in disks)
				{
					// True as soon as one child LUN has type ReadOnly; false for a target without
					// LUNs.
					if (disk.GetLunType() == LunType.ReadOnly)
					{
						return true;
					}
				}
				return false;
			}
		}

		public TargetNode(IscsiNode parent, string targetId, string databaseId) :
			base("", "", tr("iSCSI target"), null)
		{
			ID = targetId;

			ImageIndex = IconList.MapIndex(CM_DeviceStatusIcon.Online, DeviceStatusFlag.None, Britetec.VidosLite.ConfigManager.Resources.Devices.Device.IconIndexSet.Target, FirmwareUpdateStatus.None);

			// The target ID must be numeric text; Convert.ToInt32 throws FormatException
			// otherwise, and the same applies in the other constructor.
			m_dataSource = (parent.IDevice as IscsiDevice).AddGetTarget(Convert.ToInt32(targetId));
			NodeData.TargetId = targetId;

			DatabaseID = databaseId;

			Text = string.Format(tr("Target {0}"), targetId);
			Name = Text;
			Type = 512;
		}

		public TargetNode(string targetId, string databaseID) : base("", "", tr("iSCSI target"), null)
		{
			ID = targetId;

			// No parent device is given here, so the IscsiTarget falls back to its shared static
			// device.
			m_dataSource = new IscsiTarget(null, Convert.ToInt32(targetId));

			ImageIndex = IconList.MapIndex(CM_DeviceStatusIcon.Online, DeviceStatusFlag.None, Britetec.VidosLite.ConfigManager.Resources.Devices.Device.IconIndexSet.Target, FirmwareUpdateStatus.None);
			NodeData.TargetId = targetId;

			DatabaseID = databaseID;

			Text = string.Format(tr("Target {0}"), targetId);
			Name = Text;
			Type = Type = 512;
		}

		public bool HasBusyLuns()
		{
			// Casts each child to DiskNode; returns true if any LUN is formatting or queued.
			foreach (DiskNode disk in this.Nodes)
			{
				if (disk.IsBusy)
				{
					return true;
				}
			}
			return false;
		}

		public TargetNode GetClone()
		{
			// Builds a fresh node through the parent-device constructor; child LUN nodes are not
			// copied into the clone.
			TargetNode clone = new TargetNode(Parent as IscsiNode, NodeData.TargetId, DatabaseID);
			return clone;
		}

		public void AddDisk(DiskNode disk)
		{
			Nodes.Add(disk);
		}

		public List<DiskNode> GetDisks()
		{
			var disks = new List<DiskNode>();
			foreach (DiskNode diskNode in Nodes)
			{
				// Null children are skipped.
				if (diskNode != null)
				{
					disks.Add(diskNode);
				}
			}
			return disks;
		}

		internal bool HasAllDisks(List<DiskNode> diskNodes)
		{
			// True when every child LUN appears in diskNodes; extra list entries are ignored, and
			// a target without LUNs gives true.
			foreach (DiskNode disk in Nodes)
			{
				if (!diskNodes.Contains(disk))
				{
					return false;
				}
			}

			return true;
		}
	}
}

/*
 * Runs iSCSI target discovery for one IP at a time over an RCP client and turns the XML reply into
 * target and disk nodes. DoDiscovery queues the job in a static IscsiDiscoveryQueue. The queue
 * starts one PerformDiscovery at a time and starts the next whenever the static ReceivedData event
 * fires. The reply callback parses the XML in LoadDiscovery. When format span info is requested, a
 * FormatSpanReader thread then queries each disk's span before Success is raised. A finishing path
 * that raises no ReceivedData leaves m_job set, and the queue stops starting jobs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml;
using Ixdalin.StoreManagerUI.Storage;
using Britetec.RcpPlus;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Ixdalin.StoreManagerUI
{
	/// <summary>
	/// Serializes discoveries: m_job holds the one running job and m_jobs the waiting ones, each
	/// list guarded by its own lock.
	/// </summary>
	public class IscsiDiscoveryQueue
	{
		private IscsiDiscovery m_job;

		private List<IscsiDiscovery> m_jobs = new List<IscsiDiscovery>();

		private object m_jobLock = new object();

		public IscsiDiscoveryQueue()
		{
			// Subscribes to the static completion event, so the end of any discovery, not only the
			// queued one, frees the running slot.
			IscsiDiscovery.ReceivedData += IscsiDiscovery_ReceivedData;
		}

		public void Add(IscsiDiscovery discovery)
		{
			lock (m_jobs)
			{
				// A job whose IP is already waiting is dropped. The running job is not checked, so
				// the same IP can be queued again while it runs.
				bool alreadyQueued = false;
				foreach (IscsiDiscovery job in m_jobs)
				{
					if (job.IP == discovery.IP)
					{
						alreadyQueued = true;
					}
				}
				if (!alreadyQueued)
				{
					// Inserting at the front makes the newest request run next; queueing A, B, C
					// while another job runs gives the order C, B, A.
					m_jobs.Insert(0, discovery);
				}
			}
			// Called after the m_jobs lock is released, since RunDiscovery takes m_jobLock and
			// then m_jobs; holding m_jobs here would take the two locks in the opposite order.
			RunDiscovery();
		}

		private IscsiDiscovery GetNext()
		{
			lock (m_jobs)
			{
				if (m_jobs.Count > 0)
				{
					IscsiDiscovery result = m_jobs[0];
					m_jobs.RemoveAt(0);
					return result;
				}
				return null;
			}
		}

		private void RunDiscovery()
		{
			lock (m_jobLock)
			{
				// Only one discovery runs at a time; a later Add leaves its job waiting until
				// ReceivedData clears the slot.
				if (m_job != null)
				{
					return;
				}
				m_job = GetNext();
				if (m_job != null)
				{
					// PerformDiscovery can raise ReceivedData on this same thread (empty IP or no
					// client); the handler re-enters m_jobLock, which Monitor allows, clears m_job
					// and starts the next job recursively.
					m_job.PerformDiscovery();
				}
			}
		}

		private void IscsiDiscovery_ReceivedData(IscsiNode iNode, IscsiDiscovery.Status status)
		{
			lock (m_jobLock)
			{
				// The slot must be cleared first, or RunDiscovery would return at once and leave
				// the queue stuck.
				m_job = null;
			}
			RunDiscovery();
		}
	}

	public class IscsiDiscovery
	{
		/// <summary>
		/// Values are delivered through ReceivedData; ErrorNotLicensed is chosen when the reply
		/// header status is 64.
		/// </summary>
		public enum Status
		{
			Success = 0,
			WrongChapPW = 1,
			ErrorNotLicensed = 40,
			Error = 100
		}

		public delegate void ProgressEvent(IscsiNode node, int progress);

		public delegate void ReceivedDataEvent(IscsiNode iNode, Status status);

		private static IscsiDiscoveryQueue s_queue = new IscsiDiscoveryQueue();

		/// <summary>
		/// Discoveries with a request in flight, keyed by system config ID, so the static Dispose
		/// can stop their format span readers; a key is dropped once its list is empty.
		/// </summary>
		private static Dictionary<string, ArrayList> s_runningDiscoverys = new Dictionary<string, ArrayList>();

		/// <summary>
		/// Last non-empty discovery XML per IP, reused when a later reply carries no data (header
		/// action other than 1).
		/// </summary>
		private static Hashtable s_iSCSIResults = new Hashtable();

		private IscsiNode m_iscsiNode;

		/// <summary>
		/// Shared with the FormatSpanReader, which resets it when constructed and sets it when its
		/// read loop stops.
		/// </summary>
		private ManualResetEvent m_finished = new ManualResetEvent(false);

		private bool m_requestFormatSpanInfo = true;

		private FormatSpanReader m_formatSpanReader;

		private ISystemConfig m_systemConfig;

		public string DatabaseID => m_systemConfig.ID;

		public string IP => m_iscsiNode.IP;

		/// <summary>
		/// Null when there is no system config or when its device is not an RcppDevice.
		/// </summary>
		internal RcpClient RcppCLient
		{
			get
			{
				if (m_systemConfig == null)
				{
					return null;
				}
				return (m_systemConfig.Device as RcppDevice)?.Client;
			}
		}

		public static event ReceivedDataEvent ReceivedData;

		public static event ProgressEvent Progress;

		public IscsiDiscovery(bool requestFormatSpanInfo, ISystemConfig systemConfig)
		{
			m_requestFormatSpanInfo = requestFormatSpanInfo;
			m_systemConfig = systemConfig;
		}

		/// <summary>
		/// Stops every running format span reader and empties the registry; it raises no
		/// ReceivedData for the discoveries it drops.
		/// </summary>
		public static void Dispose()
		{
			lock (s_runningDiscoverys)
			{
				foreach (ArrayList value in s_runningDiscoverys.Values)
				{
					foreach (IscsiDiscovery item in value.Cast<IscsiDiscovery>())
					{
						if (item.m_formatSpanReader != null && item.m_formatSpanReader.Running)
						{
							item.m_formatSpanReader.Dispose();
						}
					}
					value.Clear();
				}
				s_runningDiscoverys.Clear();
			}
		}

		public void DoDiscovery(IscsiNode node)
		{
			m_iscsiNode = new IscsiNode(node);
			Trace.WriteLine(DateTime.Now.ToString() + "," + DateTime.Now.Millisecond.ToString() + " Queue discovery: ip=" + m_iscsiNode.IP);
			s_queue.Add(this);
		}

		public void PerformDiscovery()
		{
			// Stays empty unless the config is a SystemConfigServer, in which case its stored
			// iSCSI password is sent.
			string password = "";
			SystemConfigServer systemConfigServer = m_systemConfig as SystemConfigServer;
			if (systemConfigServer != null)
			{
				password = systemConfigServer.GetValue("/system/config/iscsipassword", "");
			}
			Trace.WriteLine(DateTime.Now.ToString() + "," + DateTime.Now.Millisecond.ToString() + " Perform discovery: ip=" + m_iscsiNode.IP);
			// An empty IP ends the job with Error before any request is sent, so the queue moves
			// on.
			if (m_iscsiNode.IP.Length == 0)
			{
				if (IscsiDiscovery.ReceivedData != null)
				{
					Trace.WriteLine(DateTime.Now.ToString() + "," + DateTime.Now.Millisecond.ToString() + " Discovery finished: ip=" + m_iscsiNode.IP);
					IscsiDiscovery.ReceivedData(m_iscsiNode, Status.Error);
				}
			}
			else
			{
				if (RcppCLient == null)
				{
					// Without a client the discovery is reported as an error, which frees the
					// queue slot.
					if (IscsiDiscovery.ReceivedData != null)
					{
						Trace.WriteLine(DateTime.Now.ToString() + "," + DateTime.Now.Millisecond.ToString() + " Discovery finished: ip=" + m_iscsiNode.IP);
						IscsiDiscovery.ReceivedData(m_iscsiNode, Status.Error);
					}
					return;
				}
				// Registered before the request is sent, so Dispose can reach this job while the
				// reply is pending.
				lock (s_runningDiscoverys)
				{
					if (!s_runningDiscoverys.TryGetValue(m_systemConfig.ID, out var value))
					{
						value = new ArrayList();
						s_runningDiscoverys.Add(m_systemConfig.ID, value);
					}
					value.Add(this);
				}
				// The payload is the 4-byte IP address followed by the password bytes; a
				// 6-character password gives a 10-byte payload.
				byte[] payload = new byte[4 + password.Length];
				ConvertArray.Copy(ref payload, 0, 4, ConvertArray.ToUInt32Arr(m_iscsiNode.IP.GetIpAddressInt()));
				ConvertArray.Copy(ref payload, 4, password.Length, ConvertArray.FromString(password, false));
				RcpOutputStream rcpOutputStream = new RcpOutputStream();
				rcpOutputStream.write(payload, 0, payload.Length);
				// The reply arrives in cbIscsiDiscovery with this instance as the state object,
				// which the callback checks.
				RcppCLient.sendRequest(60000, (OpCode)164367408u, rcpOutputStream, cbIscsiDiscovery, this);
			}
		}

		private void cbIscsiDiscovery(object obj, RcpHeader hdr, RcpInputStream ris)
		{
			// Ignores callbacks whose state object is not this instance.
			if (!(obj is IscsiDiscovery iscsiDiscovery) || iscsiDiscovery != this)
			{
				return;
			}
			if (hdr.action != 1)
			{
				// Without a data reply, the cached XML for this IP is loaded again if present.
				// Otherwise null leads to an error status.
				if (s_iSCSIResults.Contains(m_iscsiNode.IP))
				{
					LoadDiscovery(s_iSCSIResults[m_iscsiNode.IP] as string, hdr.status);
				}
				else
				{
					LoadDiscovery(null, hdr.status);
				}
			}
			else
			{
				string text = ris.readString();
				// Only non-empty text replaces the cache; an empty string still goes to
				// LoadDiscovery and ends with an error status.
				if (text != "")
				{
					if (s_iSCSIResults.Contains(m_iscsiNode.IP))
					{
						s_iSCSIResults.Remove(m_iscsiNode.IP);
					}
					s_iSCSIResults.Add(m_iscsiNode.IP, text);
				}
				LoadDiscovery(text, hdr.status);
			}
		}

		private void LoadDiscovery(string db, int hdrstatus)
		{
			bool flag = false;
			if (db == null)
			{
				flag = true;
			}
			else if (db == "")
			{
				flag = true;
			}
			// Null or empty data ends the job: header status 64 becomes ErrorNotLicensed, and any
			// other status becomes Error.
			if (flag)
			{
				RemoveMeFromRunningDiscoverys();
				if (IscsiDiscovery.ReceivedData != null)
				{
					Trace.WriteLine(DateTime.Now.ToString() + "," + DateTime.Now.Millisecond.ToString() + " Discovery finished: ip=" + m_iscsiNode.IP);
					if (hdrstatus != 64)
					{
						IscsiDiscovery.ReceivedData(m_iscsiNode, Status.Error);
					}
					else
					{
						IscsiDiscovery.ReceivedData(m_iscsiNode, Status.ErrorNotLicensed);
					}
				}
				return;
			}
			if (m_iscsiNode != null)
			{
				// Old targets are cleared so that a repeated discovery does not add them twice.
				m_iscsiNode.Nodes.Clear();
			}
			XmlDocument xmlDocument = new XmlDocument();
			// With no resolver, external DTDs and entities named in the reply are not fetched.
			xmlDocument.XmlResolver = null;
			try
			{
				xmlDocument.InnerXml = db;
			}
			catch (Exception ex)
			{
				Logger.Log("IscsiDiscovery", ex.Message + " Received ISCSI Discovery string was:\n" + db);
				// Unparsable XML is logged and then handled as an empty reply, which reports an
				// error status.
				LoadDiscovery("", hdrstatus);
				return;
			}
			for (int i = 0; i < xmlDocument.DocumentElement.ChildNodes.Count; i++)
			{
				XmlNode node = xmlDocument.DocumentElement.ChildNodes[i];
				// Only targets whose TargetAddress contains this node's IP are kept; a target
				// without that element yields "" and is skipped. A target's ID is its child index
				// in the reply.
				if (GetTargetAddress(node).IndexOf(m_iscsiNode.IP) <= -1)
				{
					continue;
				}
				TargetNode targetNode = new TargetNode(m_iscsiNode, i.ToString(), m_systemConfig.ID);
				m_iscsiNode.Nodes.Add(targetNode);
				for (int j = 0; j < node.ChildNodes.Count; j++)
				{
					if (!(node.ChildNodes[j].Name == "ReportLun"))
					{
						continue;
					}
					for (int k = 0; k < node.ChildNodes[j].ChildNodes.Count; k++)
					{
						if (node.ChildNodes[j].ChildNodes[k].Name == "Volume")
						{
							AddLun(node.ChildNodes[j].ChildNodes[k], targetNode);
							continue;
						}
						// A non-Volume child under ReportLun that contains PASSWORD PROTECTED ends
						// the discovery with WrongChapPW; targets added so far stay in the node.
						if (node.ChildNodes[j].ChildNodes[k].InnerText.Contains("PASSWORD PROTECTED"))
						{
							RemoveMeFromRunningDiscoverys();
							if (IscsiDiscovery.ReceivedData != null)
							{
								Trace.WriteLine(DateTime.Now.ToString() + "," + DateTime.Now.Millisecond.ToString() + " Discovery finished: ip=" + m_iscsiNode.IP);
								IscsiDiscovery.ReceivedData(m_iscsiNode, Status.WrongChapPW);
							}
							return;
						}
					}
				}
			}
			try
			{
				if (m_requestFormatSpanInfo)
				{
					m_finished.Reset();
					// Stops an earlier reader of this job that is still running.
					if (m_formatSpanReader != null && m_formatSpanReader.Running)
					{
						m_formatSpanReader.Dispose();
					}
					if (IscsiDiscovery.Progress != null)
					{
						int diskCount = 0;
						List<TargetNode> targetNodes = m_iscsiNode.TargetNodes;
						foreach (TargetNode item in targetNodes)
						{
							diskCount += item.GetDisks().Count;
						}
						// Initial progress is one share of 100 split over the disks plus one; 3
						// disks give 100 / 4 = 25.
						IscsiDiscovery.Progress(m_iscsiNode, 100 / (1 + diskCount));
					}
					// The old reader's handlers are unhooked so its completion cannot raise
					// Success for this job again.
					if (m_formatSpanReader != null)
					{
						m_formatSpanReader.AllDataReceived -= m_formatSpanReader_AllDataReceived;
						m_formatSpanReader.progress -= m_formatSpanReader_Progress;
					}
					m_formatSpanReader = new FormatSpanReader(m_iscsiNode, m_finished, RcppCLient);
					m_formatSpanReader.AllDataReceived += m_formatSpanReader_AllDataReceived;
					m_formatSpanReader.progress += m_formatSpanReader_Progress;
					// The reader runs on its own thread, and Success is raised from that thread
					// through m_formatSpanReader_AllDataReceived.
					Thread thread = new Thread(m_formatSpanReader.Read);
					thread.Start();
				}
				else
				{
					// Without span info, Success is raised right after parsing.
					SendReceivedDataFinished();
				}
			}
			catch (Exception)
			{
			}
		}

		private void RemoveMeFromRunningDiscoverys()
		{
			lock (s_runningDiscoverys)
			{
				if (!s_runningDiscoverys.TryGetValue(m_systemConfig.ID, out var value))
				{
					return;
				}
				if (value.Contains(this))
				{
					value.Remove(this);
				}
				if (value.Count == 0)
				{
					s_runningDiscoverys.Remove(m_systemConfig.ID);
				}
			}
		}

		private void m_formatSpanReader_AllDataReceived(IscsiNode node, FormatSpanReader reader)
		{
			SendReceivedDataFinished();
		}

		private void SendReceivedDataFinished()
		{
			RemoveMeFromRunningDiscoverys();
			if (IscsiDiscovery.ReceivedData != null)
			{
				Trace.WriteLine(DateTime.Now.ToString() + "," + DateTime.Now.Millisecond.ToString() + " Discovery finished: ip=" + m_iscsiNode.IP);
				IscsiDiscovery.ReceivedData(m_iscsiNode, Status.Success);
			}
		}

		private void m_formatSpanReader_Progress(IscsiNode node, int progress)
		{
			if (IscsiDiscovery.Progress != null)
			{
				IscsiDiscovery.Progress(node, progress);
			}
		}

		/// <summary>
		/// Returns the text of the first TargetAddress child, or an empty string when there is
		/// none.
		/// </summary>
		private string GetTargetAddress(XmlNode node)
		{
			for (int i = 0; i < node.ChildNodes.Count; i++)
			{
				XmlNode xmlNode = node.ChildNodes[i];
				if (xmlNode.Name == "TargetAddress")
				{
					return xmlNode.InnerText;
				}
			}
			return "";
		}

		/// <summary>
		/// Reads Lun, SizeMB, LockStatus and FileSystem from a Volume element. Missing fields stay
		/// empty, and a later duplicate overwrites an earlier one.
		/// </summary>
		private void AddLun(XmlNode node, TargetNode tNode)
		{
			string lun = "";
			string sizeText = "";
			string lockStatus = "";
			string fileSystem = "";
			for (int i = 0; i < node.ChildNodes.Count; i++)
			{
				if (node.ChildNodes[i].Name == "Lun")
				{
					lun = node.ChildNodes[i].InnerText;
				}
				else if (node.ChildNodes[i].Name == "SizeMB")
				{
					sizeText = node.ChildNodes[i].InnerText;
				}
				else if (node.ChildNodes[i].Name == "LockStatus")
				{
					lockStatus = node.ChildNodes[i].InnerText;
				}
				else if (node.ChildNodes[i].Name == "FileSystem")
				{
					fileSystem = node.ChildNodes[i].InnerText;
				}
			}
			if (tNode != null && int.TryParse(sizeText, out int sizeMB))
			{
				// SizeMB must be a decimal integer; a volume whose size is missing or not a
				// number is not added.
				DiskNode disk = new DiskNode(lun, sizeMB, lockStatus, fileSystem, tNode, m_systemConfig.ID)
				{
					NotInDB = true
				};
				tNode.AddDisk(disk);
			}
		}
	}

	/// <summary>
	/// Queries the format span of each disk of a node in turn. It waits for each reply before
	/// sending the next request and reports through its progress and AllDataReceived events.
	/// </summary>
	public class FormatSpanReader
	{
		public delegate void AllDataReceivedEvent(IscsiNode node, FormatSpanReader reader);

		public delegate void ProgressEvent(IscsiNode node, int progress);

		private static int s_thread = 0;

		/// <summary>
		/// Static, so Read calls of all readers run one after another.
		/// </summary>
		private static object lockobject = new object();

		private IscsiNode m_iscsiNode;

		private ManualResetEvent m_finished;

		/// <summary>
		/// Set by the reply callback or by Dispose to release the wait in Read.
		/// </summary>
		private ManualResetEvent m_receivedDataEvent = new ManualResetEvent(false);

		private bool m_run = true;

		private int m_thread;

		private RcpClient m_client;

		public bool Running => m_run;

		public event AllDataReceivedEvent AllDataReceived;

		public event ProgressEvent progress;

		public FormatSpanReader(IscsiNode node, ManualResetEvent finished, RcpClient client)
		{
			m_client = client;
			m_iscsiNode = node;
			m_finished = finished;
			m_finished.Reset();
			m_thread = s_thread;
			s_thread++;
		}

		/// <summary>
		/// Makes Read stop after its current disk and wakes it if it is waiting. Read then sets
		/// m_finished and skips AllDataReceived.
		/// </summary>
		public void Dispose()
		{
			m_run = false;
			m_receivedDataEvent.Set();
		}

		public void Read()
		{
			lock (lockobject)
			{
				m_run = true;
				int disksRead = 0;
				int diskCount = 0;
				List<TargetNode> targetNodes = m_iscsiNode.TargetNodes;
				foreach (TargetNode item in targetNodes)
				{
					diskCount += item.GetDisks().Count;
				}
				for (int i = 0; i < targetNodes.Count; i++)
				{
					TargetNode targetNode = targetNodes[i];
					if (targetNode == null)
					{
						continue;
					}
					List<DiskNode> disks = targetNode.GetDisks();
					for (int j = 0; j < disks.Count; j++)
					{
						DiskNode diskNode = disks[j];
						if (diskNode != null && m_client != null)
						{
							byte[] array = new byte[4];
							ConvertArray.Copy(ref array, 0, 4, ConvertArray.ToUInt32Arr(m_iscsiNode.IP.GetIpAddressInt()));
							RcpOutputStream rcpOutputStream = new RcpOutputStream();
							rcpOutputStream.write(array, 0, array.Length);
							rcpOutputStream.writeOctet(Convert.ToByte(targetNode.NodeData.TargetId));
							rcpOutputStream.writeOctet(Convert.ToByte(diskNode.GetDiskID()));
							if (m_client != null)
							{
								m_client.sendRequest(7000, RcppOpCodes.CONF_FORMAT_FS_SPAN_r, rcpOutputStream, receiveGetFormatFsSpan, diskNode);
							}
						}
						m_receivedDataEvent.WaitOne();
						// Reset after each wait so that the next disk waits for its own reply.
						m_receivedDataEvent.Reset();
						if (this.progress != null)
						{
							disksRead++;
							// With 3 disks this reports 25, 50 and 75, then 100 after the loop.
							this.progress(m_iscsiNode, 100 * disksRead / (1 + diskCount));
						}
						if (!m_run)
						{
							// Stopping early still sets m_finished, so any thread waiting on it is
							// released.
							m_finished.Set();
							return;
						}
					}
				}
				m_finished.Set();
				this.progress?.Invoke(m_iscsiNode, 100);
				this.AllDataReceived?.Invoke(m_iscsiNode, this);
			}
		}

		private void receiveGetFormatFsSpan(object obj, RcpHeader hdr, RcpInputStream ris)
		{
			DiskNode diskNode = obj as DiskNode;
			// Wakes Read before parsing; only a reply with status 0 and action 1 updates the disk.
			m_receivedDataEvent.Set();
			if (diskNode != null && hdr.status == 0 && hdr.action == 1)
			{
				// The reply holds span start, two skipped octets, a 16-bit span ident and span
				// end; only the ident and the end are stored.
				uint span_start = ris.readULong();
				ris.readOctet();
				ris.readOctet();
				ushort sys_span_ident = ris.readUShort();
				uint span_end = ris.readULong();
				diskNode.SetSpan(sys_span_ident, span_end);
			}
		}
	}
}

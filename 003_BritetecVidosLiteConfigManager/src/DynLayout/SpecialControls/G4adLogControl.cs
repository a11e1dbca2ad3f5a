using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	/// <summary>
	/// Log view of the G4ad page. Each load reads the number of log entries of every selected device
	/// (BiCom.LOG_LENGTH), then each entry by its index (BiCom.LOG_ENTRY), and lists the entries per device
	/// once every reply is in.
	/// </summary>
	public class G4adLogControl : FlowLayoutPanel
	{
		private G4adLog m_parent;
		private System.Windows.Forms.TextBox m_textBoxLog;

		private bool m_sendRequestDone = true;
		private int m_receivedCount;
		private int m_valuesToReceive;
		private int m_rwErrorCount;

		private List<IDevice> m_devices = new List<IDevice>();
		private Dictionary<IDevice, string[]> m_entries = new Dictionary<IDevice, string[]>();

		public G4adLogControl(G4adLog parent)
		{
			m_parent = parent;

			Font = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font;
			FlowDirection = FlowDirection.TopDown;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			Margin = new Padding(0);
			Padding = new Padding(0);

			m_textBoxLog = new System.Windows.Forms.TextBox();
			m_textBoxLog.Multiline = true;
			m_textBoxLog.ReadOnly = true;
			m_textBoxLog.WordWrap = false;
			m_textBoxLog.ScrollBars = ScrollBars.Both;
			m_textBoxLog.Width = 2 * IxdalinStyle.GetControlWidth(this);
			m_textBoxLog.Height = 20 * Font.Height;
			Controls.Add(m_textBoxLog);
		}

		/// <summary>The log view writes nothing, so no write reply concerns it.</summary>
		public void ValueWritten(string id)
		{
		}

		/// <summary>There is nothing pending to stop: the log view has no timer and no save.</summary>
		public void Freeze(bool on)
		{
		}

		public void LoadValues()
		{
			IEnumerable<IDevice> deviceList = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices;
			if (deviceList == null)
				return;

			m_devices.Clear();
			foreach (IDevice device in deviceList)
			{
				if (device != null)
					m_devices.Add(device);
			}

			// The view stays disabled until every reply has arrived.
			Enabled = false;
			m_sendRequestDone = false;
			foreach (IDevice device in m_devices)
			{
				m_valuesToReceive++;
				device.ReadBiComValue(BiCom.LOG_LENGTH, m_parent.GetValueOptions(BiCom.LOG_LENGTH));
			}
			m_sendRequestDone = true;
			CheckReceive();
		}

		public void Reset()
		{
			m_receivedCount = 0;
			m_valuesToReceive = 0;
			m_rwErrorCount = 0;
			m_entries.Clear();
			m_textBoxLog.Text = "";
		}

		public void SetValue(string id, object val, ValueOptions vo)
		{
			if (vo == null || vo.Device == null)
				return;

			if (id == BiCom.LOG_LENGTH)
			{
				int count = 0;
				try { count = Convert.ToInt32(val); } catch { }

				m_entries[vo.Device] = new string[Math.Max(count, 0)];
				m_receivedCount++;

				// The entries are asked for before this reply is counted as the last one.
				bool sendRequestDone = m_sendRequestDone;
				m_sendRequestDone = false;
				for (int i = 0; i < count; i++)
				{
					string entryId = BiComValue.SetIndex(BiCom.LOG_ENTRY, i);
					m_valuesToReceive++;
					vo.Device.ReadBiComValue(entryId, m_parent.GetValueOptions(entryId).IntTag(i));
				}
				m_sendRequestDone = sendRequestDone;
				CheckReceive();
			}
			else if (id.StartsWith(BiCom.LOG_ENTRY))
			{
				string[] entries;
				if (m_entries.TryGetValue(vo.Device, out entries) && vo.iTag >= 0 && vo.iTag < entries.Length)
				{
					byte[] entry = val as byte[];
					entries[vo.iTag] = entry != null ? ConvertArray.ToBinAscii(entry) : Convert.ToString(val);
				}
				m_receivedCount++;
				CheckReceive();
			}
		}

		public void RWError(string id, ValueOptions vo)
		{
			// The id is taken from vo.Tag, the command of the request (with the entry index for LOG_ENTRY).
			string biComId = vo.sTag ?? "";
			if (biComId != BiCom.LOG_LENGTH && !biComId.StartsWith(BiCom.LOG_ENTRY))
				return;

			m_rwErrorCount++;
			CheckReceive();
		}

		private void CheckReceive()
		{
			if (!m_sendRequestDone)
				return;

			if (m_receivedCount == m_valuesToReceive)
			{
				m_receivedCount = 0;
				ShowLog();
				m_parent.SendEventValueReceived();
			}
			else if (m_receivedCount + m_rwErrorCount == m_valuesToReceive)
			{
				// What came in is shown; the page is told about the entries that could not be read.
				ShowLog();
				m_parent.ReadWriteError = true;
			}
		}

		/// <summary>
		/// One line per entry in index order; with more than one device each device's entries follow its name.
		/// </summary>
		private void ShowLog()
		{
			StringBuilder sb = new StringBuilder();
			foreach (IDevice device in m_devices)
			{
				string[] entries;
				if (!m_entries.TryGetValue(device, out entries))
					continue;
				if (m_devices.Count > 1)
					sb.AppendLine(device.Name);
				foreach (string entry in entries)
					sb.AppendLine(entry ?? "");
			}
			m_textBoxLog.Text = sb.ToString();
			Enabled = true;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	/// <summary>
	/// Takes a type of control and uses it to make a configurable control;
	/// adds a pop-up list of devices
	/// </summary>
	public class DynIPBox : DynIPBoxBase<DynIPBoxControl>
	{
		#region Overrides

		/// <summary>
		/// Initializes the life check timer
		/// </summary>
		protected override void InitLifeCheckTimer()
		{
			// Creates the timer only once, so calling this again never adds a second Elapsed
			// handler.
			if (m_lifeCheckTimerForms != null)
				return;
			m_lifeCheckTimerForms = new System.Timers.Timer();
			// Ticks once per second; the update counter below counts these ticks.
			m_lifeCheckTimerForms.Interval = 1000;
			// Elapsed is marshalled through Info.Sync, so the handler can touch the text box
			// colour on the UI thread.
			m_lifeCheckTimerForms.SynchronizingObject = Info.Sync;
			m_lifeCheckTimerForms.Elapsed += new ElapsedEventHandler(LifeCheckTimerEventProcessor);
		}

		#endregion

		#region Life Checker

		private System.Timers.Timer m_lifeCheckTimerForms = null;

		/// <summary>
		/// Event processor for m_lifeCheckTimer, which checks to see the status of the
		/// current device
		/// </summary>
		/// <param name="myObject">Who called this event</param>
		/// <param name="myEventArgs">EventArgs</param>
		private void LifeCheckTimerEventProcessor(Object myObject, EventArgs myEventArgs)
		{
			if (DControl.Address == "0.0.0.0")
			{
				DControl.TextBox.ForeColor = Color.Black;
				return;
			}
			// Malformed input is shown red without creating any device.
			if (!IsValidData())
			{
				DControl.TextBox.ForeColor = Color.Red;
				return;
			}

			String ip = DControl.Address;
			// A device already known to the device manager is checked directly, with no private
			// probe device.
			IDevice d = DeviceManager.GetDeviceByUrlID(ip);
			if (d != null)
			{
				DControl.TextBox.ForeColor = DeviceLifeCheck(d);
				return;
			}
			// The private probe device is reused while the typed address stays the same.
			if (m_lifeCheckDevice != null && m_lifeCheckDevice.URL.ID == ip)
			{
				DControl.TextBox.ForeColor = DeviceLifeCheck(m_lifeCheckDevice);
                m_lifeCheckDeviceUpdateCount++;
                // At one tick per second, ten ticks mean service info is re-read about every 10
                // seconds.
                if (m_lifeCheckDeviceUpdateCount >= 10) //every 10 seconds update information
                {
                    m_lifeCheckDeviceUpdateCount = 0;
                    m_lifeCheckDevice.ReadDeviceValue(Cmd.Serviceinfo.devServicesInfo, 0, Utility.ValueOptions.ReadValueOptions());
                }
			}
			else
			{
				// The address changed or no probe exists yet: red until the new probe reports
				// back.
				Url url = new Url(ip);
				DControl.TextBox.ForeColor = Color.Red;
				if (m_lifeCheckDevice != null)
				{
					// The old probe is shut down before it is replaced, so only one probe runs per
					// box.
					m_lifeCheckDevice.Shutdown = true;
					m_lifeCheckDeviceUpdateCount = 0;
				}
				m_lifeCheckDevice = new RcppDevice(0, ip, url);
				m_lifeCheckDevice.LoadInitialValues(LoadInitialValuesMode.All);
			}
		} //void LifeCheckTimerEventProcessor(Object myObject, EventArgs myEventArgs)

		#endregion

		#region PopUp List

		private PopUpListDialog m_popUpListDialog = null;

		/// <summary>
		/// Kills the popUpListDialog.
		/// </summary>
		private void KillPopUpListDialog()
		{
			// The dialog's events can still arrive after the control has gone.
			if (DControl == null)
				return;

			DControl.TextBox.BackColor = Color.White;
			if (m_popUpListDialog == null)
				return;
			// Handlers are detached before Close so that closing cannot re-enter this method.
			m_popUpListDialog.selectedIndexChanged -= new PopUpListDialog.SelectedIndexChangedDelegate(m_popUpListDialog_selectedIndexChanged);
			m_popUpListDialog.mouseLeave -= new PopUpListDialog.MouseLeaveDelegate(m_popUpListDialog_mouseLeave);
			m_popUpListDialog.Close();
			m_popUpListDialog.Dispose();
			m_popUpListDialog = null;
		}

		private void m_popUpListDialog_selectedIndexChanged(string key)
		{
			if (DControl == null)
				return;

			DControl.Address = key;
			KillPopUpListDialog();
		}

		private void m_popUpListDialog_mouseLeave()
		{
			KillPopUpListDialog();
		}

		/// <summary>
		/// Opens the pop-up list dialog
		/// </summary>
		protected void OnShowPopUpList()
		{
			// Only one pop-up list is open at a time.
			if (m_popUpListDialog != null)
				return;

			Dictionary<string, string> items = new Dictionary<string, string>();

			// create pop up list devices

			IEnumerable<IDevice> devices = DeviceManager.Devices;
			foreach (IDevice device in devices)
			{
				// A null family, type or filter means no restriction of that kind.
				if (m_popUpListDeviceFamily != null)
					if (!RcppUtil.AllDeviceFamilyMatch(device, m_popUpListDeviceFamily))
						continue;
				if (m_popUpListDeviceType != null)
					if (!RcppUtil.AllDeviceTypesMatch(device, m_popUpListDeviceType))
						continue;

				if (m_popUpListFilter != null)
				{
					bool stop = false;
					// Devices whose URL ID is in the filter array are left out of the list.
					for (int i = 0; i < m_popUpListFilter.Length; i++)
					{
						if (m_popUpListFilter[i] == device.URL.ID)
						{
							stop = true;
							break;
						}
					}
					if (stop)
						continue;
				}

				bool addToList = false;

				// Any other list type adds nothing, so the list can come out empty.
				switch (m_popUpListType)
				{
					case PopUpListTypeEn.All:
						addToList = true;
						break;
					case PopUpListTypeEn.Receiver:
						if (device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Decoder))
							addToList = true;
						break;
					case PopUpListTypeEn.Transmitter:
						if (device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Encoder))
							addToList = true;
						break;
				}
				if (addToList)
				{
					String ipAddredd = "";
					if (m_popUpIpAddrOnly)
					{
						ipAddredd = device.URL.IpAddress;
					}
					else
						ipAddredd = device.URL.URL;

					// Keys are addresses, so duplicates keep the first device's type name.
					if (!items.ContainsKey(ipAddredd))    // there can be several devices with same IP address, because device info stores more devices under IP address
						items.Add(ipAddredd, ipAddredd + " (" + device.TypeInfo.Name + ")");
				}
			} //foreach (Device device in devices)

			m_popUpListDialog = new PopUpListDialog(tr("Devices found:") + " " + items.Count.ToString(), items);
			// Opens just up and left of the cursor so the pointer starts inside it; leaving it
			// closes the list.
			m_popUpListDialog.Top = Cursor.Position.Y - 20;
			m_popUpListDialog.Left = Cursor.Position.X - 20;
			m_popUpListDialog.Sorted = true;
			m_popUpListDialog.selectedIndexChanged += new PopUpListDialog.SelectedIndexChangedDelegate(m_popUpListDialog_selectedIndexChanged);
			m_popUpListDialog.mouseLeave += new PopUpListDialog.MouseLeaveDelegate(m_popUpListDialog_mouseLeave);
			m_popUpListDialog.Show();

			// The blue background marks the box while the list is open; KillPopUpListDialog sets
			// it back to white.
			DControl.TextBox.BackColor = Color.LightSkyBlue;
		} //void OnShowPopUpList()

		#endregion

		#region TextBox Events

		/// <summary>
		/// KeyPress event for TextBox, this event allows '.', '0'-'9', ':' and control keys to be entered. Others are ignored.
		/// </summary>
		/// <param name="sender">Object sending the event</param>
		/// <param name="e">Contains event data</param>
		protected void this_KeyPress(object sender, KeyPressEventArgs e)
		{
			// In URL mode every key is passed through with no filtering.
			if (m_allowURL)
			{
				e.Handled = false;
				return;
			}

			bool acceptedKey = false;

			char c = e.KeyChar;
			switch (c)
			{
				case '.':
				case '0':
				case '1':
				case '2':
				case '3':
				case '4':
				case '5':
				case '6':
				case '7':
				case '8':
				case '9':
					acceptedKey = true;
					break;
				case ':':
					if (m_allowPort)
						acceptedKey = true;
					break;
			}

			if (m_allowPort)
			{
				if (DControl.Address.Length > 21)
					acceptedKey = false;
			}
			else
			{
				if (DControl.Address.Length > 15)
					acceptedKey = false;
			}

			// Ctrl+C (3), Backspace (8) and Ctrl+V (22) are always accepted, even over the length
			// cap, so text can still be edited.
			c = e.KeyChar;
			switch (c)
			{
				case (char)3:
				case (char)8:
				case (char)22:
					acceptedKey = true;
					break;
			}

			e.Handled = !acceptedKey;
		}

		protected void this_KeyDown(object sender, KeyEventArgs e)
		{
			CheckControlKey(e.KeyCode, this);
		}

		#endregion

		#region Construction

		// Creates a new DynIPBox field.
		/// <summary>
		/// Initializes a new instance of the DynIPBox class.
		/// </summary>
		public DynIPBox()
			: base()
		{
			DControl.showPopUpList += new System.Action(OnShowPopUpList);
			DControl.TextBox.TextChanged += new EventHandler(this_TextChanged);
			DControl.TextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this_KeyPress);
			DControl.TextBox.KeyDown += new KeyEventHandler(this_KeyDown);
		}

		#endregion

		#region Static

		public static IDynControl CreateDynControl(Attributes a)
		{
			return new DynIPBox();
		}

		#endregion
	} //class DynIPBox : IDynControl
} //namespace Britetec.VidosLite.ConfigManager.DynLayout

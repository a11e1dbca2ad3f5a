/*
 * Lets a user assign up to four remote cameras to a transcoder device and set a pair of forwarding
 * ports for each, reading and writing the transcoder through RCP+ opcodes. LoadValues locks the
 * parent, requests the transcoder's local HTTP/HTTPS ports through a ValueForwarderLoadTask and
 * starts an autodetect XML load. ValueForwarderDoneRead then fills the transcoder port panel, and
 * the autodetect response builds each row's device list in CompleteInitGUI. SaveValues sends one
 * CONF_ADD_REMOTE_DEVICE record per changed row and counts the pending writes in m_toSaveCount.
 * OnValueResponse marshals every reply back, and ValueWritten or RWError counts them down until
 * the save finishes. All per-row arrays share index 0..3, and row i is remote-device slot i+1 on
 * the transcoder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice;
using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	/// <summary>
	/// Lays out camera panels, a centred transcoder panel and port-forwarding panels in columns,
	/// with a router button at the bottom right, and draws connector lines between them in OnPaint.
	/// </summary>
	public class TranscoderSetupControl : UserControl
	{
		/// <summary>
		/// Static so the constructor can translate its strings before InitializeComponent runs;
		/// every lookup uses this control's name as the translation context.
		/// </summary>
		public static string tr(string text)
		{
			return Translator.Translate("TranscoderSetupControl", text);
		}
		#region Private data
		/// <summary>
		/// Hosting setup object; supplies value options, control state, locking, status and the
		/// save/receive events, and every handler returns early while it is null or frozen.
		/// </summary>
		private TranscoderSetup m_parent = null;
		/// <summary>
		/// Number of CONF_ADD_REMOTE_DEVICE writes still awaiting a reply; SaveValues resets it and
		/// increments it per write, and ValueWritten and RWError decrement it, with the save
		/// finishing when it reaches zero.
		/// </summary>
		private int m_toSaveCount = 0;
		/// <summary>
		/// First target device, set by LoadValues and cleared by Reset; most methods dereference it
		/// without a check, so LoadValues must have set it before saving or loading rows.
		/// </summary>
		private RcppDevice m_transcoder = null;

		private TranscoderConfPanel m_transcoderConfPanel;

		/// <summary>
		/// One combo data source per row; a selection index refers to a position in that row's
		/// list, and index 0 is treated as "no device".
		/// </summary>
		private BindingSource[] m_bindingSource = new BindingSource[4];
		/// <summary>
		/// Selection last accepted in OnDataChanged, after any confirmation; used to detect a real
		/// change and to restore the combo when the user cancels.
		/// </summary>
		private int[] m_initiallySelectedDevices = new int[4];
		/// <summary>
		/// Selection last sent to or loaded from the transcoder; SaveValues compares the current
		/// selection against it to decide whether the row needs a new record.
		/// </summary>
		private int[] m_savedDevices = new int[4];

		/// <summary>
		/// One dialog instance is reused; SetValue checks its Visible flag so a second UPnP reply
		/// only refreshes its list and ports instead of opening it again.
		/// </summary>
		private ConfigureRouterDialog m_confRouterDialog = new ConfigureRouterDialog();
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_configureRouterButton = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
		private BindingSource m_routersBindingSource = new BindingSource();
		private AutodetectXmlCollection m_autodetectXmlCollection = new AutodetectXmlCollection();
		private LoadInitialValuesManager m_loadInitialValuesManager = new LoadInitialValuesManager();
		private List<IDevice> m_newDevicesToSave = new List<IDevice>();
		/// <summary>
		/// Hardware IDs taken from HWVersion that are kept out of the device lists built in
		/// CompleteInitGUI.
		/// </summary>
		private int[] m_excludedDevicesHWID = new int[] { 21, 38, 39, 78, 83, 118, 84, 85, 108, 84 };
		/// <summary>
		/// Hardware IDs above this bound are kept out of the lists as well.
		/// </summary>
		private int m_upperincludedDevicesHWID = 240;
		/// <summary>
		/// Remote-device records read from the transcoder per row; SaveValues edits them in place
		/// when only ports, name or password changed.
		/// </summary>
		private ConfAddRemoteDevice[] m_remoteDeviceArray = new ConfAddRemoteDevice[4];
		private CameraConfPanel[] m_cameraConfigPanel = new CameraConfPanel[4];
		private PortForwardingConfPanel[] m_portForwardingConfPanel = new PortForwardingConfPanel[4];
		#endregion

		#region Strings for translation
		private string m_NoneString = "";
		private string m_NoInNetworkScan = "";
		private string m_CameraString = "";
		private string m_deviceStatusUnknown = "";
		private string m_configureRouterString = "";
		private string m_changingWarningTitle = "";
		private string m_changingWarning = "";
		private string m_noUPnPFound = "";
		#endregion

		#region Constructor
		public TranscoderSetupControl(TranscoderSetup parent)
		{
			m_parent = parent;
			m_NoneString = tr("None");
			m_NoInNetworkScan = TranscoderSetupControl.tr("Not in scan");
			m_CameraString = tr("Camera");
			m_deviceStatusUnknown = tr("Unknown");
			m_configureRouterString = tr("Configure Router...");
			m_changingWarningTitle = tr("Warning");
			m_changingWarning = tr("Changing the camera will stop transcoder-managed recording for it. All respective recordings will be lost.\nClick 'OK' to confirm the change. Click 'Cancel' if you want to back up important recordings first.");
			m_noUPnPFound = tr("UPnP device not found");

			InitializeComponent();

			// Set after InitializeComponent because that method replaces the button created by the
			// field initializer with a new instance.
			m_configureRouterButton.Text = m_configureRouterString;

			for (int i = 0; i < m_cameraConfigPanel.Length; i++)
			{
				// Each panel receives its row index, and both panel types feed the same two
				// handlers, which tell rows apart by the camera number in the event arguments.
				m_cameraConfigPanel[i] = new CameraConfPanel(i);
				m_cameraConfigPanel[i].FocusOnPanelsElement += OnFocusOnElement;
				m_cameraConfigPanel[i].DataChanged += OnDataChanged;
				this.Controls.Add(m_cameraConfigPanel[i]);
			}
			for (int i = 0; i < m_portForwardingConfPanel.Length; i++)
			{
				m_portForwardingConfPanel[i] = new PortForwardingConfPanel(i);
				m_portForwardingConfPanel[i].FocusOnPanelsElement += OnFocusOnElement;
				m_portForwardingConfPanel[i].DataChanged += OnDataChanged;
				this.Controls.Add(m_portForwardingConfPanel[i]);
			}

			// Four rows of panel height plus a 10px gap each, plus a 50px strip for the router
			// button; a panel height of 100 gives 110 * 4 + 50 = 490.
			this.Height = (m_cameraConfigPanel[0].Height + 10) * m_cameraConfigPanel.Length + 50;
			// Left margin of 10, the camera column, a 65px gap, the transcoder panel, another 65px
			// gap and the port column.
			this.Width = 10 + m_cameraConfigPanel[0].Width + 65 + m_transcoderConfPanel.Width + 65 + m_portForwardingConfPanel[0].Width;

			for (int i = 0; i < m_portForwardingConfPanel.Length; i++)
			{
				// Port panels sit 50px right of the transcoder panel and are vertically centred on
				// their camera row; with camera height 100 and port height 60, row 2 gets y = 2 *
				// 110 + 20 = 240.
				m_portForwardingConfPanel[i].Location = new Point(10 + m_cameraConfigPanel[0].Width + 50 + m_transcoderConfPanel.Width, i * (m_cameraConfigPanel[0].Height + 10) + (m_cameraConfigPanel[0].Height - m_portForwardingConfPanel[i].Height) / 2);
			}

			// Centred horizontally, and vertically within the area above the bottom 50px strip, so
			// the connector lines in OnPaint meet its top and bottom edges.
			m_transcoderConfPanel.Location = new Point((this.Width - m_transcoderConfPanel.Width) / 2, (this.Height - 50 - m_transcoderConfPanel.Height) / 2);
			// Kept 5px in from the bottom-right corner of the control.
			m_configureRouterButton.Location = new Point(this.Width - m_configureRouterButton.Width - 5, this.Height - m_configureRouterButton.Height - 5);

			this.BackColor = Color.Transparent;
			this.Paint += OnPaint;
		}
		#endregion

		#region Component designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_configureRouterButton = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_transcoderConfPanel = new TranscoderConfPanel(300, 75, 80, 443);
			this.SuspendLayout();
			// 
			// m_transcoderConfPanel
			//
			this.m_transcoderConfPanel.BorderColor = LayoutManagement.ColorScheme.GroupBoxHeaderColor;
			this.m_transcoderConfPanel.BorderSize = 1;
			this.m_transcoderConfPanel.HTTPPort = 80;
			this.m_transcoderConfPanel.HTTPSPort = 443;
			this.m_transcoderConfPanel.Location = new System.Drawing.Point(0, 0);
			this.m_transcoderConfPanel.Name = "m_transcoderConfPanel";
			this.m_transcoderConfPanel.Size = new System.Drawing.Size(302, 77);
			this.m_transcoderConfPanel.TabIndex = 1;
			// 
			// m_configureRouterButton
			// 
			this.m_configureRouterButton.Location = new System.Drawing.Point(176, 83);
			this.m_configureRouterButton.Name = "m_configureRouterButton";
			this.m_configureRouterButton.Size = new System.Drawing.Size(126, 23);
			this.m_configureRouterButton.TabIndex = 0;
			this.m_configureRouterButton.UseVisualStyleBackColor = true;
			this.m_configureRouterButton.Click += OnButtonClicked;
			// 
			// TranscoderSetupControl
			// 
			this.Controls.Add(this.m_configureRouterButton);
			this.Controls.Add(this.m_transcoderConfPanel);
			this.Name = "TranscoderSetupControl";
			this.Size = new System.Drawing.Size(306, 112);
			this.ResumeLayout(false);
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Only drops the transcoder reference; row selections, lists and cached records stay until
		/// CompleteInitGUI rebuilds them.
		/// </summary>
		public void Reset()
		{
			m_transcoder = null;
		}

		/// <summary>
		/// Looks up the device for the row's current list entry by URL; the method returns true
		/// whatever that lookup finds.
		/// </summary>
		private bool CheckIfPasswordIsCorrect(int deviceIndex)
		{
			if (m_bindingSource[deviceIndex] != null)
			{
				List<DeviceForComboBox> strList = (List<DeviceForComboBox>)m_bindingSource[deviceIndex].DataSource;
				if (strList != null)
				{
					IDevice cameraDevice = GetDevice(strList[m_cameraConfigPanel[deviceIndex].DeviceListSelection].URL, 0, null);
				}
			}
			return true;
		}

		/// <summary>
		/// Passed as the callback for every read and write in this control; replies are posted to
		/// DeviceManager.SynchronizingObject before dispatch so the handlers run in its context.
		/// </summary>
		private void OnValueResponse(string id, object val, ValueOptions vo)
		{
			Action action = new Action(() =>
			{

				// The error flag is tested first, so failed reads and failed writes both go to
				// RWError rather than SetValue or ValueWritten.
				if (vo.Error)//Error
				{
					RWError(id, vo);
				}
				else if (vo.IsReadOperation)
				{
					SetValue(id, val, vo);
				}
				else
				{
					ValueWritten(id, vo);
				}
			});
			DeviceManager.SynchronizingObject.BeginInvoke(action, null);
		}

		/// <summary>
		/// Per row, either clears the slot (selection 0), writes a new record built from the
		/// selected scan item, or rewrites the cached record when only its editable fields changed.
		/// </summary>
		public void SaveValues()//Assume that input verification is done when call this function
		{
			// Reset before any write is sent, because each reply decrements it and the zero test
			// at the end relies on counting only this round's writes.
			m_toSaveCount = 0;

			for (int i = 0; i < m_cameraConfigPanel.Length; i++)
			{
				byte[] val = new byte[1];

				// The row's selection differs from the last saved one, so a whole new record (or a
				// cleared slot) is needed.
				if (m_cameraConfigPanel[i].DeviceListSelection != m_savedDevices[i])
				{
					m_initiallySelectedDevices[i] = m_cameraConfigPanel[i].DeviceListSelection;

					if (m_cameraConfigPanel[i].DeviceListSelection == 0)
					{
						// A 67-byte record of zeros is sent to slot i+1, and the row is then
						// recorded as saved with no device.
						val = new byte[67];
						for (int j = 0; j < val.Length; j++)
						{
							val[j] = 0;
						}
						m_toSaveCount++;
						m_transcoder.WriteDeviceValue(RcppOpCodes.CONF_ADD_REMOTE_DEVICE_w, (ushort)(i + 1), val, m_parent.GetValueOptions(OnValueResponse));
						m_savedDevices[i] = 0;
					}
					else if (m_cameraConfigPanel[i].AutodetectItem != null)
					{
						ushort HttpRemotePort = 0;
						ushort HttpsRemotePort = 0;

						// TryParse sets the out value to 0 when the text is not a valid ushort, so
						// an unreadable port is written as 0.
						ushort.TryParse(m_cameraConfigPanel[i].AutodetectItem.HttpPort, out HttpRemotePort);
						ushort.TryParse(m_cameraConfigPanel[i].AutodetectItem.HttpsPort, out HttpsRemotePort);
						ConfAddRemoteDevice confAddRemoteDevice = new ConfAddRemoteDevice(true);

						// Forwarder ports come from the row's port panel and remote ports from the
						// camera's scan data; the ushort casts wrap values outside 0..65535.
						confAddRemoteDevice.HttpForwarderPort = (ushort)m_portForwardingConfPanel[i].HTTPPort;
						confAddRemoteDevice.HttpsForwarderPort = (ushort)m_portForwardingConfPanel[i].HTTPSPort;
						confAddRemoteDevice.HttpRemotePort = HttpRemotePort;
						confAddRemoteDevice.HttpsRemotePort = HttpsRemotePort;
						confAddRemoteDevice.LineCnt = (ushort)m_cameraConfigPanel[i].AutodetectItem.Lines;
						confAddRemoteDevice.MAC = m_cameraConfigPanel[i].AutodetectItem.MAC;
						confAddRemoteDevice.MaxCoderPerLine = 2;

						string password = m_cameraConfigPanel[i].Password;
						// Non-empty strings get a trailing '\0' before packing and empty ones stay
						// empty; a password "cam" is written as the four characters "cam\0".
						if (!string.IsNullOrEmpty(password))
						{
							password += '\0';
						}
						confAddRemoteDevice.Password = SecureStringTools.SecureString(password, false);
						confAddRemoteDevice.URL = m_cameraConfigPanel[i].AutodetectItem.URL.ID;
						if (confAddRemoteDevice.URL.Length > 0)
						{
							confAddRemoteDevice.URL += '\0';
						}
						confAddRemoteDevice.DeviceName = m_cameraConfigPanel[i].DeviceName;
						if (confAddRemoteDevice.DeviceName.Length > 0)
						{
							confAddRemoteDevice.DeviceName += '\0';
						}

						val = confAddRemoteDevice.GetByteArr();

						m_toSaveCount++;
						m_transcoder.WriteDeviceValue(RcppOpCodes.CONF_ADD_REMOTE_DEVICE_w, (ushort)(i + 1), val, m_parent.GetValueOptions(OnValueResponse));
						// The row is marked saved when the write is sent, not when the reply
						// arrives.
						m_savedDevices[i] = m_cameraConfigPanel[i].DeviceListSelection;
					}
				}
				else
				{
					// Selection unchanged: the cached record from the transcoder is rewritten only
					// when the panels' forwarder ports, device name or password differ from it.
					ConfAddRemoteDevice confAddRemoteDevice = m_remoteDeviceArray[i];
					if (confAddRemoteDevice != null)
					{
						if (confAddRemoteDevice.HttpForwarderPort != (ushort)m_portForwardingConfPanel[i].HTTPPort ||
							confAddRemoteDevice.HttpsForwarderPort != (ushort)m_portForwardingConfPanel[i].HTTPSPort ||
							confAddRemoteDevice.HttpRemotePort != m_remoteDeviceArray[i].HttpRemotePort ||
							confAddRemoteDevice.HttpsRemotePort != m_remoteDeviceArray[i].HttpsRemotePort ||
							confAddRemoteDevice.DeviceName != m_cameraConfigPanel[i].DeviceName ||
							!SecureStringTools.IsEqual(confAddRemoteDevice.Password, m_cameraConfigPanel[i].Password))
						{
							// The cached record is changed in place, so m_remoteDeviceArray
							// already holds the new values once the write is sent; URL and MAC
							// keep their loaded values.
							confAddRemoteDevice.HttpForwarderPort = (ushort)m_portForwardingConfPanel[i].HTTPPort;
							confAddRemoteDevice.HttpsForwarderPort = (ushort)m_portForwardingConfPanel[i].HTTPSPort;
							confAddRemoteDevice.HttpRemotePort = m_remoteDeviceArray[i].HttpRemotePort;
							confAddRemoteDevice.HttpsRemotePort = m_remoteDeviceArray[i].HttpsRemotePort;

							string password = m_cameraConfigPanel[i].Password;
							if (!string.IsNullOrEmpty(password))
							{
								password += '\0';
							}
							confAddRemoteDevice.Password = SecureStringTools.SecureString(password, false);
							// Same terminator rule as above: '\0' is appended only when the name
							// is non-empty.
							confAddRemoteDevice.DeviceName = m_cameraConfigPanel[i].DeviceName + (m_cameraConfigPanel[i].DeviceName.Length > 0 ? "\0" : "");

							val = confAddRemoteDevice.GetByteArr();

							m_toSaveCount++;
							m_transcoder.WriteDeviceValue(RcppOpCodes.CONF_ADD_REMOTE_DEVICE_w, (ushort)(i + 1), val, m_parent.GetValueOptions(OnValueResponse));
						}
					}
				}
			}

			// With no writes sent, no reply will ever reach ValueWritten, so the finishing steps
			// it would run are done here instead.
			if (m_toSaveCount == 0)
			{
				m_transcoder.CreateDevices();
				m_parent.IsValueChanged = false;
				m_parent.SendEventValueSaved();
			}
		}

		private string prepareURLWithoutPort(string protocol)
		{
			string sReturn = "";
			if (protocol == "https")
				sReturn = "https://";
			else
				sReturn = "http://";

			if (m_transcoder.URL.DomainName.Length > 0)
				sReturn += m_transcoder.URL.DomainName;
			else if (m_transcoder.URL.Host!= null && m_transcoder.URL.Host.Length >0)
				sReturn += m_transcoder.URL.Host;

			return sReturn;

		}

		/// <summary>
		/// Returns quietly when frozen, when there are no targets, or when the first target is not
		/// a transcoder or has no remote-device collection; otherwise it locks the parent until
		/// CompleteInitGUI or an error path unlocks it.
		/// </summary>
		public void LoadValues()
		{
			if (m_parent == null || m_parent.State == ControlState.Freeze)
				return;

			var devices = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices;
			if (devices == null || devices.Count() == 0)
				return;
			m_transcoder = devices.First() as RcppDevice;
			if (m_transcoder.IsTranscoder == false)
			{
				return;
			}
			if (m_transcoder.ConfAddRemoteDeviceCollection == null)
			{
				return;
			}
			ShowMessage();
			Hashtable reqValues = new Hashtable();
			// Both local ports are requested in one task, keyed by their tag codes; the results
			// come back together in ValueForwarderDoneRead.
			reqValues.Add(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_LOCAL_HTTP_PORT_r), new ForwarderValue(RcppOpCodes.CONF_LOCAL_HTTP_PORT_r, 0, 1, 5000, 0));
			reqValues.Add(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_LOCAL_HTTPS_PORT_r), new ForwarderValue(RcppOpCodes.CONF_LOCAL_HTTPS_PORT_r, 0, 1, 5000, 0));

			// The task object is not stored; its completion is reported only through
			// ValueForwarderDoneRead.
			new ValueForwarderLoadTask(m_parent, m_transcoder, reqValues, ValueForwarderDoneRead);

			// Started after the port request; its reply builds the row lists and unlocks the
			// parent.
			LoadAutodetectXml();
		}

		/// <summary>
		/// Returns the first entry whose IP, IPv6 or URL equals the given text, or 0 when nothing
		/// matches.
		/// </summary>
		private int GetIndexInList(string url, List<DeviceForComboBox> list)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].IP == url || list[i].IPv6 == url || list[i].URL == url)
				{
					return i;
				}
			}
			return 0;
		}

		/// <summary>
		/// Looks first for a device reachable through the transcoder at "host:forwarderPort", by
		/// URL and then by URL ID, and only then for the plain url; a port of 0 or no transcoder
		/// skips the first step.
		/// </summary>
		public IDevice GetDevice(ushort forwarderPort, string url)
		{
			IDevice retDevice = null;

			if (m_transcoder != null && forwarderPort != 0)
			{
				if (retDevice == null)
				{
					retDevice = DeviceManager.GetDeviceByUrl(m_transcoder.URL.Host + ":" + forwarderPort);
				}
				if (retDevice == null)
				{
					retDevice = DeviceManager.GetDeviceByUrlID(m_transcoder.URL.Host + ":" + forwarderPort);
				}
			}

			if (retDevice == null && url != null)
			{
				retDevice = DeviceManager.GetDeviceByUrl(url);
				if (retDevice == null)
				{
					retDevice = DeviceManager.GetDeviceByUrlID(url);
				}
			}

			return retDevice;
		}

		/// <summary>
		/// Tries IP address, domain name, URL and URL ID for the given text in that order, then
		/// transcoder "host:port", then the MAC, returning the first hit or null.
		/// </summary>
		public IDevice GetDevice(string url, int port, string mac) //Times to use: Creation
		{
			IDevice retDevice = DeviceManager.GetDeviceByIpAddress(url);
			if (retDevice != null)
			{
				return retDevice;
			}

			retDevice = DeviceManager.GetDeviceByDomainName(url);
			if (retDevice != null)
			{
				return retDevice;
			}

			retDevice = DeviceManager.GetDeviceByUrl(url);
			if (retDevice != null)
			{
				return retDevice;
			}

			retDevice = DeviceManager.GetDeviceByUrlID(url);
			if (retDevice != null)
			{
				return retDevice;
			}

			if (m_transcoder != null && port != 0)
			{
				if (retDevice == null)
				{
					retDevice = DeviceManager.GetDeviceByUrl(m_transcoder.URL.Host + ":" + port);
				}
				if (retDevice == null)
				{
					retDevice = DeviceManager.GetDeviceByUrlID(m_transcoder.URL.Host + ":" + port);
				}
			}
			if (retDevice == null && mac != null)
			{
				retDevice = DeviceManager.GetDeviceByMacAddress(mac);
			}

			return retDevice;
		}

		private void InitGUI()
		{
			// Reads the transcoder's cached values for the two requested local ports; a missing
			// value shows as -1 in the panel.
			RcpPlusValue value = m_transcoder.GetDeviceValue((ushort)0x0954);
			if (value == null)
			{
				m_transcoderConfPanel.HTTPPort = -1;
			}
			else
			{
				m_transcoderConfPanel.HTTPPort = value.GetInt(0);
			}

			value = m_transcoder.GetDeviceValue((ushort)0x0A0E);
			if (value == null)
			{
				m_transcoderConfPanel.HTTPSPort = -1;
			}
			else
			{
				m_transcoderConfPanel.HTTPSPort = value.GetInt(0);
			}
		}

		/// <summary>
		/// Builds the shared base list ("None" plus filtered scan results), then gives each row a
		/// copy, with rows stored on the transcoder preselected and the rest reset.
		/// </summary>
		private void CompleteInitGUI()
		{
			List<DeviceForComboBox> strList = new List<DeviceForComboBox>();
			strList.Add(new DeviceForComboBox("", "", "", m_NoneString));

			foreach (AutodetectItem autodetectItem in m_autodetectXmlCollection.AutodetectItems)
			{
				// HWVersion needs at least 8 characters; characters 4-5 are read as a hex ID, so
				// "1F" there gives 31.
				if (autodetectItem.HWVersion.Length >= 8)
				{
					if (int.TryParse(autodetectItem.HWVersion.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out int deviceHWID))
					{
						// Only devices whose firmware compares greater than "00000500" are listed.
						if (VersionTools.IsFirmwareVersion(autodetectItem.SWVersion, ">", "00000500"))
						{
							// do not show this devices
							bool isExcluded = false;
							for (int i = 0; i < m_excludedDevicesHWID.Length; i++)
							{
								if (deviceHWID == m_excludedDevicesHWID[i])
								{
									isExcluded = true;
									break;
								}
							}

							if (!isExcluded && deviceHWID <= m_upperincludedDevicesHWID)
							{
								strList.Add(new DeviceForComboBox(autodetectItem.URL.ID, autodetectItem.IP, autodetectItem.IPv6, autodetectItem, autodetectItem.URL.ID + " (" + autodetectItem.Name + ")"));
							}

						}
					}
				}
			}
			// Ordering follows DeviceForComboBox's own comparison.
			strList.Sort();

			bool[] writableRows = new bool[4];

			// Each stored record's key is a slot number 1..4 and maps to row key - 1; records with
			// an empty URL leave their row for the reset loop below.
			foreach (KeyValuePair<UInt16, ConfAddRemoteDevice> kvp in m_transcoder.ConfAddRemoteDeviceCollection.Items)
			{
				int i = kvp.Key - 1;
				if (i < 0)
					return;

				if (kvp.Value.URL.Length != 0)
				{
					writableRows[i] = true;
					// A device already known at the transcoder's forwarding port is preferred over
					// a search of the scan results.
					IDevice device = GetDevice(kvp.Value.HttpForwarderPort, null);
					AutodetectItem autodetectItem = null;

					if (device == null)
					{
						// The first scan item wins that matches any of: a URL form of the stored
						// URL with the same MAC, its IP, IPv6 or link, its IPv6 link with the same
						// MAC, or the MAC alone.
						foreach (AutodetectItem item in m_autodetectXmlCollection.AutodetectItems)
						{
							if (item.URL.DomainName == kvp.Value.URL ||
								item.URL.URL == kvp.Value.URL ||
								item.URL.URL == kvp.Value.URL ||
								item.URL.IpAddress == kvp.Value.URL ||
								item.URL.IpAddressV4 == kvp.Value.URL ||
								item.URL.IpAddressV6 == kvp.Value.URL)
							{
								if (item.MAC == kvp.Value.MAC)
								{
									autodetectItem = item;
									break;
								}
							}
							if (item.IP == kvp.Value.URL ||
								item.IPv6 == kvp.Value.URL ||
								item.Link == kvp.Value.URL ||
								(item.LinkIPv6 == kvp.Value.URL && item.MAC == kvp.Value.MAC))
							{
								autodetectItem = item;
								break;
							}
							if (item.MAC == kvp.Value.MAC)
							{
								autodetectItem = item;
								break;
							}
						}

						if (autodetectItem != null)
						{
							device = AutodetectXmlCollection.GetCreateDevice(autodetectItem);
						}
					}

					m_bindingSource[i] = new BindingSource();
					// Copied so the "Not in scan" entry appended below appears only in this row's
					// list.
					List<DeviceForComboBox> tempStrList = new List<DeviceForComboBox>(strList);

					int index = this.GetIndexInList(kvp.Value.URL, tempStrList);

					// When no live device is found, or the found one has a positive ZombieTTL, an
					// entry marked "Not in scan" is appended and selected; the HTTP remote port is
					// used if nonzero, else the HTTPS one, so 80 and 443 give port 80.
					if (device == null || device.ZombieTTL > 0)
					{
						Url addedUrl = new Url(kvp.Value.URL);
						if (kvp.Value.HttpRemotePort != 0)
							addedUrl.Port = kvp.Value.HttpRemotePort;
						else if (kvp.Value.HttpsRemotePort != 0)
							addedUrl.Port = kvp.Value.HttpsRemotePort;
						tempStrList.Add(new DeviceForComboBox(addedUrl.ID, addedUrl.IpAddressV4, addedUrl.IpAddressV6, addedUrl.ID + " (" + m_NoInNetworkScan + ")"));
						index = tempStrList.Count - 1;
					}

					m_bindingSource[i].DataSource = new List<DeviceForComboBox>(tempStrList);

					// Saved and accepted selections start equal, so the row counts as unchanged
					// until the user picks another entry.
					m_savedDevices[i] = index;
					m_initiallySelectedDevices[i] = index;

					m_cameraConfigPanel[i].MACAddress = kvp.Value.MAC;
					m_cameraConfigPanel[i].DeviceName = kvp.Value.DeviceName;
					m_cameraConfigPanel[i].DeviceListDataSource = m_bindingSource[i].DataSource;
					m_cameraConfigPanel[i].DeviceListSelection = index;
					// The panel shows a masked form; SaveValues compares the panel text with the
					// record's password to decide on a rewrite.
					m_cameraConfigPanel[i].Password = SecureStringTools.Mask(kvp.Value.Password);

					m_portForwardingConfPanel[i].HTTPSPort = kvp.Value.HttpsForwarderPort;
					m_portForwardingConfPanel[i].HTTPPort = kvp.Value.HttpForwarderPort;

					m_remoteDeviceArray[i] = kvp.Value;
				}
			}

			// Rows with no stored camera get "None", a default name "Camera n" numbered from 1 and
			// both ports 0.
			for (int i = 0; i < writableRows.Length; i++)
			{
				if (writableRows[i] == false)
				{
					m_bindingSource[i] = new BindingSource();
					m_bindingSource[i].DataSource = new List<DeviceForComboBox>(strList);

					int index = 0;
					m_initiallySelectedDevices[i] = index;
					m_savedDevices[i] = index;

					m_cameraConfigPanel[i].MACAddress = "";
					m_cameraConfigPanel[i].DeviceName = m_CameraString + " " + (i + 1);
					m_cameraConfigPanel[i].DeviceListDataSource = m_bindingSource[i].DataSource;
					m_cameraConfigPanel[i].DeviceListSelection = index;

					m_portForwardingConfPanel[i].HTTPSPort = 0;
					m_portForwardingConfPanel[i].HTTPPort = 0;
				}
			}

			HideMessage();
		}

		/// <summary>
		/// Locks the parent with a scanning notice; HideMessage is the matching unlock.
		/// </summary>
		private void ShowMessage()
		{
			m_parent.LockControl(TranscoderSetupControl.tr("Scanning network for devices..."));
		}

		/// <summary>
		/// Re-enables the parent and clears every status kind.
		/// </summary>
		private void HideMessage()
		{
			m_parent.AlwaysDisabled = false;
			m_parent.ClearStatus(ControlStatus.Any);
		}

		/// <summary>
		/// The handler is attached before the load starts so the reply cannot be missed; the
		/// handler detaches itself on arrival.
		/// </summary>
		private void LoadAutodetectXml()
		{
			m_transcoder.loadAutodetectXmlResponse += new RcppDevice.LoadAutodetectXmlResponseEvent(RcppDeviceClass_loadAutodetectXmlResponse);
			m_transcoder.LoadAutodetectXml();
		}

		/// <summary>
		/// Concatenates the panels' ToString output in a fixed order (transcoder, four cameras,
		/// four port panels), each followed by a space.
		/// </summary>
		public string GuiValue()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(m_transcoderConfPanel.ToString());
			sb.Append(" ");

			for (int i = 0; i < m_cameraConfigPanel.Length; i++)
			{
				sb.Append(m_cameraConfigPanel[i].ToString());
				sb.Append(" ");
			}
			for (int i = 0; i < m_portForwardingConfPanel.Length; i++)
			{
				sb.Append(m_portForwardingConfPanel[i].ToString());
				sb.Append(" ");
			}
			return sb.ToString();
		}
		#endregion

		#region Event subscribers
		/// <summary>
		/// Handles only two read replies: the span-manager list and the UPnP router search.
		/// </summary>
		public void SetValue(string id, object val, ValueOptions vo)
		{
			if (m_parent == null || m_parent.State == ControlState.Freeze)
				return;
			// Span-manager data is a run of 16-byte records; the first pass counts records whose
			// storage address is not the transcoder's IPv4, the second copies them, so 3 records
			// with one match write back 32 bytes.
			if (RcppUtil.IsEqualTag(id, RcppOpCodes.CONF_REC_SPAN_MGR_r))
			{
				SpanManagerParser smp = new SpanManagerParser((byte[])val);
				byte[] bytes = (byte[])val;
				int count = 0;
				for (int i = 0; i < smp.Size; i++)
				{
					if (m_transcoder.URL.IsValidIpAddressV4)
					{
						// The transcoder IPv4 bytes are read as a UInt32 in machine byte order,
						// the same conversion the copy loop uses, so both passes select the same
						// records.
						uint ipV4 = BitConverter.ToUInt32(IPAddress.Parse(m_transcoder.URL.IpAddressV4).GetAddressBytes(), 0);
						if (smp.SpanManagers[i].StorageIPaddress != ipV4)
						{
							count++;
						}
					}
					else
					{
						// Without a valid transcoder IPv4 every record is kept.
						count++;
					}
				}
				byte[] bytes2 = new byte[count * 16];
				int j = 0;
				for (int i = 0; i < smp.Size; i++)
				{
					if (!m_transcoder.URL.IsValidIpAddressV4 || smp.SpanManagers[i].StorageIPaddress != BitConverter.ToUInt32(IPAddress.Parse(m_transcoder.URL.IpAddressV4).GetAddressBytes(), 0))
					{
						Array.Copy(bytes, 16 * i, bytes2, 16 * j++, 16);
					}
				}
				// The filtered list is written back to the device that answered, if the options
				// carry one.
				vo.Device?.WriteDeviceValue(RcppOpCodes.CONF_REC_SPAN_MGR_w, 1, bytes2, m_parent.GetValueOptions(OnValueResponse));
			}
			else if (RcppUtil.IsEqualTag(id, RcppOpCodes.CONF_UPNP_SEARCH_IP_CONN_SERVICE_r))
			{
				byte[] strVal = (byte[])val;
				if (strVal == null)
				{
					return;
				}
				// A length that is not a multiple of 64 is reported as "no UPnP device" and
				// nothing else happens.
				if (strVal.Length % 64 != 0)
				{
					DialogResult dr = TopMostMessageBox.Show(m_noUPnPFound,
														tr("Information"),
														MessageBoxButtons.OK,
														MessageBoxIcon.Information
														);
					return;
				}
				List<DeviceForComboBox> strList = new List<DeviceForComboBox>();
				for (int i = 0; i < strVal.Length / 128; i++)
				{
					byte[] manufacturer = new byte[64];
					byte[] UDN = new byte[64];
					Array.Copy(strVal, i * 128, manufacturer, 0, 64);
					Array.Copy(strVal, i * 128 + 64, UDN, 0, 64);

					Encoding encode = Encoding.ASCII;
					// The UDN fills the entry's URL field and the manufacturer its display text,
					// both decoded as ASCII.
					strList.Add(new DeviceForComboBox(encode.GetString(UDN), "", "", encode.GetString(manufacturer)));
				}

				if (strList.Count == 0)
				{
					DialogResult dr = TopMostMessageBox.Show(m_noUPnPFound,
														tr("Information"),
														MessageBoxButtons.OK,
														MessageBoxIcon.Information
														);
					return;
				}

				m_routersBindingSource = new BindingSource();
				m_routersBindingSource.DataSource = strList;
				m_confRouterDialog.RouterListDataSource = m_routersBindingSource.DataSource;
				m_confRouterDialog.SelectedDevice = 0;

				// Lists the transcoder's nonzero ports first, then each row's nonzero ports,
				// separated by ", "; transcoder 80/443 and row 0 with 81/444 give "80, 443, 81,
				// 444".
				string ports = "";
				if (m_transcoderConfPanel.HTTPPort != 0)
				{
					ports = m_transcoderConfPanel.HTTPPort.ToString();
				}
				if (m_transcoderConfPanel.HTTPSPort != 0)
				{
					if (ports.Length != 0)
					{
						ports += ", ";
					}
					ports += m_transcoderConfPanel.HTTPSPort.ToString();
				}
				for (int i = 0; i < m_portForwardingConfPanel.Length; i++)
				{
					if (m_portForwardingConfPanel[i].HTTPPort != 0)
					{
						ports += ", " + m_portForwardingConfPanel[i].HTTPPort;
					}
					if (m_portForwardingConfPanel[i].HTTPSPort != 0)
					{
						ports += ", " + m_portForwardingConfPanel[i].HTTPSPort;
					}
				}
				if (ports.Length > 0 && ports[ports.Length - 1] == ',')
				{
					ports.Remove(ports.Length - 1);
				}
				m_confRouterDialog.Ports = ports;
				if (m_confRouterDialog.Visible == true)
				{
					return;
				}
				// On OK the chosen router's UDN is copied from the raw reply by its list index and
				// written as a forwarding request to slot i+1 for each row with any nonzero port.
				if (m_confRouterDialog.ShowDialog() == DialogResult.OK)
				{
					int selectedDevice = m_confRouterDialog.SelectedDevice;

					byte[] udn = new byte[64];
					Array.Copy(strVal, selectedDevice * 128, udn, 0, 64);
					for (int i = 0; i < m_portForwardingConfPanel.Length; i++)
					{
						if (m_portForwardingConfPanel[i].HTTPPort != 0 || m_portForwardingConfPanel[i].HTTPSPort != 0)
						{
							m_transcoder.WriteDeviceValue(RcppOpCodes.CONF_UPNP_TCP_FWD_w, (ushort)(i + 1), udn, m_parent.GetValueOptions(OnValueResponse));
						}
					}
				}
			}
		}

		/// <summary>
		/// A recording-stop reply starts a span-manager read on the same device, whose reply
		/// SetValue filters and writes back; a remote-device write reply counts down the save.
		/// </summary>
		public void ValueWritten(string id, ValueOptions vo)
		{
			if (m_parent == null || m_parent.State == ControlState.Freeze)
				return;
			if (RcppUtil.IsEqualTag(id, RcppOpCodes.CONF_HD_MGR_STOP_w))
			{
				vo.Device.ReadDeviceValue(RcppOpCodes.CONF_REC_SPAN_MGR_r, 1, m_parent.GetValueOptions(OnValueResponse));
			}
			else if (RcppUtil.IsEqualTag(id, RcppOpCodes.CONF_ADD_REMOTE_DEVICE_w))
			{
				// Only the last outstanding write runs the finishing steps below.
				m_toSaveCount--;

				if (m_toSaveCount == 0)
				{
					List<IDevice> devicesForLoad = new List<IDevice>();
					// For each row with a port (HTTP preferred), finds the camera behind the
					// transcoder at that forwarding port or creates one at the transcoder's
					// address with that port; rows without ports add nothing.
					foreach (PortForwardingConfPanel panel in m_portForwardingConfPanel)
					{
						IDevice device = null;
						// Cloned so setting the port does not change the transcoder's own URL.
						Url deviceUrl = m_transcoder.URL.Clone();
						if (panel.HTTPPort != 0)
						{
							device = this.GetDevice((ushort)panel.HTTPPort, null);
							if (device == null)
							{
								deviceUrl.Port = (ushort)panel.HTTPPort;
							}
						}
						else if (panel.HTTPSPort != 0)
						{
							device = this.GetDevice((ushort)panel.HTTPSPort, null);
							if (device == null)
							{
								deviceUrl.Port = (ushort)panel.HTTPSPort;
							}
						}
						else
						{
							deviceUrl = null;
						}

						if (device == null && deviceUrl != null)
						{
							device = Device.Create(DeviceType.Kabob, deviceUrl.ID, deviceUrl);
						}
						if (device != null)
						{
							devicesForLoad.Add(device);
						}
					}
					if (devicesForLoad.Count > 0)
					{
						DeviceManager.LoadInitialValues(devicesForLoad, LoadInitialValuesMode.All, null);
					}

					// Same finishing steps as a save that sent no writes.
					m_transcoder.CreateDevices();
					m_parent.IsValueChanged = false;
					m_parent.SendEventValueSaved();
				}
			}
		}

		/// <summary>
		/// Failed remote-device writes also count down m_toSaveCount; when a failure is the last
		/// reply, the parent is marked unchanged and flagged with a read/write error instead of
		/// running the finishing steps.
		/// </summary>
		public void RWError(string id, ValueOptions vo)
		{
			if (m_parent == null || m_parent.State == ControlState.Freeze)
				return;
			if (RcppUtil.IsEqualTag(id, RcppOpCodes.CONF_ADD_REMOTE_DEVICE_w))
			{
				m_toSaveCount--;

				if (m_toSaveCount == 0)
				{
					m_parent.IsValueChanged = false;
					m_parent.ReadWriteError = true;
				}
			}
		}

		/// <summary>
		/// Any value with a receive error adds its message to the parent, and then the parent is
		/// unlocked and InitGUI is skipped; otherwise the panel is filled and the value-received
		/// event is raised.
		/// </summary>
		private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
		{
			if (m_parent == null || m_parent.State == ControlState.Freeze)
				return;
			bool error = false;

			if (!error)
			{
				foreach (KeyValuePair<ushort, ForwarderValue> kvp in args.Values)
				{
					if (kvp.Value.RcpPlusValueStatus.ReceiveError > 0)
					{
						m_parent.AddErrorMessage(kvp.Value.RcpPlusValueStatus.ErrorMessage);
						error = true;
					}
				}
			}

			if (error)
			{
				this.HideMessage();
				return;
			}

			InitGUI();
			m_parent.SendEventValueReceived();
		}

		/// <summary>
		/// Only the router button is wired here; it starts a UPnP search whose reply is handled in
		/// SetValue, and does nothing before a transcoder is loaded.
		/// </summary>
		private void OnButtonClicked(Object sender, EventArgs arg)
		{
			Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button b = (Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button)sender;
			if (b == m_configureRouterButton)
			{
				if (m_transcoder == null)
					return;
				m_transcoder.ReadDeviceValue(RcppOpCodes.CONF_UPNP_SEARCH_IP_CONN_SERVICE_r, 0, m_parent.GetValueOptions(OnValueResponse));
			}
		}

		/// <summary>
		/// Draws two three-point connectors per row: one from the camera panel's right edge and one
		/// from the port column's left edge, each running horizontally and then vertically to the
		/// transcoder panel's top edge for rows 0-1 or its bottom edge for rows 2-3.
		/// </summary>
		private void OnPaint(object sender, PaintEventArgs arg)
		{
			Graphics gr = arg.Graphics;
			Point[] p = new Point[3];

			for (int i = 0; i < m_cameraConfigPanel.Length; i++)
			{
				if (m_cameraConfigPanel[i] != null)
				{
					p[0].X = 10 + m_cameraConfigPanel[i].Width;
					p[0].Y = i * (m_cameraConfigPanel[i].Height + 10) + m_cameraConfigPanel[i].Height / 2;
					// The bend is 50px out for the inner rows 1 and 2 and 100px for the outer rows
					// 0 and 3, so the vertical segments of neighbouring rows do not overlap.
					p[1].X = 10 + m_cameraConfigPanel[i].Width + ((i == 1 || i == 2) ? 50 : 100);
					p[1].Y = i * (m_cameraConfigPanel[i].Height + 10) + m_cameraConfigPanel[i].Height / 2;
					p[2].X = 10 + m_cameraConfigPanel[i].Width + ((i == 1 || i == 2) ? 50 : 100);
					if (i == 0 || i == 1)
					{
						p[2].Y = (this.Height - 50 - m_transcoderConfPanel.Height) / 2;
					}
					else
					{
						p[2].Y = (this.Height - 50 - m_transcoderConfPanel.Height) / 2 + m_transcoderConfPanel.Height;
					}

					// The pen takes the camera panel's border colour, so the focused row's lines
					// turn dark blue after OnFocusOnElement.
					using (Pen p1 = new Pen(m_cameraConfigPanel[i].BorderColor, 2))
					{
						gr.DrawLines(p1, p);
					}
				}
			}

			for (int i = 0; i < m_cameraConfigPanel.Length; i++)
			{
				if (m_cameraConfigPanel[i] != null)
				{
					// Mirror image of the left-hand lines: the bend sits 50 or 100px left of the
					// port column.
					p[0].X = 10 + m_cameraConfigPanel[i].Width + 50 + m_transcoderConfPanel.Width;
					p[0].Y = i * (m_cameraConfigPanel[i].Height + 10) + m_cameraConfigPanel[i].Height / 2;
					p[1].Y = i * (m_cameraConfigPanel[i].Height + 10) + m_cameraConfigPanel[i].Height / 2;
					p[1].X = 10 + m_cameraConfigPanel[i].Width + 50 + m_transcoderConfPanel.Width + (i == 1 || i == 2 ? -50 : -100);
					p[2].X = 10 + m_cameraConfigPanel[i].Width + 50 + m_transcoderConfPanel.Width + (i == 1 || i == 2 ? -50 : -100);
					if (i == 0 || i == 1)
					{
						p[2].Y = (this.Height - 50 - m_transcoderConfPanel.Height) / 2;
					}
					else
					{
						p[2].Y = (this.Height - 50 - m_transcoderConfPanel.Height) / 2 + m_transcoderConfPanel.Height;
					}
					using (Pen p1 = new Pen(m_cameraConfigPanel[i].BorderColor, 2))
					{
						gr.DrawLines(p1, p);
					}
				}
			}
		}

		/// <summary>
		/// The focused row's camera and port panels turn dark blue and all others light gray;
		/// invalidating the control itself redraws the connectors in the new colours.
		/// </summary>
		private void OnFocusOnElement(Object sender, EventArgs args)
		{
			for (int i = 0; i < m_cameraConfigPanel.Length; i++)
			{
				if (i != ((FocusedEventArg)args).CameraNumber)
				{
					m_cameraConfigPanel[i].BorderColor = IxdalinColors2.IxdalinLightGray;
					m_portForwardingConfPanel[i].BorderColor = IxdalinColors2.IxdalinLightGray;
					m_portForwardingConfPanel[i].Invalidate();
					m_cameraConfigPanel[i].Invalidate();
				}
				else
				{
					m_cameraConfigPanel[i].BorderColor = IxdalinColors2.IxdalinDarkBlue;
					m_portForwardingConfPanel[i].BorderColor = IxdalinColors2.IxdalinDarkBlue;
					m_portForwardingConfPanel[i].Invalidate();
					m_cameraConfigPanel[i].Invalidate();
				}
			}
			m_transcoderConfPanel.BorderColor = IxdalinColors2.IxdalinDarkBlue;
			m_transcoderConfPanel.Invalidate();
			this.Invalidate();
		}

		/// <summary>
		/// For a device change the branch depends on whether the row had an accepted camera and
		/// whether the new choice is "None"; any other data change marks the parent changed only
		/// when the event reports a user edit.
		/// </summary>
		private void OnDataChanged(Object source, EventArgs arg)
		{
			DataChangedEventArg dataChangedArgument = (DataChangedEventArg)arg;
			if (dataChangedArgument.DeviceChanged)
			{
				List<DeviceForComboBox> strList = (List<DeviceForComboBox>)m_bindingSource[dataChangedArgument.CameraNumber].DataSource;

				// Ignores the event when the row has no list yet.
				if (strList == null ||
					strList.Count < dataChangedArgument.ActuallySelectedDevice)
				{
					return;
				}
				// The row already had a camera, so switching away stops its recording and needs
				// the user's confirmation.
				if (m_initiallySelectedDevices[dataChangedArgument.CameraNumber] != 0)
				{
					if (dataChangedArgument.ActuallySelectedDevice != 0)
					{
						if (dataChangedArgument.ActuallySelectedDevice != m_initiallySelectedDevices[dataChangedArgument.CameraNumber])
						{
							DialogResult dialogResult = DialogResult.OK;
							if (m_initiallySelectedDevices[dataChangedArgument.CameraNumber] != 0)
							{
								dialogResult = TopMostMessageBox.Show(m_changingWarning,
																	m_changingWarningTitle,
																	MessageBoxButtons.OKCancel,
																	MessageBoxIcon.Warning);
							}
							// On OK, recording is stopped on the previous camera, found by the
							// row's stored forwarder port or the previous entry's URL, and the new
							// camera's MAC and name are filled in.
							if (dialogResult == DialogResult.OK)
							{
								DeviceForComboBox d = strList[m_initiallySelectedDevices[dataChangedArgument.CameraNumber]];
								ConfAddRemoteDevice remoteDevice = m_remoteDeviceArray[dataChangedArgument.CameraNumber];

								IDevice cameraDevice = this.GetDevice(remoteDevice != null ? remoteDevice.HttpForwarderPort : (ushort)0, (d != null) ? d.URL : null);
								if (cameraDevice != null)
								{
									cameraDevice.WriteDeviceValue(RcppOpCodes.CONF_HD_MGR_STOP_w, 1, 1, m_parent.GetValueOptions(OnValueResponse));
								}
								d = strList[dataChangedArgument.ActuallySelectedDevice];
								if (d == null || d.AutodetectItem == null)
								{
									return;
								}
								m_cameraConfigPanel[dataChangedArgument.CameraNumber].MACAddress = d.AutodetectItem.MAC;
								m_cameraConfigPanel[dataChangedArgument.CameraNumber].DeviceName = d.AutodetectItem.Name;
								if (m_portForwardingConfPanel[dataChangedArgument.CameraNumber].HTTPPort == 0)
								{
									// Empty forwarding ports default to the transcoder's port + 1
									// + row; HTTP 80 on row 2 gives 83.
									m_portForwardingConfPanel[dataChangedArgument.CameraNumber].HTTPPort = m_transcoderConfPanel.HTTPPort + 1 + dataChangedArgument.CameraNumber;
								}
								if (m_portForwardingConfPanel[dataChangedArgument.CameraNumber].HTTPSPort == 0)
								{
									m_portForwardingConfPanel[dataChangedArgument.CameraNumber].HTTPSPort = m_transcoderConfPanel.HTTPSPort + 1 + dataChangedArgument.CameraNumber;
								}

								m_parent.IsValueChanged = true;
								m_initiallySelectedDevices[dataChangedArgument.CameraNumber] = dataChangedArgument.ActuallySelectedDevice;
							}
							else
							{
								// On Cancel the combo returns to the accepted selection; if that
								// raises DataChanged again, it equals m_initiallySelectedDevices
								// and takes no branch.
								m_cameraConfigPanel[dataChangedArgument.CameraNumber].DeviceListSelection = m_initiallySelectedDevices[dataChangedArgument.CameraNumber];
							}
						}
					}
					else
					{
						// Switching a row to "None": after confirmation, recording on the old
						// camera stops and the row's password, MAC, name and ports are reset.
						DialogResult saveResult = DialogResult.OK;
						if (m_initiallySelectedDevices[dataChangedArgument.CameraNumber] != 0)
						{
							saveResult = TopMostMessageBox.Show(m_changingWarning,
																m_changingWarningTitle,
																MessageBoxButtons.OKCancel,
																MessageBoxIcon.Warning);
						}
						if (saveResult == DialogResult.OK)
						{
							DeviceForComboBox d = strList[m_initiallySelectedDevices[dataChangedArgument.CameraNumber]];
							ConfAddRemoteDevice remoteDevice = m_remoteDeviceArray[dataChangedArgument.CameraNumber];
							IDevice cameraDevice = this.GetDevice(remoteDevice != null ? remoteDevice.HttpForwarderPort : (ushort)0, (d != null) ? d.URL : null);
							if (cameraDevice != null)
							{
								cameraDevice.WriteDeviceValue(RcppOpCodes.CONF_HD_MGR_STOP_w, 1, 1, m_parent.GetValueOptions(OnValueResponse));
							}
							m_cameraConfigPanel[dataChangedArgument.CameraNumber].Password = "";
							m_cameraConfigPanel[dataChangedArgument.CameraNumber].MACAddress = "";
							m_cameraConfigPanel[dataChangedArgument.CameraNumber].DeviceName = m_CameraString + " " + (dataChangedArgument.CameraNumber + 1);
							// Zero ports and selection 0 make SaveValues send a zeroed record for
							// this slot.
							m_portForwardingConfPanel[dataChangedArgument.CameraNumber].HTTPPort = 0;
							m_portForwardingConfPanel[dataChangedArgument.CameraNumber].HTTPSPort = 0;
							m_parent.IsValueChanged = true;
							m_initiallySelectedDevices[dataChangedArgument.CameraNumber] = dataChangedArgument.ActuallySelectedDevice;
						}
					}
				}
				else
				{
					// An empty row gets a camera without any warning; ports default only when the
					// transcoder's XML details report that port enabled and nonzero.
					if (dataChangedArgument.ActuallySelectedDevice != 0)
					{
						DeviceForComboBox d = strList[dataChangedArgument.ActuallySelectedDevice];
						if (d == null || d.AutodetectItem == null)
						{
							return;
						}
						m_cameraConfigPanel[dataChangedArgument.CameraNumber].MACAddress = d.AutodetectItem.MAC;
						m_cameraConfigPanel[dataChangedArgument.CameraNumber].DeviceName = d.AutodetectItem.Name;
						if ((m_portForwardingConfPanel[dataChangedArgument.CameraNumber].HTTPPort == 0))
						{
							if (m_transcoder.XmlDeviceDetails.HTTPPortEnabled && m_transcoder.XmlDeviceDetails.HTTPPort != 0)
							{
								m_portForwardingConfPanel[dataChangedArgument.CameraNumber].HTTPPort = m_transcoderConfPanel.HTTPPort + 1 + dataChangedArgument.CameraNumber;
							}
						}
						if ((m_portForwardingConfPanel[dataChangedArgument.CameraNumber].HTTPSPort == 0))
						{
							if (m_transcoder.XmlDeviceDetails.HTTPSPortEnabled && m_transcoder.XmlDeviceDetails.HTTPSPort != 0)
							{
								m_portForwardingConfPanel[dataChangedArgument.CameraNumber].HTTPSPort = m_transcoderConfPanel.HTTPSPort + 1 + dataChangedArgument.CameraNumber;
							}
						}

						m_parent.IsValueChanged = true;
						m_initiallySelectedDevices[dataChangedArgument.CameraNumber] = dataChangedArgument.ActuallySelectedDevice;
					}
				}
			}
			else
			{
				if (((DataChangedEventArg)arg).UserChagned)
				{
					m_parent.IsValueChanged = true;
				}
			}
		}
		#endregion

		#region Thread handlers

		/// <summary>
		/// Detaches itself first so one LoadAutodetectXml call is handled once; it returns without
		/// work when frozen, without a window handle (BeginInvoke needs one) or without arguments,
		/// and re-posts itself to the UI thread when called from another thread.
		/// </summary>
		private void RcppDeviceClass_loadAutodetectXmlResponse(IDevice device, CMEventArgs e)
		{
			m_transcoder.loadAutodetectXmlResponse -= new RcppDevice.LoadAutodetectXmlResponseEvent(RcppDeviceClass_loadAutodetectXmlResponse);

			if (m_parent == null || m_parent.State == ControlState.Freeze || !this.IsHandleCreated || e == null)
				return;

			if (InvokeRequired)
			{
				this.BeginInvoke(new Action(() =>
				{
					RcppDeviceClass_loadAutodetectXmlResponse(device, e);
				}));
				return;
			}

			// A failed load unlocks the parent without building the rows.
			if (e.Error)
			{
				HideMessage();
				return;
			}
			// Replaces the collection with the result that CompleteInitGUI reads to build the
			// lists.
			m_autodetectXmlCollection = (AutodetectXmlCollection)e.Result;

			CompleteInitGUI();
		}
		#endregion
	}
}

/*
 * Text console form that sends typed or batched commands to devices and configuration stores and
 * prints the results. SendCmd picks a handler by the line's prefix (rcpp:, bicom:, xpath:,
 * winreg:, onvif:, cgidrh:, system:, message:). Device handlers send to the targets that
 * GetDeviceList chooses for the current DestDevicesEn mode. Each device request carries options
 * from GetValueOptions, so its answer returns through DeviceManager_ValueResponseSync, which
 * prints it and keeps the last value for the copy button. Pushed device messages come in through
 * RcpPlusMessageReceivedInvoke and are moved onto the UI thread before printing, and the command
 * history is loaded in the constructor and saved on closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	/// <summary>
	/// Handlers on global main-view events are added in SystemConsole_Load and removed in
	/// SystemConsole_Closing, so they only live while the form is open.
	/// </summary>
	public class SystemConsole : Form
	{
		/// <summary>
		/// Target modes read by GetDeviceList: the console's own Device, the devices selected in
		/// the main view, or the device picked in the toolbar combo box; the field starts as
		/// Device, the enum's zero value.
		/// </summary>
		public enum DestDevicesEn
		{
			Device,
			SelectedDevices,
			ComboBoxDevice
		}

		/// <summary>
		/// Matches RcpPlusMessageReceived so BeginInvoke can call it with a boxed argument array.
		/// </summary>
		private delegate void RcpPlusMessageReceivedDelegate(IDevice device, OpCode opCode, ushort num, object val);

		/// <summary>
		/// Devices selected in the main view, refilled by UpdateSelectedDevices under a lock on the
		/// list itself; GetDeviceList hands out this same instance in SelectedDevices mode.
		/// </summary>
		private List<IDevice> m_devices = new List<IDevice>();

		private IDevice m_device;

		private ISystemConfig m_systemConfig;

		/// <summary>
		/// Chooses the store for xpath: commands: AppConfig goes through the static Config class,
		/// any other value through m_systemConfig.
		/// </summary>
		private Config.ConfigFile m_configFile = Config.ConfigFile.System;

		/// <summary>
		/// Entered commands, oldest first; WriteSettings keeps at most the newest ten.
		/// </summary>
		private ArrayList m_cmdHistory = new ArrayList();

		/// <summary>
		/// Entry that the next Up or Down key shows; kept between 0 and Count - 1 while the history
		/// has entries.
		/// </summary>
		private int m_cmdHistoryIndex;

		private DestDevicesEn m_destDevices;

		/// <summary>
		/// Cleared while the Hex button is checked; picks decimal or hex formatting for rcpp: and
		/// bicom: values.
		/// </summary>
		private bool m_valueBaseDecimal = true;

		private CM_Resource m_resource = CM_Resource.All;

		/// <summary>
		/// Last value printed by a read response; SendCmd resets it at the start of every command,
		/// and the copy button does nothing while it is empty.
		/// </summary>
		private string m_receivedValue = "";

		/// <summary>
		/// Folder the value-file dialog opens in, updated to the folder of the last file chosen.
		/// </summary>
		private string m_initialDirectoryOpen = "c:\\";

		private RichTextBox m_richTextBoxOutput;

		private TextBox m_textBoxInput;

		private ToolStrip toolStrip1;

		private ToolStripButton m_toolStripButtonBatch;

		private ToolStripButton m_toolStripButtonClear;

		private ToolStripButton m_toolStripButtonHex;

		private ToolStripButton m_toolStripButtonSelection;

		private ToolStripComboBox m_toolStripComboBoxDevice;

		private ToolStripButton m_toolStripButtonCopyReceivedValue;

		private ToolStripButton m_toolStripButtonSendValueFromFile;

		private Container components;

		/// <summary>
		/// Setting detaches the message handler from the previous device before attaching it to the
		/// new one, so a replaced device keeps no handler pointing at this form.
		/// </summary>
		public IDevice Device
		{
			get
			{
				return m_device;
			}
			set
			{
				DisconnectDeviceEvents();
				m_device = value;
				ConnectDeviceEvents();
			}
		}

		public Config.ConfigFile ConfigFile
		{
			get
			{
				return m_configFile;
			}
			set
			{
				m_configFile = value;
			}
		}

		public ISystemConfig SystemConfig
		{
			get
			{
				return m_systemConfig;
			}
			set
			{
				m_systemConfig = value;
			}
		}

		/// <summary>
		/// Write-only; syncs the Selection button's check state with the mode and refreshes the
		/// title and device list. The combo box's enabled state is left unchanged here.
		/// </summary>
		public DestDevicesEn DestDevices
		{
			set
			{
				m_destDevices = value;
				DestDevicesEn destDevices = m_destDevices;
				if (destDevices == DestDevicesEn.SelectedDevices)
				{
					m_toolStripButtonSelection.Checked = true;
				}
				else
				{
					m_toolStripButtonSelection.Checked = false;
				}
				UpdateSelectedDevices();
			}
		}

		/// <summary>
		/// Looks up text in the "SystemConsole" translation context.
		/// </summary>
		private string tr(string text)
		{
			return Translator.Translate("SystemConsole", text);
		}

		/// <summary>
		/// InitializeComponent has to run first because the toolbar buttons are assigned images
		/// right after. Once ReadSettings has filled the history, the index points at the newest
		/// entry so the first Up shows it. Each known device goes into the combo under its URL ID
		/// with the device as the item's tag, which GetSelectedComboBoxDevice reads back.
		/// </summary>
		public SystemConsole()
		{
			InitializeComponent();
			BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;
			m_toolStripButtonBatch.Image = Icons.IconManager.GetImageFromIxdalinFont("\uE384");
			m_toolStripButtonClear.Image = Icons.IconManager.GetImageFromIxdalinFont("\uE118");
			m_toolStripButtonHex.Image = Icons.IconManager.GetImageFromIxdalinFont("\uE0C7");
			m_toolStripButtonSelection.Image = Icons.IconManager.GetImageFromIxdalinFont("\uE2C0");
			m_toolStripButtonSendValueFromFile.Image = Icons.IconManager.GetImageFromIxdalinFont("\uE1A5");
			Icon = Icons.IconManager.GetIcon("console");
			IxdalinDialog.SetStartPosition(this);
			base.Closing += SystemConsole_Closing;
			ReadSettings();
			if (m_cmdHistory.Count > 0)
			{
				m_cmdHistoryIndex = m_cmdHistory.Count - 1;
			}
			foreach (IDevice device in DeviceManager.Devices)
			{
				m_toolStripComboBoxDevice.Items.Add(new Britetec.Controls.ComboBoxItem(device.URL.ID, device));
			}
			m_toolStripComboBoxDevice.Sorted = true;
		}

		/// <summary>
		/// Releases designer components only on explicit disposal, then lets the base form release
		/// the rest.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: creates the output box, the single-line input and the toolbar and wires
		/// their handlers; CheckOnClick makes the Hex and Selection buttons toggle their own
		/// Checked state.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SystemConsole));
			m_textBoxInput = new System.Windows.Forms.TextBox();
			m_richTextBoxOutput = new System.Windows.Forms.RichTextBox();
			toolStrip1 = new System.Windows.Forms.ToolStrip();
			m_toolStripButtonBatch = new System.Windows.Forms.ToolStripButton();
			m_toolStripButtonClear = new System.Windows.Forms.ToolStripButton();
			m_toolStripButtonHex = new System.Windows.Forms.ToolStripButton();
			m_toolStripButtonSelection = new System.Windows.Forms.ToolStripButton();
			m_toolStripComboBoxDevice = new System.Windows.Forms.ToolStripComboBox();
			m_toolStripButtonCopyReceivedValue = new System.Windows.Forms.ToolStripButton();
			m_toolStripButtonSendValueFromFile = new System.Windows.Forms.ToolStripButton();
			toolStrip1.SuspendLayout();
			SuspendLayout();
			m_textBoxInput.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			m_textBoxInput.BorderStyle = System.Windows.Forms.BorderStyle.None;
			m_textBoxInput.Location = new System.Drawing.Point(4, 388);
			m_textBoxInput.Name = "m_textBoxInput";
			m_textBoxInput.Size = new System.Drawing.Size(800, 13);
			m_textBoxInput.TabIndex = 1;
			m_textBoxInput.KeyUp += new System.Windows.Forms.KeyEventHandler(m_textBoxInput_KeyUp);
			m_richTextBoxOutput.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			m_richTextBoxOutput.BackColor = System.Drawing.Color.WhiteSmoke;
			m_richTextBoxOutput.BorderStyle = System.Windows.Forms.BorderStyle.None;
			m_richTextBoxOutput.Font = new System.Drawing.Font("Courier New", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			m_richTextBoxOutput.Location = new System.Drawing.Point(4, 28);
			m_richTextBoxOutput.Name = "m_richTextBoxOutput";
			m_richTextBoxOutput.ReadOnly = true;
			m_richTextBoxOutput.Size = new System.Drawing.Size(800, 360);
			m_richTextBoxOutput.TabIndex = 3;
			m_richTextBoxOutput.TabStop = false;
			m_richTextBoxOutput.Text = "";
			toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[7]
			{
				m_toolStripButtonBatch,
				m_toolStripButtonClear,
				m_toolStripButtonHex,
				m_toolStripButtonSelection,
				m_toolStripComboBoxDevice,
				m_toolStripButtonCopyReceivedValue,
				m_toolStripButtonSendValueFromFile
			});
			toolStrip1.Location = new System.Drawing.Point(0, 0);
			toolStrip1.Name = "toolStrip1";
			toolStrip1.Size = new System.Drawing.Size(735, 25);
			toolStrip1.TabIndex = 6;
			toolStrip1.Text = "toolStrip1";
			m_toolStripButtonBatch.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			m_toolStripButtonBatch.ImageTransparentColor = System.Drawing.Color.Magenta;
			m_toolStripButtonBatch.Name = "m_toolStripButtonBatch";
			m_toolStripButtonBatch.Size = new System.Drawing.Size(23, 22);
			m_toolStripButtonBatch.Text = "Batch...";
			m_toolStripButtonBatch.Click += new System.EventHandler(m_toolStripButtonBatch_Click);
			m_toolStripButtonClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			m_toolStripButtonClear.ImageTransparentColor = System.Drawing.Color.Magenta;
			m_toolStripButtonClear.Name = "m_toolStripButtonClear";
			m_toolStripButtonClear.Size = new System.Drawing.Size(23, 22);
			m_toolStripButtonClear.Text = "Clear";
			m_toolStripButtonClear.Click += new System.EventHandler(m_toolStripButtonClear_Click);
			m_toolStripButtonHex.CheckOnClick = true;
			m_toolStripButtonHex.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			m_toolStripButtonHex.ImageTransparentColor = System.Drawing.Color.Magenta;
			m_toolStripButtonHex.Name = "m_toolStripButtonHex";
			m_toolStripButtonHex.Size = new System.Drawing.Size(31, 22);
			m_toolStripButtonHex.Text = "Hex";
			m_toolStripButtonHex.Click += new System.EventHandler(m_toolStripButtonHex_Click);
			m_toolStripButtonSelection.CheckOnClick = true;
			m_toolStripButtonSelection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			m_toolStripButtonSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
			m_toolStripButtonSelection.Name = "m_toolStripButtonSelection";
			m_toolStripButtonSelection.Size = new System.Drawing.Size(23, 22);
			m_toolStripButtonSelection.Text = "Selection";
			m_toolStripButtonSelection.ToolTipText = "Use selected devices";
			m_toolStripButtonSelection.Click += new System.EventHandler(m_toolStripButtonSelection_Click);
			m_toolStripComboBoxDevice.Name = "m_toolStripComboBoxDevice";
			m_toolStripComboBoxDevice.Size = new System.Drawing.Size(200, 25);
			m_toolStripComboBoxDevice.SelectedIndexChanged += new System.EventHandler(m_toolStripComboBoxDevice_SelectedIndexChanged);
			m_toolStripComboBoxDevice.TextChanged += new System.EventHandler(m_toolStripComboBoxDevice_TextChanged);
			m_toolStripButtonCopyReceivedValue.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			m_toolStripButtonCopyReceivedValue.Image = (System.Drawing.Image)resources.GetObject("m_toolStripButtonCopyReceivedValue.Image");
			m_toolStripButtonCopyReceivedValue.ImageTransparentColor = System.Drawing.Color.Magenta;
			m_toolStripButtonCopyReceivedValue.Name = "m_toolStripButtonCopyReceivedValue";
			m_toolStripButtonCopyReceivedValue.Size = new System.Drawing.Size(23, 22);
			m_toolStripButtonCopyReceivedValue.ToolTipText = "Copy received value";
			m_toolStripButtonCopyReceivedValue.Click += new System.EventHandler(m_toolStripButtonCopyReceivedValue_Click);
			m_toolStripButtonSendValueFromFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			m_toolStripButtonSendValueFromFile.Image = (System.Drawing.Image)resources.GetObject("m_toolStripButtonSendValueFromFile.Image");
			m_toolStripButtonSendValueFromFile.ImageTransparentColor = System.Drawing.Color.Magenta;
			m_toolStripButtonSendValueFromFile.Name = "m_toolStripButtonSendValueFromFile";
			m_toolStripButtonSendValueFromFile.Size = new System.Drawing.Size(23, 22);
			m_toolStripButtonSendValueFromFile.Text = "Send value from file...";
			m_toolStripButtonSendValueFromFile.Click += new System.EventHandler(m_toolStripButtonSendValueFromFile_Click);
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			BackColor = System.Drawing.SystemColors.Window;
			base.ClientSize = new System.Drawing.Size(800, 404);
			base.Controls.Add(toolStrip1);
			base.Controls.Add(m_richTextBoxOutput);
			base.Controls.Add(m_textBoxInput);
			base.Name = "SystemConsole";
			base.Text = "System console";
			base.Load += new System.EventHandler(SystemConsole_Load);
			toolStrip1.ResumeLayout(false);
			toolStrip1.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// The trimmed copy only decides the route; each handler gets the original line and parses
		/// it itself. A line that is blank after trimming, or that matches no prefix, does nothing,
		/// and -h, ?, -?, --help and help all print the general help.
		/// </summary>
		private void SendCmd(string command)
		{
			m_receivedValue = "";
			string trimmed = command.TrimStart((char[])null);
			trimmed = trimmed.TrimEnd((char[])null);
			if (trimmed.Length == 0)
			{
				return;
			}
			if (trimmed.StartsWith("rcpp:"))
			{
				SendCmdRcpp(command);
			}
			else if (trimmed.StartsWith("bicom:"))
			{
				SendCmdBiCom(command);
			}
			else if (trimmed.StartsWith("xpath:"))
			{
				SendCmdXpath(command);
			}
			else if (trimmed.StartsWith("winreg:"))
			{
				SendCmdWinreg(command);
			}
			else if (trimmed.StartsWith("onvif:"))
			{
				SendCmdOnvif(command);
			}
			else if (trimmed.StartsWith("cgidrh:"))
			{
				SendCmdCgidrh(command);
			}
            else if (trimmed.StartsWith("system:"))
			{
				SendCmdSystem(command);
			}
			else if (trimmed.StartsWith("message:"))
			{
				SetMessage(command);
			}
			else if (trimmed.StartsWith("-h") || trimmed.StartsWith("?") || trimmed.StartsWith("-?") || trimmed.StartsWith("--help") || trimmed.StartsWith("help"))
			{
				PrintHelp();
			}
		}

		/// <summary>
		/// Handles "rcpp:&lt;control id&gt; [payload]" and sends one read or write to each target.
		/// The line is split at single spaces, and the first token, prefix included, goes to
		/// ParseControlId, which fills opCode and numDescr; a failed parse ends the command
		/// silently. The command is ignored while m_device is null, even when the targets come from
		/// the selection or the combo box.
		/// </summary>
		private void SendCmdRcpp(string command)
		{
			if (m_device == null || command.Length == 0)
			{
				return;
			}
			string s = "";
			string payloadText = "";
			byte[] payload = null;
			uint opCode = 0u;
			ushort numDescr = 0;
			if (command.StartsWith("rcpp:-h"))
			{
				PrintHelpRcpPlus();
				return;
			}
			string[] tokens = command.Split(" ".ToCharArray());
			if (tokens == null)
			{
				return;
			}
			if (tokens.Length >= 1)
			{
				s = tokens[0];
			}
			if (!RcppTools.RcpPlusValue.ParseControlId(s, ref opCode, ref numDescr))
			{
				return;
			}
			if (tokens.Length >= 2)
			{
				// When all bits of 0xC30 are set in the op code, the remaining tokens are joined
				// without spaces and handed to Ut.ParseAsciiHexToByteArr, so "rcpp:0D450C31n0 0001
				// 0004" passes "00010004". Empty tokens from doubled spaces add nothing, and if
				// nothing is left the payload is an empty array, not null.
				if ((opCode & 0xC31u) == 3121 || (opCode & 0xC30u) == 3120)
				{
					string hexPayload = "";
					for (int i = 1; i < tokens.Length; i++)
					{
						hexPayload += tokens[i];
					}
					if (hexPayload.Length == 0)
					{
						payload = new byte[0];
					}
					else
					{
						payload = Ut.ParseAsciiHexToByteArr(hexPayload, 0, 0);
					}
				}
				else
				{
					// Other op codes keep the payload as text, rejoined with single spaces:
					// "rcpp:00191431n1 Test string" gives "Test string". Empty tokens from doubled
					// spaces are kept, so the original spacing survives the split.
					for (int j = 1; j < tokens.Length; j++)
					{
						if (j > 1)
						{
							payloadText = payloadText + " " + tokens[j];
						}
						else
						{
							payloadText += tokens[j];
						}
					}
				}
			}
			// With no targets the command is echoed with "no selected devices" and nothing is
			// sent.
			List<IDevice> deviceList = GetDeviceList();
			if (deviceList.Count == 0)
			{
				m_richTextBoxOutput.AppendText("\n" + command + " no selected devices");
				m_richTextBoxOutput.ScrollToCaret();
				return;
			}
			foreach (IDevice device in deviceList)
			{
				// An odd op code is a write, sending the parsed bytes if there are any and
				// otherwise the text, which may be empty. An even op code is a read; any payload
				// is passed as a read argument together with the data type derived from the op
				// code.
				if ((opCode & 1) == 1)
				{
					if (payload != null)
					{
						device.WriteDeviceValue((OpCode)opCode, numDescr, payload, GetValueOptions());
					}
					else
					{
						device.WriteDeviceValue((OpCode)opCode, numDescr, payloadText, GetValueOptions());
					}
				}
				else if (payload != null)
				{
					device.ReadDeviceValue((OpCode)opCode, numDescr, payload, RcppTools.RcpPlusValue.GetRcppDataType((OpCode)opCode), GetValueOptions());
				}
				else if (payloadText.Length > 0)
				{
					device.ReadDeviceValue((OpCode)opCode, numDescr, payloadText, RcppTools.RcpPlusValue.GetRcppDataType((OpCode)opCode), GetValueOptions());
				}
				else
				{
					device.ReadDeviceValue((OpCode)opCode, numDescr, GetValueOptions());
				}
			}
		}

		/// <summary>
		/// Handles "bicom:&lt;command&gt; [value]". The first token, prefix included, is both
		/// parsed by ParseCommandString into an operation and passed to the device as the value's
		/// id; a failed parse ends the command silently. Like rcpp:, it is ignored while m_device
		/// is null.
		/// </summary>
		private void SendCmdBiCom(string command)
		{
			if (m_device == null || command.Length == 0)
			{
				return;
			}
			if (command.StartsWith("bicom:-h"))
			{
				PrintHelpBiCom();
				return;
			}
			string s = "";
			string value = "";
			string[] tokens = command.Split(" ".ToCharArray());
			if (tokens == null)
			{
				return;
			}
			if (tokens.Length >= 1)
			{
				s = tokens[0];
			}
			if (tokens.Length >= 2)
			{
				for (int i = 1; i < tokens.Length; i++)
				{
					if (i > 1)
					{
						value = value + " " + tokens[i];
					}
					else
					{
						value += tokens[i];
					}
				}
			}
			BiComOperation biComOperation = BiComOperation.Read;
			if (!BiComTools.BiComValue.ParseCommandString(s, ref biComOperation))
			{
				return;
			}
			List<IDevice> deviceList = GetDeviceList();
			if (deviceList.Count == 0)
			{
				m_richTextBoxOutput.AppendText("\n" + command + " no selected devices");
				m_richTextBoxOutput.ScrollToCaret();
				return;
			}
			foreach (IDevice device in deviceList)
			{
				// The switch only sorts operations: read-like ones break out to the read calls
				// below it, write-like ones call WriteBiComValue and go on to the next device, and
				// any other operation is reported once per device.
				switch (biComOperation)
				{
				default:
				{
					m_richTextBoxOutput.AppendText("\n" + command + " unknown operation");
					m_richTextBoxOutput.ScrollToCaret();
					continue;
				}
				case BiComOperation.Read:
				case BiComOperation.ReadNumber:
				case BiComOperation.ReadArray:
				case BiComOperation.ReadCommandList:
				case BiComOperation.GetList:
				case BiComOperation.GetObject:
				case BiComOperation.GetDescription:
				case BiComOperation.GetProperty:
				case BiComOperation.GetVersion:
				case BiComOperation.ReadExtended1:
				case BiComOperation.ReadExtended2:
				case BiComOperation.ReadExtended3:
				case BiComOperation.ReadExtended4:
				case BiComOperation.ReadExtended5:
					break;
				case BiComOperation.Write:
				case BiComOperation.WriteNumber:
				case BiComOperation.WriteArray:
				case BiComOperation.Connect:
					device.WriteBiComValue(s, value, GetValueOptions());
					continue;
				}
				// A value given with a read is passed as an argument with ByteOrder.Unknown;
				// without one the plain read overload is used.
				if (value.Length > 0)
				{
					device.ReadBiComValue(s, value, ByteOrder.Unknown, GetValueOptions());
				}
				else
				{
					device.ReadBiComValue(s, GetValueOptions());
				}
			}
		}

		/// <summary>
		/// Reads or writes one configuration value at a path derived from the first token. Unlike
		/// the device commands it needs no target device and runs once.
		/// </summary>
		private void SendCmdXpath(string command)
		{
			if (command.Length == 0)
			{
				return;
			}
			string id = "";
			string path = "";
			string value = "";
			if (command.StartsWith("xpath:-h"))
			{
				PrintHelpXpath();
				return;
			}
			string[] tokens = command.Split(" ".ToCharArray());
			if (tokens == null)
			{
				return;
			}
			if (tokens.Length >= 1)
			{
				id = tokens[0];
				// The command is split at its spaces, so no db= marker reaches GetXpath: the console's
				// own configuration file stays the one read and written below.
				path = SCUtil.GetXpath(id);
			}
			if (tokens.Length >= 2)
			{
				for (int i = 1; i < tokens.Length; i++)
				{
					if (i > 1)
					{
						value = value + " " + tokens[i];
					}
					else
					{
						value += tokens[i];
					}
				}
			}
			if (id.Length == 0 || path.Length == 0)
			{
				return;
			}
			// No value means read. The store returns the value directly and it is printed here
			// rather than through DeviceManager_ValueResponseSync; with a non-AppConfig store and
			// a null m_systemConfig an empty value is printed.
			if (value.Length == 0)
			{
				string receivedValue = "";
				if (m_configFile == Config.ConfigFile.AppConfig)
				{
					receivedValue = Config.GetValue(m_configFile, path, "");
				}
				else if (m_systemConfig != null)
				{
					receivedValue = m_systemConfig.GetValue(path, "");
				}
				m_richTextBoxOutput.AppendText("\n" + id + " received: " + receivedValue);
				m_richTextBoxOutput.ScrollToCaret();
			}
			else
			{
				// The two-character input "" is how an empty string is written, since an empty
				// value already means read.
				if (value == "\"\"")
				{
					value = "";
				}
				if (m_configFile == Config.ConfigFile.AppConfig)
				{
					Config.SetValue(m_configFile, path, value);
				}
				else if (m_systemConfig != null)
				{
					m_systemConfig.SetValue(path, value);
				}
			}
		}

		/// <summary>
		/// Sends everything after the 7-character "cgidrh:" prefix unchanged, spaces included, as
		/// one request to each target. Each request gets its own options tagged with the full
		/// command. A request containing "=get" is marked as a read so its answer prints as
		/// received; otherwise the callback reports "written".
		/// </summary>
		private void SendCmdCgidrh(string command)
		{
			if (command.Length == 0 || !command.StartsWith("cgidrh:"))
			{
				return;
			}
			string request = command.Substring(7);
			List<IDevice> deviceList = GetDeviceList();
			if (deviceList.Count == 0)
			{
				m_richTextBoxOutput.AppendText("\n" + command + " no selected devices");
				m_richTextBoxOutput.ScrollToCaret();
			}
			else
			{
				foreach (IDevice device in deviceList)
				{
					ValueOptions valueOptions = GetValueOptions();
					valueOptions.Tag = command;
					valueOptions.IsReadOperation = request.Contains("=get");
					device.ReadDeviceValue(request, valueOptions);
				}
			}
		}

		/// <summary>
		/// Same read and write shape as xpath:, but against the registry; the key is the first
		/// token including the "winreg:" prefix. A read passes "__READ_ERROR__" as the fallback to
		/// RegistryAccess.GetValue and prints whatever comes back.
		/// </summary>
		private void SendCmdWinreg(string command)
		{
			if (command.Length == 0)
			{
				return;
			}
			string key = "";
			string newValue = "";
			if (command.StartsWith("winreg:-h"))
			{
				PrintHelpWinreg();
				return;
			}
			string[] tokens = command.Split(" ".ToCharArray());
			if (tokens == null)
			{
				return;
			}
			if (tokens.Length >= 1)
			{
				key = tokens[0];
			}
			if (tokens.Length >= 2)
			{
				for (int i = 1; i < tokens.Length; i++)
				{
					if (i > 1)
					{
						newValue = newValue + " " + tokens[i];
					}
					else
					{
						newValue += tokens[i];
					}
				}
			}
			if (key.Length != 0)
			{
				if (newValue.Length == 0)
				{
					string value = RegistryAccess.GetValue(key, "__READ_ERROR__");
					m_richTextBoxOutput.AppendText("\n" + key + " received: " + value);
					m_richTextBoxOutput.ScrollToCaret();
				}
				else
				{
					if (newValue == "\"\"")
					{
						newValue = "";
					}
					RegistryAccess.SetValue(key, newValue);
				}
			}
		}

		/// <summary>
		/// Splits the line into a path (the first token, prefix included), name='value' attachments
		/// and a free value, then sends one request to each target.
		/// </summary>
		private void SendCmdOnvif(string command)
        {
            if (command.Length == 0)
			{
				return;
			}
			string path = "";
			string value = "";
			if (command.StartsWith("onvif:-h"))
			{
				PrintHelpOnvif();
				return;
			}
			OnvifDevice.OnvifOperationAttachment onvifOperationAttachment = null;
			string[] tokens = command.Split(" ".ToCharArray());
			if (tokens == null)
			{
				return;
			}
			for (int i = 0; i < tokens.Length; i++)
			{
				if (i == 0)
				{
					path = tokens[i];
					continue;
				}
				// A token with exactly one '=' becomes an attachment entry with single quotes
				// trimmed from its value, so ConfigurationToken='VideoAnalyticsToken' adds the
				// value VideoAnalyticsToken under ConfigurationToken. Tokens with no '=' or with
				// more than one are joined into the value with spaces.
				string[] nameValue = tokens[i].Split("=".ToCharArray());
				if (nameValue.Length == 2)
				{
					if (onvifOperationAttachment == null)
					{
						onvifOperationAttachment = new OnvifDevice.OnvifOperationAttachment();
					}
					onvifOperationAttachment.Add(nameValue[0], nameValue[1].Trim("'".ToCharArray()));
				}
				else if (value.Length > 0)
				{
					value = value + " " + tokens[i];
				}
				else
				{
					value += tokens[i];
				}
			}
			if (path.Length != 0)
			{
				List<IDevice> deviceList = GetDeviceList();
				if (deviceList.Count == 0)
				{
					m_richTextBoxOutput.AppendText("\n" + command + " no selected devices");
					m_richTextBoxOutput.ScrollToCaret();
				}
				else
				{
					List<DeviceValueRequest> requestList = new List<DeviceValueRequest>();
					// A non-empty value is sent with the path and any attachments are dropped;
					// otherwise the attachment goes with the path, and it is null when none were
					// given.
					if (value.Length > 0)
					{
						requestList.Add(new DeviceValueRequest(path, value, GetValueOptions()));
					}
					else
					{
						requestList.Add(new DeviceValueRequest(path, onvifOperationAttachment, GetValueOptions()));
					}
					{
						// All targets share one request list; devices without an OnvifDeviceClass
						// are skipped without a message.
						foreach (IDevice device in deviceList)
						{
							if (device.OnvifDeviceClass != null)
							{
								device.OnvifDeviceClass.RequestAsync(requestList);
							}
						}
						return;
					}
				}
			}
		}

        /// <summary>
        /// Strips the 7-character "system:" prefix and matches the rest against fixed subcommands.
        /// Each Remove count is the length of the subcommand it strips, so what follows is its
        /// argument. Text that matches no subcommand does nothing.
        /// </summary>
        private void SendCmdSystem(string command)
		{
			command = command.Remove(0, 7);
			if (command.StartsWith("-h"))
			{
				PrintHelpSystem();
				return;
			}
			// The URL's ID has to match a known device. That device's URL then gets the typed
			// username and secure password, and a server configuration is created for it, added to
			// SystemConfigCollection and only then connected.
			if (command.StartsWith("connect to server:"))
			{
				command = command.Remove(0, 18);
				command = command.TrimStart((char[])null);
				RcppTools.Url url = new RcppTools.Url(command);
				IDevice deviceByUrlID = DeviceManager.GetDeviceByUrlID(url.ID);
				if (deviceByUrlID == null)
				{
					m_richTextBoxOutput.AppendText("\nServer not found");
					m_richTextBoxOutput.ScrollToCaret();
					return;
				}
				deviceByUrlID.URL.Username = url.Username;
				deviceByUrlID.URL.SecurePassword = url.SecurePassword;
				SystemConfigServer systemConfigServer = new SystemConfigServer(deviceByUrlID, false);
				SystemConfigCollection.Add(systemConfigServer);
				systemConfigServer.Connect();
			}
			else if (command.StartsWith("disconnect from server:"))
			{
				command = command.Remove(0, 23);
				command = command.TrimStart((char[])null);
				// The text after the subcommand, with leading spaces trimmed, is the key for the
				// collection lookup.
				ISystemConfig systemConfig = SystemConfigCollection.Get(command);
				if (systemConfig == null)
				{
					m_richTextBoxOutput.AppendText("\nServer not found");
					m_richTextBoxOutput.ScrollToCaret();
				}
				else
				{
					systemConfig.Disconnect();
				}
			}
			else if (command.StartsWith("set size"))
			{
				// "set size 1024,768" leaves "1024,768" after trimming, which splits into 1024 and
				// 768. Any count other than two parts, or a part that fails to convert, stops with
				// a message before the main window is touched, so width and height are set
				// together or not at all.
				command = command.Remove(0, 8);
				command = command.TrimStart((char[])null);
				string[] sizeParts = command.Split(',');
				if (sizeParts.Length != 2)
				{
					m_richTextBoxOutput.AppendText("\nwrong number of parameters.");
					m_richTextBoxOutput.ScrollToCaret();
					return;
				}
				int width = 0;
				int height = 0;
				try
				{
					width = Convert.ToInt32(sizeParts[0]);
				}
				catch
				{
					m_richTextBoxOutput.AppendText("\nerror converting parameter 1.");
					m_richTextBoxOutput.ScrollToCaret();
					return;
				}
				try
				{
					height = Convert.ToInt32(sizeParts[1]);
				}
				catch
				{
					m_richTextBoxOutput.AppendText("\nerror converting parameter 2.");
					m_richTextBoxOutput.ScrollToCaret();
					return;
				}
				GlobalState.Instance.MainWindow.Width = width;
				GlobalState.Instance.MainWindow.Height = height;
			}
			else if (command.StartsWith("print size"))
			{
				m_richTextBoxOutput.AppendText("\n" + GlobalState.Instance.MainWindow.Width + "x" + GlobalState.Instance.MainWindow.Height);
				m_richTextBoxOutput.ScrollToCaret();
			}
			else if (command.StartsWith("print tabpage"))
			{
				DynLayout.LogicDynTabPage selectedResourceTabPage = GlobalState.Instance.MainViewResource.GetSelectedResourceTabPage();
				if (selectedResourceTabPage == null)
				{
					m_richTextBoxOutput.AppendText("\nTabPage is null.");
					m_richTextBoxOutput.ScrollToCaret();
				}
				else
				{
					m_richTextBoxOutput.ScrollToCaret();
				}
			}
			else if (command.StartsWith("print appmodelib"))
			{
				m_richTextBoxOutput.AppendText("\n" + MainStartup.m_library);
				m_richTextBoxOutput.ScrollToCaret();
			}
			else
			{
				if (!command.StartsWith("set appmodelib"))
				{
					return;
				}
				command = command.Remove(0, 15);
				command = command.TrimStart((char[])null);
				try
				{
					// Convert.ToBoolean accepts "true" or "false" in any letter case; any other
					// text throws, and the exception message is printed.
					MainStartup.m_library = Convert.ToBoolean(command);
				}
				catch (Exception ex)
				{
					m_richTextBoxOutput.AppendText("\n" + ex.Message);
					m_richTextBoxOutput.ScrollToCaret();
				}
			}
		}

		/// <summary>
		/// Returns a non-null list. In Device mode it holds m_device as it is; in SelectedDevices
		/// mode it is the shared m_devices instance, not a copy; in ComboBoxDevice mode it holds
		/// the picked device or nothing.
		/// </summary>
		private List<IDevice> GetDeviceList()
		{
			List<IDevice> list = new List<IDevice>();
			switch (m_destDevices)
			{
			case DestDevicesEn.Device:
				list.Add(m_device);
				break;
			case DestDevicesEn.SelectedDevices:
				list = m_devices;
				break;
			case DestDevicesEn.ComboBoxDevice:
			{
				IDevice selectedComboBoxDevice = GetSelectedComboBoxDevice();
				if (selectedComboBoxDevice != null)
				{
					list.Add(selectedComboBoxDevice);
				}
				break;
			}
			}
			return list;
		}

		/// <summary>
		/// Null when nothing is picked; otherwise the tag the constructor stored with the item,
		/// cast back to IDevice.
		/// </summary>
		private IDevice GetSelectedComboBoxDevice()
		{
			if (m_toolStripComboBoxDevice.SelectedItem == null)
			{
				return null;
			}
			return (IDevice)((Britetec.Controls.ComboBoxItem)m_toolStripComboBoxDevice.SelectedItem)?.Tag;
		}

		/// <summary>
		/// Handles "message:-s rcpp:&lt;id&gt;" and "message:-u rcpp:&lt;id&gt;". The 8-character
		/// prefix and the 2-character flag are removed, leading spaces are trimmed, and the rest
		/// has to start with "rcpp:". After -h, c is still a space, so the method stops once the
		/// help is printed. Subscribing always goes to m_device alone, whatever the target mode,
		/// with this form passed on the subscribe call.
		/// </summary>
		private void SetMessage(string command)
		{
			string text = command.Remove(0, 8);
			char c = ' ';
			if (text.StartsWith("-h"))
			{
				PrintHelpMessage();
			}
			else if (text.StartsWith("-s"))
			{
				c = 's';
			}
			else if (text.StartsWith("-u"))
			{
				c = 'u';
			}
			if (c == ' ')
			{
				return;
			}
			char[] trimChars = new char[1]
			{
				' '
			};
			text = text.Remove(0, 2).TrimStart(trimChars);
			if (!text.StartsWith("rcpp:"))
			{
				return;
			}
			uint opCode = 0u;
			ushort numDescr = 0;
			if (!RcppTools.RcpPlusValue.ParseControlId(text, ref opCode, ref numDescr))
			{
				return;
			}
			OpCode[] opCodes = new OpCode[1]
			{
				(OpCode)opCode
			};
			switch (c)
			{
			case 's':
				m_device.SubscribeMessage(null, opCodes, this);
				break;
			case 'u':
				m_device.UnSubscribeMessage(null, opCodes);
				break;
			}
		}

		/// <summary>
		/// Sets the window title for the current mode and reloads m_devices from the main view's
		/// selection for the current resource. In SelectedDevices mode, a resource other than
		/// Devices or SystemDevices returns early and leaves m_devices as it was.
		/// </summary>
		private void UpdateSelectedDevices()
		{
			m_resource = GlobalState.Instance.MainViewResource.GetSelectedResource();
			switch (m_destDevices)
			{
			case DestDevicesEn.SelectedDevices:
				switch (m_resource)
				{
				case CM_Resource.Devices:
					Text = "Device console, page 'Network'";
					break;
				case CM_Resource.SystemDevices:
					Text = "Device console, page 'Devices'";
					break;
				default:
					return;
				}
				break;
			case DestDevicesEn.Device:
				if (m_device != null)
				{
					Text = "Device console " + m_device.Name + " [" + m_device.TypeStringOEM + ", " + m_device.URL.ID + "]";
				}
				break;
			case DestDevicesEn.ComboBoxDevice:
			{
				IDevice selectedComboBoxDevice = GetSelectedComboBoxDevice();
				if (selectedComboBoxDevice != null)
				{
					Text = "Device console " + selectedComboBoxDevice.Name + " [" + selectedComboBoxDevice.TypeStringOEM + ", " + selectedComboBoxDevice.URL.ID + "]";
				}
				break;
			}
			}
			// The list is emptied in every mode that gets this far. If the main view reports no
			// selection it stays empty and m_systemConfig keeps its previous value.
			lock (m_devices)
			{
				m_devices.Clear();
			}
			ArrayList selectedDevices = GlobalState.Instance.MainViewResource.GetSelectedDevices(m_resource);
			if (selectedDevices == null || selectedDevices.Count == 0)
			{
				return;
			}
			lock (m_devices)
			{
				foreach (IDevice device in selectedDevices)
				{
					m_devices.Add(device);
				}
			}
			// Only when devices are selected does the system config switch to that resource's
			// view, so later xpath: commands work on that view's configuration.
			m_systemConfig = GlobalState.Instance.MainViewResource.GetIResourceView(m_resource).CurrentISystemConfig;
		}

		/// <summary>
		/// Prints the prefix list; each "&lt;prefix&gt;:-h" is routed by its handler to the
		/// matching detail help below.
		/// </summary>
		private void PrintHelp()
		{
			m_richTextBoxOutput.AppendText("\nCommands:");
			m_richTextBoxOutput.AppendText("\nrcpp:\t\tRcpPlus protocol");
			m_richTextBoxOutput.AppendText("\nbicom:\t\tBiCom protocol");
			m_richTextBoxOutput.AppendText("\nxpath:\t\tXpath protocol");
			m_richTextBoxOutput.AppendText("\nwinreg:\tWinreg protocol");
			m_richTextBoxOutput.AppendText("\nmessage:\tSubscribe/Unsubscribe messages");
			m_richTextBoxOutput.AppendText("\nsystem:\tApplication settings");
			m_richTextBoxOutput.AppendText("\ndebug:\t\tDebug functions");
			m_richTextBoxOutput.AppendText("\n\nHelp:\t\t-h for this help.");
			m_richTextBoxOutput.AppendText("\n\t\t<command>:-h for detail help.");
			m_richTextBoxOutput.ScrollToCaret();
		}

		private void PrintHelpRcpPlus()
		{
			m_richTextBoxOutput.AppendText("\nCommand pattern:\t\trcpp:<tag code><data type><protocol version><operation>n<num descr> <payload>");
			m_richTextBoxOutput.AppendText("\nExamples:");
			m_richTextBoxOutput.AppendText("\n");
			m_richTextBoxOutput.AppendText("\nRead CONF_CAMNAME, line 1:\t\trcpp:00191430n1");
			m_richTextBoxOutput.AppendText("\nWrite CONF_CAMNAME, line 1:\t\trcpp:00191431n1 Test string");
			m_richTextBoxOutput.AppendText("\n");
			m_richTextBoxOutput.AppendText("\nRead CONF_LOCAL_HTTPS_PORT:\t\trcpp:0A0E0230n0");
			m_richTextBoxOutput.AppendText("\nWrite CONF_LOCAL_HTTPS_PORT:\trcpp:0A0E0231n0 443");
			m_richTextBoxOutput.AppendText("\n");
			m_richTextBoxOutput.AppendText("\nRead CONF_DEVICE_OPTIMIZATION_PROFILE:\trcpp:0D450C30n0");
			m_richTextBoxOutput.AppendText("\nWrite CONF_DEVICE_OPTIMIZATION_PROFILE:\trcpp:0D450C30n0 0001000400000001");
			m_richTextBoxOutput.ScrollToCaret();
		}

		private void PrintHelpBiCom()
		{
			m_richTextBoxOutput.AppendText("\nCommand pattern:\t\t<address><server><object id><operation><data type>");
			m_richTextBoxOutput.AppendText("\nExample:\t\t\tbicom:0002015001s");
			m_richTextBoxOutput.ScrollToCaret();
		}

		private void PrintHelpXpath()
		{
			m_richTextBoxOutput.AppendText("\nRead value:\t\t<path>");
			m_richTextBoxOutput.AppendText("\nWrite value:\t\t<path> <value>");
			m_richTextBoxOutput.AppendText("\nExample:\t\t\txpath:/system/devices/device[@id='203.0.113.101']/name");
			m_richTextBoxOutput.ScrollToCaret();
		}

		private void PrintHelpOnvif()
		{
			m_richTextBoxOutput.AppendText("\n\t\tOptions:");
			m_richTextBoxOutput.AppendText("\n\t\trGet\tRead value, operation prefix 'Get'.");
			m_richTextBoxOutput.AppendText("\n\t\trNone\tRead value, no operation prefix.");
			m_richTextBoxOutput.AppendText("\n\t\twSet\tWrite value, operation prefix 'Set'.");
			m_richTextBoxOutput.AppendText("\n\t\twNone\tWrite value, no operation prefix.");
			m_richTextBoxOutput.AppendText("\n\t\t<node name>='<value>'");
			m_richTextBoxOutput.AppendText("\nRead value:\t\t<path> <options>");
			m_richTextBoxOutput.AppendText("\nWrite value:\t\t<path> <options> <value>");
			m_richTextBoxOutput.AppendText("\nExample:\t\tonvif:/Device/GetDeviceInformation/Model");
			m_richTextBoxOutput.AppendText("\nExample:\t\tonvif:/Analytics/GetAnalyticsModules ConfigurationToken='VideoAnalyticsToken'");
			m_richTextBoxOutput.ScrollToCaret();
		}

        private void PrintHelpWinreg()
		{
			m_richTextBoxOutput.AppendText("\nRead value:\t\t<path>");
			m_richTextBoxOutput.AppendText("\nWrite value:\t\t<path> <value>");
			m_richTextBoxOutput.AppendText("\nExample:\t\t\twinreg:(int)HKEY_LOCAL_MACHINE\\SOFTWARE\\Ixdalin\\VIDOS\\TestvalDword");
			m_richTextBoxOutput.ScrollToCaret();
		}

		private void PrintHelpMessage()
		{
			m_richTextBoxOutput.AppendText("\n-s <command>\t\tSubscribe message for <command>.");
			m_richTextBoxOutput.AppendText("\n-u <command>\t\tUnsubscribe message for <command>.");
			m_richTextBoxOutput.AppendText("\nExample:\t\t\tmessage:-s rcpp:01C10030n0");
			m_richTextBoxOutput.ScrollToCaret();
		}

		private void PrintHelpSystem()
		{
			m_richTextBoxOutput.AppendText("\nconnect to server:\t\tConnect to server <url>.");
			m_richTextBoxOutput.AppendText("\ndisconnect from server:\tDisconnect from server <ip address>.");
			m_richTextBoxOutput.AppendText("\nset\t\tSet settings.");
			m_richTextBoxOutput.AppendText("\n\t\tParams:");
			m_richTextBoxOutput.AppendText("\n\t\t\tsize <width>,<height>\tSet main window width and height.");
			m_richTextBoxOutput.AppendText("\n\t\t\tcmlibinclfilter <val>\t\tSet ConfigManagerLib include filter.");
			m_richTextBoxOutput.AppendText("\n\t\t\tcmlibexclfilter <val>\t\tSet ConfigManagerLib exclude filter.");
			m_richTextBoxOutput.AppendText("\n\t\t\tappmodelib <bool val>\tSet application mode lib/exe.");
			m_richTextBoxOutput.AppendText("\nprint\t\tPrint settings.");
			m_richTextBoxOutput.AppendText("\n\t\tParams:");
			m_richTextBoxOutput.AppendText("\n\t\t\tsize\t\t\tPrint main window width and heigh");
			m_richTextBoxOutput.AppendText("\n\t\t\ttabpage\t\t\tPrint TabPage settings");
			m_richTextBoxOutput.AppendText("\n\t\t\tcmlibinclfilter\t\tPrint ConfigManagerLib include filter.");
			m_richTextBoxOutput.AppendText("\n\t\t\tcmlibexclfilter\t\tPrint ConfigManagerLib exclude filter.");
			m_richTextBoxOutput.AppendText("\n\t\t\tappmodelib\t\tPrint application mode lib/exe.");
			m_richTextBoxOutput.ScrollToCaret();
		}

		private void PrintHelpScgi()
		{
			m_richTextBoxOutput.AppendText("\nRead value:\t\tscgi:i?<command>");
			m_richTextBoxOutput.AppendText("\n\t\t\tscgi:i?<command>.<variable>");
			m_richTextBoxOutput.AppendText("\nExample:\t\tscgi:i?system");
			m_richTextBoxOutput.AppendText("\nExample:\t\tscgi:i?system.ModelName");
			m_richTextBoxOutput.AppendText("\n");
			m_richTextBoxOutput.AppendText("\nWrite value:\t\tscgi:s?<command>.<parameter>=<value1,value2,...,valueN>");
			m_richTextBoxOutput.AppendText("\nExample:\t\tscgi:s?camera.AutoRateCtrl1=On");
			m_richTextBoxOutput.AppendText("\nExample:\t\tscgi:s?camera.AreaSet=1,1,1280,720");
			m_richTextBoxOutput.ScrollToCaret();
		}

		/// <summary>
		/// Attaches only when the device has an RcppDeviceClass; DisconnectDeviceEvents makes the
		/// same check, so each detach mirrors an attach.
		/// </summary>
		private void ConnectDeviceEvents()
		{
			if (m_device == null || m_device.RcppDeviceClass == null)
			{
				return;
			}
			m_device.RcppDeviceClass.rcpPlusMessageReceived += RcpPlusMessageReceivedInvoke;
		}

		private void DisconnectDeviceEvents()
		{
			if (m_device == null || m_device.RcppDeviceClass == null)
			{
				return;
			}
			m_device.RcppDeviceClass.rcpPlusMessageReceived -= RcpPlusMessageReceivedInvoke;
		}

		private void ReadSettings()
		{
			string value = "";
			for (int line = 10; line >= 0; line--)
			{
				value = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/SystemConsole/CmdHistoryLine" + line, "");
				if (value.Length > 0)
				{
					m_cmdHistory.Add(value);
				}
			}
		}

		public void WriteSettings()
		{
			if (m_cmdHistory.Count == 0)
			{
				return;
			}
			string value = "";
			int line = 1;
			string stripChars = "*<>\n";
			for (int i = m_cmdHistory.Count - 1; i >= 0; i--)
			{
				value = Convert.ToString(m_cmdHistory[i]);
				value = value.Trim();
				value = value.Trim(stripChars.ToCharArray());
				if (value.Length == 0)
				{
					continue;
				}
				Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/SystemConsole/CmdHistoryLine" + line, value);
				line++;
				if (line >= 11)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Callback for every request built with GetValueOptions, where id names the request. For
		/// errors, Rcpp devices show the text for the low 16 bits of the status, Onvif devices show
		/// their error message, and other device classes print nothing. Successful writes report
		/// "written", and reads are formatted by the id's prefix; ids with any other prefix print
		/// nothing.
		/// </summary>
		private void DeviceManager_ValueResponseSync(string id, object val, ValueOptions vo)
		{
			if (vo == null)
			{
				return;
			}
			string prefix = vo.Device.URL.ID + ". ";
			if (vo.Error)
			{
				if (vo.Device != null)
				{
					switch (vo.Device.DeviceClassType)
					{
					case DeviceClassType.Rcpp:
						m_richTextBoxOutput.AppendText("\n" + prefix + id + " error: " + RcppDevice.GetErrorString(65535 & vo.Status, 0u));
						break;
					case DeviceClassType.Onvif:
						m_richTextBoxOutput.AppendText("\n" + prefix + id + " error: " + vo.ErrorMessage);
						break;
					}
				}
				else
				{
					m_richTextBoxOutput.AppendText("\n" + prefix + id + " read/write error");
				}
				m_richTextBoxOutput.ScrollToCaret();
			}
			else if (!vo.IsReadOperation)
			{
				m_richTextBoxOutput.AppendText("\n" + prefix + id + " written");
				m_richTextBoxOutput.ScrollToCaret();
			}
			else if (id.StartsWith("rcpp:"))
			{
				// RCP+ and BiCom values are formatted with array contents printed, in decimal or
				// hex according to the Hex button. The last value is kept for the copy button.
				m_receivedValue = StringTools.ToString(val, m_valueBaseDecimal, printArrayContent: true);
				m_richTextBoxOutput.AppendText("\n" + prefix + id + " received: " + m_receivedValue);
				m_richTextBoxOutput.ScrollToCaret();
			}
			else if (id.StartsWith("bicom:"))
			{
				// Same formatting as rcpp:, except that a null value is shown as empty text.
				m_receivedValue = ((val != null) ? StringTools.ToString(val, m_valueBaseDecimal, printArrayContent: true) : "");
				m_richTextBoxOutput.AppendText("\n" + prefix + id + " received: " + m_receivedValue);
				m_richTextBoxOutput.ScrollToCaret();
			}
			else if (id.StartsWith("onvif:"))
			{
				// The remaining protocols print the value's ToString, with null shown as empty
				// text.
				m_receivedValue = ((val != null) ? val.ToString() : "");
				m_richTextBoxOutput.AppendText("\n" + prefix + id + " received: " + m_receivedValue);
				m_richTextBoxOutput.ScrollToCaret();
			}
			else if (id.StartsWith("scgi:"))
			{
				m_receivedValue = ((val != null) ? val.ToString() : "");
				m_richTextBoxOutput.AppendText("\n" + prefix + id + " received: " + m_receivedValue);
				m_richTextBoxOutput.ScrollToCaret();
			}
			else if (id.StartsWith("cgidrh:"))
			{
				m_receivedValue = ((val != null) ? val.ToString() : "");
				m_richTextBoxOutput.AppendText("\n" + prefix + id + " received: " + m_receivedValue);
				m_richTextBoxOutput.ScrollToCaret();
			}
		}

		/// <summary>
		/// BeginInvoke queues the call on the thread that owns the form and returns without
		/// waiting, so the output box is only updated from its own thread.
		/// </summary>
		private void RcpPlusMessageReceivedInvoke(IDevice device, OpCode opCode, ushort num, object val)
		{
			RcpPlusMessageReceivedDelegate method = RcpPlusMessageReceived;
			object[] args = new object[4]
			{
				device,
				opCode,
				num,
				val
			};
			BeginInvoke(method, args);
		}

		private void RcpPlusMessageReceived(IDevice device, OpCode opCode, ushort num, object val)
		{
			// Rebuilds the command text in the form message: subscriptions use: op code 0x01C10030
			// with number 0 gives "rcpp:01C10030n0".
			string cmd = "rcpp:" + string.Format("{0:X8}n{1}", (uint)opCode, num);
			if (val == null)
			{
				m_richTextBoxOutput.AppendText("\nmessage received: " + cmd);
				m_richTextBoxOutput.ScrollToCaret();
			}
			else if (RcppDevice.GetDataType(opCode) == RcppTools.RcppDataType.POctet)
			{
				// POctet values are printed as hex bytes, each with a leading space, so {0x0A,
				// 0xFF} gives " 0A FF"; other values use their default string form.
				byte[] bytes = (byte[])val;
				if (bytes == null)
				{
					return;
				}
				string hex = "";
				for (int i = 0; i < bytes.Length; i++)
				{
					hex += $" {bytes[i]:X2}";
				}
				m_richTextBoxOutput.AppendText("\nmessage received: " + cmd + " value: " + hex);
				m_richTextBoxOutput.ScrollToCaret();
			}
			else
			{
				m_richTextBoxOutput.AppendText("\nmessage received: " + cmd + " value: " + val);
				m_richTextBoxOutput.ScrollToCaret();
			}
		}

		/// <summary>
		/// These subscriptions are undone in SystemConsole_Closing and have to stay paired with it,
		/// or the main view would keep calling into a closed form.
		/// </summary>
		private void SystemConsole_Load(object sender, EventArgs e)
		{
			GlobalState.Instance.MainViewResource.ResourceIndexChanged += OnResourceIndexChanged;
			Britetec.VidosLite.ConfigManager.Controls.ResourceView.targetsChanges += OnSelectedDeviceChanged;
		}

		/// <summary>
		/// Also detaches the device message handler and saves the command history.
		/// </summary>
		private void SystemConsole_Closing(object sender, CancelEventArgs e)
		{
			GlobalState.Instance.MainViewResource.ResourceIndexChanged -= OnResourceIndexChanged;
			Britetec.VidosLite.ConfigManager.Controls.ResourceView.targetsChanges -= OnSelectedDeviceChanged;
			DisconnectDeviceEvents();
			WriteSettings();
		}

		/// <summary>
		/// Enter echoes the line, sends it, and records it unless it equals the newest entry, so
		/// repeating a command stores it once; the index then points at the newest entry. Up shows
		/// the entry at the index and moves one older, Down shows it and moves one newer, and both
		/// stay within the list. With history [a, b, c] after Enter, pressing Up shows c, then b,
		/// then a, then a again.
		/// </summary>
		private void m_textBoxInput_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				m_richTextBoxOutput.AppendText("\n" + m_textBoxInput.Text);
				m_richTextBoxOutput.ScrollToCaret();
				SendCmd(m_textBoxInput.Text);
				if (m_cmdHistory.Count == 0 || Convert.ToString(m_cmdHistory[m_cmdHistory.Count - 1]) != m_textBoxInput.Text)
				{
					m_cmdHistory.Add(m_textBoxInput.Text);
				}
				m_cmdHistoryIndex = m_cmdHistory.Count - 1;
				if (m_cmdHistoryIndex < 0)
				{
					m_cmdHistoryIndex = 0;
				}
				m_textBoxInput.Text = "";
			}
			else if (e.KeyCode == Keys.Up)
			{
				if (m_cmdHistoryIndex >= 0 && m_cmdHistoryIndex < m_cmdHistory.Count)
				{
					m_textBoxInput.Text = Convert.ToString(m_cmdHistory[m_cmdHistoryIndex]);
					m_textBoxInput.SelectionStart = m_textBoxInput.Text.Length;
				}
				m_cmdHistoryIndex--;
				if (m_cmdHistoryIndex < 0)
				{
					m_cmdHistoryIndex = 0;
				}
            }
            else if (e.KeyCode == Keys.Down)
            {
                if (m_cmdHistoryIndex >= 0 && m_cmdHistoryIndex < m_cmdHistory.Count)
                {
                    m_textBoxInput.Text = Convert.ToString(m_cmdHistory[m_cmdHistoryIndex]);
                    m_textBoxInput.SelectionStart = m_textBoxInput.Text.Length;
                }
                m_cmdHistoryIndex++;
                if (m_cmdHistoryIndex >= m_cmdHistory.Count)
                {
                    m_cmdHistoryIndex = m_cmdHistory.Count - 1;
                }
            }
        }

		/// <summary>
		/// Every non-empty line of the entered text is echoed and run through SendCmd in order, as
		/// if typed, but is not added to the history. Cancelling the dialog or entering nothing
		/// does nothing.
		/// </summary>
		private void m_toolStripButtonBatch_Click(object sender, EventArgs e)
		{
			TextViewer textViewer = new TextViewer("", 3u, readFile: false, saveFileOnOk: false);
			textViewer.Text = "Batch";
			DialogResult dialogResult = textViewer.ShowDialog();
			string batch = "";
			if (dialogResult == DialogResult.OK)
			{
				batch = textViewer.Value;
			}
			textViewer.Dispose();
			if (batch.Length == 0)
			{
				return;
			}
			System.IO.TextReader textReader = new System.IO.StringReader(batch);
			string line = textReader.ReadLine();
			while (line != null)
			{
				if (line.Length != 0)
				{
					m_richTextBoxOutput.AppendText("\n" + line);
					m_richTextBoxOutput.ScrollToCaret();
					SendCmd(line);
				}
				line = textReader.ReadLine();
			}
			textReader.Close();
		}

		private void m_toolStripButtonClear_Click(object sender, EventArgs e)
		{
			m_richTextBoxOutput.Clear();
			m_textBoxInput.Focus();
		}

		private void m_toolStripButtonHex_Click(object sender, EventArgs e)
		{
			// CheckOnClick has already flipped Checked before Click fires, so this reads the new
			// state.
			m_valueBaseDecimal = !m_toolStripButtonHex.Checked;
		}

		private void m_toolStripButtonSelection_Click(object sender, EventArgs e)
		{
			// Checked has already toggled. The combo box is disabled while the main view's
			// selection supplies the targets; unchecking returns to the console's own Device, not
			// the combo's pick, until the combo text changes again.
			m_destDevices = ((!m_toolStripButtonSelection.Checked) ? DestDevicesEn.Device : DestDevicesEn.SelectedDevices);
			DestDevicesEn destDevices = m_destDevices;
			if (destDevices == DestDevicesEn.SelectedDevices)
			{
				m_toolStripComboBoxDevice.Enabled = false;
			}
			else
			{
				m_toolStripComboBoxDevice.Enabled = true;
			}
			UpdateSelectedDevices();
		}

		/// <summary>
		/// Only SelectedDevices mode follows main-view resource changes; the other modes ignore
		/// them.
		/// </summary>
		private void OnResourceIndexChanged(Controls.IResourceView resourceView, Action<Controls.IResourceView> continueAction)
		{
			if (m_destDevices == DestDevicesEn.SelectedDevices)
			{
				UpdateSelectedDevices();
			}
		}

		/// <summary>
		/// Same rule as OnResourceIndexChanged, for changes to the main view's selected targets.
		/// </summary>
		private void OnSelectedDeviceChanged(DynLayout.IIoTarget deviceList)
		{
			if (m_destDevices == DestDevicesEn.SelectedDevices)
			{
				UpdateSelectedDevices();
			}
		}

		/// <summary>
		/// Every text change works out the mode again: a picked device item switches to
		/// ComboBoxDevice, and anything else falls back to Device.
		/// </summary>
		private void m_toolStripComboBoxDevice_TextChanged(object sender, EventArgs e)
		{
			IDevice selectedComboBoxDevice = GetSelectedComboBoxDevice();
			if (selectedComboBoxDevice != null)
			{
				m_destDevices = DestDevicesEn.ComboBoxDevice;
			}
			else
			{
				m_destDevices = DestDevicesEn.Device;
			}
			UpdateSelectedDevices();
		}

		private void m_toolStripComboBoxDevice_SelectedIndexChanged(object sender, EventArgs e)
		{
			m_textBoxInput.Focus();
		}

		/// <summary>
		/// Clipboard.SetText rejects null or empty text, so an empty value is skipped.
		/// </summary>
		private void m_toolStripButtonCopyReceivedValue_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(m_receivedValue))
			{
				return;
			}
			Clipboard.SetText(m_receivedValue);
		}

		/// <summary>
		/// The command is the file name with its extension dropped and each '_' turned into ':', so
		/// "rcpp_00191430n1.bin" gives "rcpp:00191430n1". Nothing is sent if the dialog is
		/// cancelled, if there are no targets or if reading the file fails.
		/// </summary>
		private void m_toolStripButtonSendValueFromFile_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.InitialDirectory = m_initialDirectoryOpen;
			openFileDialog.Filter = "All files (*.*)|*.*";
			string fileName = "";
			DialogResult dialogResult = openFileDialog.ShowDialog();
			if (dialogResult == DialogResult.OK)
			{
				fileName = openFileDialog.FileName;
				m_initialDirectoryOpen = PathFileTools.GetPath(openFileDialog.FileName, true, true);
			}
			openFileDialog.Dispose();
			if (string.IsNullOrEmpty(fileName))
			{
				return;
			}
			List<IDevice> deviceList = GetDeviceList();
			if (deviceList.Count == 0)
			{
				return;
			}
			string command = PathFileTools.GetFileName(fileName, withExtension: false).Replace('_', ':');
			if (string.IsNullOrEmpty(command))
			{
				return;
			}
			if (command.StartsWith("rcpp:"))
			{
				OpCode opCode = RcppTools.RcpPlusValue.GetOpCode(command);
				// Setting bit 0 turns the id into its write form, so 0x00191430 becomes
				// 0x00191431, as in the help examples; an id that is already a write stays the
				// same.
				OpCode writeOpCode = (OpCode)((uint)opCode | 1u);
				ushort rcppNumDescr = RcppTools.RcpPlusValue.GetRcppNumDescr(command);
				bool asByteArr = true;
				// String and Unicode data types are read and sent as text; any other type goes as
				// raw bytes, echoed through ConvertArray.ToBinAscii.
				if (RcppTools.RcpPlusValue.GetRcppDataType(opCode) == RcppTools.RcppDataType.PString || RcppTools.RcpPlusValue.GetRcppDataType(opCode) == RcppTools.RcppDataType.PUnicode)
				{
					asByteArr = false;
				}
				ReadResult readResult = FileTools.Read(fileName, asByteArr);
				if (!string.IsNullOrEmpty(readResult.Error))
				{
					return;
				}
				string str = "";
				str = ((!asByteArr) ? readResult.ContentString : ConvertArray.ToBinAscii(readResult.Content));
				m_richTextBoxOutput.AppendText($"\nsend {RcppTools.RcpPlusValue.GetCmd(writeOpCode, rcppNumDescr)}, value: \"{str}\"");
				m_richTextBoxOutput.ScrollToCaret();
				foreach (IDevice device in deviceList)
				{
					if (asByteArr)
					{
						device.WriteDeviceValue(writeOpCode, rcppNumDescr, readResult.Content, GetValueOptions());
					}
					else
					{
						device.WriteDeviceValue(writeOpCode, rcppNumDescr, readResult.ContentString, GetValueOptions());
					}
				}
			}
			else if (!command.StartsWith("bicom:"))
			{
				TopMostMessageBox.Show("Unsupported protocol", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// Each call makes a new options object that ties the request to this form and to
		/// DeviceManager_ValueResponseSync. Because every request has its own object, settings such
		/// as the cgidrh: Tag stay with that one request.
		/// </summary>
		private ValueOptions GetValueOptions()
		{
			return new ValueOptions(this, DeviceManager_ValueResponseSync, null);
		}
	}
}

/*
 * Provides a camera list control for a dynamic layout, plus the camera records and the collection
 * that it displays. CameraList plugs into the layout framework and passes loading, saving,
 * validation and value callbacks straight to its CameraListControl. CameraItemCollection rebuilds
 * its camera dictionary from binary camera descriptions in an RcpPlusValue, and can then add names
 * from a second value or renumber the cameras. CameraItem holds one camera's settings, converts
 * its enums to display text, and decides which fields count when two cameras are compared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using static Britetec.VidosLite.ConfigManager.Logging.CmLog;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	/// <summary>
	/// Layout wrapper whose work is all done by the CameraListControl it creates; this class only
	/// forwards framework calls and applies layout attributes.
	/// </summary>
	public class CameraList : DynControl<CameraListControl>
	{
		private static ClassInfo m_classInfo = null;

		public CameraList()
		{
			m_control = new CameraListControl(this);
		}

		public override ClassInfo ClassInfo
		{
			get
			{
				return GetClassInfo();
			}
		}
	
		public static IDynControl CreateDynControl(Attributes a) 
		{
			return new CameraList();
		}
	
		/// <summary>
		/// Builds the shared ClassInfo on first use and registers it under "cameralist" with
		/// CreateDynControl as its factory, so every later call returns the same instance.
		/// </summary>
		public static ClassInfo GetClassInfo() 
		{
			if(m_classInfo == null) 
			{
				m_classInfo = new ClassInfo();
				m_classInfo.SetName("cameralist");
				m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
			}

			return m_classInfo;
		}

	
		public override bool IsValidData()
		{
			return DControl.isValid();
		}

		public override void ValueWritten(string id, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo)
		{
			DControl.ValueWritten(id, vo);
		}

		/// <summary>
		/// Reset runs first so that entries from an earlier load are cleared before the control
		/// loads again.
		/// </summary>
		public override void LoadValues()
		{
			Reset();
			DControl.LoadValues();
		}

		/// <summary>
		/// The base class sees every attribute first; only width, height and readonly are handled
		/// here, and any other key is ignored by this override.
		/// </summary>
		public override void SetAttribute(string key, String val)
		{
			base.SetAttribute (key, val);

			bool b;

			switch (key)
			{
				case "width":
					DControl.Width = DynLayoutTools.ToInt (val);
					break;

				case "height":
					DControl.Height = DynLayoutTools.ToInt (val);
					break;

				case "readonly":
					// A false readonly value leaves AlwaysDisabled as it was, so this attribute
					// can disable the control but never re-enable it.
					b = DynLayoutTools.ToBool (val);
					if (b) AlwaysDisabled = true;
					break;
			}
		}

		public override void AddValue(string id, object val, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo = null)
		{
			DControl.SetValue (id, val, vo);
		}

		/// <summary>
		/// On unfreeze, if the value changed while frozen, it is loaded again from its rcpp source
		/// so the list shows current data.
		/// </summary>
		public override void Freeze(bool on)
		{
			base.Freeze(on);

			if (!on && IsValueChanged)
			{
				LoadValue("rcpp:FF100C30n0", null);
			}
		}

		public override void Reset()
		{
			base.Reset();
			DControl.Reset ();
		}

		public override void SaveValues()
		{
			DControl.SaveValues();
		}
		public override void RWError(string id, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo)
		{
			DControl.RWError(id, vo);
		}

		/// <summary>
		/// Reads come from the control's own text, but writes only reach the base class and never
		/// the control.
		/// </summary>
		public override string GuiValue
		{
			get
			{
				return DControl.GuiValue;
			}

			set
			{
				base.GuiValue = value;
			}
		}

		protected override void CheckSaveStatus()
		{
			DControl.CheckSaveStatus();
		}
	}

	/// <summary>
	/// One camera entry. IDs, URL, protocol and connection are always set; line and stream are used
	/// by Ixdalin cameras, and profile type and token by ONVIF cameras.
	/// </summary>
	public class CameraItem
	{
		public const string m_textTcp = "TCP";
		public const string m_textUdp = "UDP";

		private ushort m_id;
		private Url m_url = new Url();
		private ushort m_line;
		private ConnectionEnum m_connection;

		public ushort ID
		{
			get
			{
				return m_id;
			}
			set
			{
				m_id = value;
			}
		}

		public Url Url
		{
			get
			{
				return m_url;
			}
			set
			{
				m_url = value;
			}
		}

		public string CameraName
		{
			get
			{
				return m_cameraName;
			}
			set
			{
				m_cameraName = value;
			}
		}

		public State Status
		{
			get
			{
				return m_status;
			}
			set
			{
				m_status = value;
			}
		}

		public ushort Line
		{
			get
			{
				return m_line;
			}
			set
			{
				m_line = value;
			}
		}

		public ConnectionEnum Connection
		{
			get
			{
				return m_connection;
			}
			set
			{
				m_connection = value;
			}
		}

		public string Stream
		{
			get
			{
				return m_stream;
			}
			set
			{
				m_stream = value;
			}
		}

		public string ProfileName
		{
			get
			{
				return m_profileName;
			}
			set
			{
				m_profileName = value;
			}
		}

		public string ProfileToken
		{
			get
			{
				return m_profileToken;
			}
			set
			{
				m_profileToken = value;
			}
		}

		OptionalTypeEnum m_profileType;
		public OptionalTypeEnum ProfileType
		{
			get
			{
				return m_profileType;
			}
			set
			{
				m_profileType = value;
			}
		}

		public string DeviceType
		{
			get
			{
				return m_deviceType;
			}
			set
			{
				m_deviceType = value;
			}
		}

		public string DeviceName
		{
			get
			{
				return m_deviceName;
			}
			set
			{
				m_deviceName = value;
			}
		}

		/// <summary>
		/// Derived only from the protocol: Ixdalin RCP+ means Ixdalin, anything else is unknown.
		/// </summary>
		public ManufacturerEnum Manufacturer
		{
			get
			{
				if (m_protocol == ProtocolEnum.Ixdalin)
				{
					return ManufacturerEnum.IxdalinManufacturer;
				}
				else
				{
					return ManufacturerEnum.UnknownManufacturer;
				}
			}
		}

		/// <summary>
		/// Holds the device's type name when updateCamera finds a matching device, and otherwise
		/// the raw device type string from the payload.
		/// </summary>
		public string DeviceTypeGUI = "";
		public ProtocolEnum Protocol
		{
			get
			{
				return m_protocol;
			}
			set
			{
				m_protocol = value;
			}
		}

		#region Conversion methods
		/// <summary>
		/// Maps display text back to a protocol, as the reverse of ProtocolTypeToString. Text that
		/// matches no case is logged as an error and treated as ONVIF.
		/// </summary>
		public static ProtocolEnum ProtocolStringToType(string protocol)
		{
			switch (protocol)
			{
				case "ONVIF":
					return ProtocolEnum.ONVIF;

				case "JPEG":
					return ProtocolEnum.JPEG;

				case "Ixdalin RCP+":
					return ProtocolEnum.Ixdalin;

				case "RTSP":
					return ProtocolEnum.RTSP;

				case "FILE":
					return ProtocolEnum.FILE;

				default:
					CmLog.Log(LoggingType.Error, "CameraItem.ProtocolStringToType: Unknown protocol " + protocol);
					return ProtocolEnum.ONVIF;
			}
		}

		public static string ConnectionToString(ConnectionEnum connection)
		{
			switch (connection)
			{
				case ConnectionEnum.UDPUnicast:
					return m_textUdp;

				case ConnectionEnum.UDPMulticast:
					return "Multicast UDP";

				case ConnectionEnum.TCP_HTTP:
					return "HTTP (TCP)";

				case ConnectionEnum.TCP_RTSP:
					return "RTSP (HTTP)";

				default:
					return tr("Unknown");
			}
		}

		/// <summary>
		/// Unknown enum values are logged and shown as "ONVIF", the same fallback that
		/// ProtocolStringToType uses.
		/// </summary>
		public static string ProtocolTypeToString(ProtocolEnum protocol)
		{
			switch (protocol)
			{
				case ProtocolEnum.None:
					return tr("None");

				case ProtocolEnum.ONVIF:
					return "ONVIF";

				case ProtocolEnum.JPEG:
					return "JPEG";

				case ProtocolEnum.Ixdalin:
					return "Ixdalin RCP+";

				case ProtocolEnum.RTSP:
					return "RTSP";

				case ProtocolEnum.FILE:
					return "FILE";

				default:
					CmLog.Log(LoggingType.Error, "CameraItem.ProtocolTypeToString: Unknown protocol " + protocol.ToString());
					return "ONVIF";
			}
		}

		public static string ManufacturerToString(ManufacturerEnum manufacturer)
		{
			if (manufacturer == ManufacturerEnum.IxdalinManufacturer)
			{
				return "Ixdalin";
			}
			else
			{
				return tr("unknown");
			}
		}

		public static string StateToString(State status)
		{
			switch (status)
			{
				case State.Offline:
					return tr("Offline");

				case State.Online:
					return tr("Online");

				case State.Streaming:
					return tr("Streaming");

				case State.NotInUse:
					return tr("Not in use");

				case State.NoIFrames:
					return tr("No I-frames");

				case State.IncompatibleStream:
					return tr("Incompatible stream");

				case State.InvalidCredentials:
					return tr("Invalid access data");

				default:
					return tr("Unknown");
			}
		}

		/// <summary>
		/// Every state that needs attention is shown in red; Online, Streaming and Unknown are
		/// shown in black.
		/// </summary>
		public static Color ColorByState(State status)
		{
			switch (status)
			{
				case State.Offline:
				case State.IncompatibleStream:
				case State.InvalidCredentials:
				case State.NoIFrames:
				case State.NotInUse:
					return Color.Red;

				default:
					return Color.Black;
			}
		}
		#endregion

		public enum ManufacturerEnum
		{
			UnknownManufacturer = 0,
			IxdalinManufacturer = 1
		}

		public enum ProtocolEnum
		{
			None = 0,
			ONVIF = 1,
			JPEG = 2,
			Ixdalin = 3,
			RTSP = 4,
			FILE = 5,
			ProtocolTypeCount = 6
		}

		public enum State
		{
			Unknown = -1,
			Offline,
			Online,
			Streaming,
			NotInUse,
			NoIFrames,
			IncompatibleStream,
			InvalidCredentials
		}

		public enum ConnectionEnum
		{
			UDPUnicast,
			UDPMulticast,
			TCP_HTTP,
			TCP_RTSP
		}
		/// <summary>
		/// These numbers are also the chunk type codes in the binary camera description parsed by
		/// updateCamera.
		/// </summary>
		public enum OptionalTypeEnum
		{
			URL = 1,
			Stream = 2,
			CameraToken = 3,
			ProfileToken = 4
		};

		private string m_cameraName = "";
		private string m_deviceType = "";
		private string m_deviceName = "";
		private State m_status = State.Unknown;
		private ProtocolEnum m_protocol;
		private string m_profileName = "";
		private string m_profileToken = "";
		private string m_stream = "";
		private IDevice m_device;

		public IDevice Device
		{
			get 
			{ 
				return m_device; 
			}
			set 
			{ 
				m_device = value; 
			}
		}

		/// <summary>
		/// deviceName fills both the camera name and the device name, and a new camera starts with
		/// the NotInUse status.
		/// </summary>
		public CameraItem(UInt16 id, string deviceName, Url url, ushort line, OptionalTypeEnum profileType, string stream, string profileToken, string profileName, string deviceType, string deviceTypeGUI, ProtocolEnum protocol, ConnectionEnum connection, IDevice device)
		{
			m_id = id;
			m_url = url;
			m_cameraName = deviceName;
			m_line = line;
			m_stream = stream;
			m_profileToken = profileToken;
			m_profileName = profileName;
			m_profileType = profileType;
			m_deviceType = deviceType;
			m_deviceName = deviceName;
			DeviceTypeGUI = deviceTypeGUI;
			m_protocol = protocol;
			m_connection = connection;
			m_device = device;
			m_status = State.NotInUse;
		}

		public CameraItem()
		{
		}

		public CameraItem(CameraItem cameraItem)
		{
			Copy(cameraItem);
		}

		/// <summary>
		/// A null source leaves this item unchanged. The Url and Device references are assigned
		/// directly rather than rebuilt.
		/// </summary>
		public void Copy(CameraItem cameraItem)
		{
			if (cameraItem == null)
			{
				return;
			}

			m_url   = cameraItem.Url;
			DeviceTypeGUI = cameraItem.DeviceTypeGUI;
			m_protocol = cameraItem.Protocol;
			m_connection = cameraItem.Connection;
			m_deviceType = cameraItem.DeviceType;
			m_id   = cameraItem.ID;
			m_cameraName = cameraItem.CameraName;
			m_line = cameraItem.Line;
			m_profileToken = cameraItem.ProfileToken;
			m_profileName = cameraItem.ProfileName;
			m_stream = cameraItem.Stream;
			m_profileType = cameraItem.ProfileType;
			m_status = cameraItem.Status;
			m_device = cameraItem.Device;
		}

		/// <summary>
		/// Every display string in this class is translated under the "CameraListControl" context.
		/// </summary>
		static public string tr(string text)
		{
			return Britetec.Translator.Translate("CameraListControl", text);
		}

		/// <summary>
		/// The common fields are always compared. Line and stream matter only for Ixdalin, and
		/// profile type and token only for ONVIF. Names, profile name and status are never
		/// compared.
		/// </summary>
		public bool notEqual(CameraItem cameraItem)
		{
			if (!m_url.Equals(cameraItem.Url) || DeviceTypeGUI != cameraItem.DeviceTypeGUI || m_protocol != cameraItem.Protocol || 
				m_connection != cameraItem.Connection || m_deviceType != cameraItem.DeviceType ||
				m_id != cameraItem.ID)
			{
				return true;
			}

			switch (m_protocol)
			{
				case ProtocolEnum.ONVIF:
				{
					if (m_profileType != cameraItem.ProfileType || m_profileToken != cameraItem.ProfileToken)
					{
						return true;
					}
				}
				break;

				case ProtocolEnum.Ixdalin:
				{
					if (m_line != cameraItem.Line || m_stream != cameraItem.Stream)
					{
						return true;
					}
				}
				break;
			}
			return false;
		}

		/// <summary>
		/// Builds a multi-line text block of tab-indented "label: value" lines ending in CRLF. The
		/// protocol-specific lines depend on Protocol, and FILE, JPEG and None add none.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat(tr("VSG Camera {0}") + "\r\n", ID);

			if (!String.IsNullOrEmpty(CameraName))
			{
				sb.AppendFormat("\t" + tr("Name {0}") + "\r\n", CameraName);
			}

			string deviceTypeName = DeviceTypeGUI;

			// The literal "unknown" from the device is replaced by translated text, just like an
			// empty type.
			if (String.IsNullOrEmpty(deviceTypeName) || deviceTypeName == "unknown")
			{
				 deviceTypeName = tr("Unknown type");
			}

			sb.AppendFormat("\t" + tr("Device type: {0}") + "\r\n", deviceTypeName);
			sb.AppendFormat("\t" + tr("URL: {0}") + "\r\n", Url.URL);

			switch(Protocol)
			{
				case ProtocolEnum.Ixdalin:
				{
					sb.AppendFormat("\t" + tr("Video input: {0}") + "\r\n", Line);
					sb.AppendFormat("\t" + tr("Stream: {0}") + "\r\n", Stream);
					// Only TCP_HTTP prints as TCP; every other connection value prints as UDP.
					sb.AppendFormat("\t" + tr("Protocol: {0}") + "\r\n", (Connection == ConnectionEnum.TCP_HTTP ? m_textTcp : m_textUdp));
				}
				break;

				case ProtocolEnum.ONVIF:
				{
					sb.AppendFormat("\t" + tr("Stream: {0}") + "\r\n", ProfileType == OptionalTypeEnum.ProfileToken ? CameraListControl.ProfileString : CameraListControl.VideoSourceString);
					sb.AppendFormat("\t" + tr("Token: {0}") + "\r\n", ProfileToken);
				}
				break;
				case ProtocolEnum.RTSP:
				{
					sb.AppendFormat("\t" + tr("Protocol: {0}") + "\r\n", (Connection == ConnectionEnum.TCP_HTTP ? m_textTcp : m_textUdp));
				}
				break;

			}

			return sb.ToString();
		}
	}

	/// <summary>
	/// Dictionary of cameras keyed by camera ID. It is rebuilt from device data and can be
	/// renumbered to 1..N.
	/// </summary>
	public class CameraItemCollection
	{
		private Dictionary<UInt16, CameraItem> m_cameraByID = new Dictionary<UInt16, CameraItem>();
		public Dictionary<UInt16, CameraItem> CameraByID
		{
			get
			{
				return m_cameraByID;
			}
		}

		private int m_maxCameraCount;

		public int MaxCameraCount
		{
			get { return m_maxCameraCount; }
			set { m_maxCameraCount = value; }
		}

		public CameraItemCollection()
		{
		}

		/// <summary>
		/// Each camera is copied through the CameraItem copy constructor, so the new collection has
		/// its own item objects.
		/// </summary>
		public CameraItemCollection(CameraItemCollection copy)
		{
			foreach (KeyValuePair<UInt16,CameraItem> cameraIt in copy.CameraByID)
			{
				m_cameraByID.Add(cameraIt.Key, new CameraItem(cameraIt.Value));
			}

			m_maxCameraCount = copy.MaxCameraCount;
		}

		public CameraItem Get(UInt16 id)
		{
			CameraItem camera = null;

			if (m_cameraByID.TryGetValue(id, out camera))
			{
				return camera;
			}

			return null;
		}

		/// <summary>
		/// Clears all cameras, then reads descriptors numbered 1, 2, 3 and so on, stopping at the
		/// first number that is not set. It returns true if at least one description gave a nonzero
		/// result, which includes deletions.
		/// </summary>
		public bool updateCameras(Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue value)
		{
			m_cameraByID.Clear();
			int okCount = 0;

			for (UInt16 i = 1; value.IsNumDescrSet(i); ++i)
			{
				byte[] cameraDescription = value.GetByteArray(i);

				if (cameraDescription != null)
				{
					if (updateCamera(cameraDescription) != 0)
					{
						++okCount;
					}
				}
			}

			return okCount > 0;
		}

		/// <summary>
		/// The fixed 44-byte header holds the ID in bytes 0-1, the code in byte 3, the active flag
		/// in byte 4, the connection in byte 6, the manufacturer in bytes 8-11 and a 32-byte device
		/// type from byte 12. Chunks follow. A return of 0 means the payload was ignored.
		/// </summary>
		public UInt16 updateCamera(byte[] payload)
		{
			int len = payload.Length;

			//! Minimal length is 44
			if (len < 44)
			{
				return 0;
			}

			UInt16 cameraID = ConvertArray.ToUInt16(payload, 0);
			byte code = payload[3];

			// Code 1 is a deletion: the camera is removed and its ID returned, so updateCameras
			// counts it as handled.
			if (code == 1)
			{
				m_cameraByID.Remove(cameraID);
				return cameraID;                    
			}

			byte active = payload[4];

			if (active == 0)
			{
				return 0;
			}

			CameraItem.ProtocolEnum protocol = (CameraItem.ProtocolEnum) payload[4];
			CameraItem.ConnectionEnum connection = (CameraItem.ConnectionEnum) payload[6];
			CameraItem.ManufacturerEnum manufacturer = (CameraItem.ManufacturerEnum) ConvertArray.ToUInt32(payload, 8);
			string deviceType = ConvertArray.ToString(payload, 12, 32);

			UInt16 n = 44;
			Url url = new Url();
			string profileToken = "";
			string stream = "";
			CameraItem.OptionalTypeEnum profileType = CameraItem.OptionalTypeEnum.CameraToken;

			//! The encapsulated chunks
			UInt16 line = 0;

			// Each chunk has a 2-byte type, a 2-byte length and its data. The loop runs while more
			// than five bytes remain after n. For example, with a 60-byte payload and a URL chunk
			// of length 10 at 44, itemEnd is 58, the URL is read from 48, n becomes 58, and 62 <
			// 59 ends the loop.
			while (n+ 4 < payload.Length - 1)
			{
				CameraItem.OptionalTypeEnum type = (CameraItem.OptionalTypeEnum) ConvertArray.ToUInt16(payload, n);
				UInt16 itemLen = ConvertArray.ToUInt16(payload, n+2);
				int itemEnd = n + 4 + itemLen;

				// A chunk that would run past the payload stops parsing but keeps the fields read
				// so far. The UInt16 limit keeps n, a UInt16, from wrapping when it is advanced.
				if (itemEnd > payload.Length || itemEnd > UInt16.MaxValue)
				{
					break;
				}

				// n now points at the chunk data; the itemLen added at the end of the loop moves
				// it on to the next chunk header.
				n+=4;


				switch (type)
				{
					case CameraItem.OptionalTypeEnum.URL:
					{
						url.URL = ConvertArray.ToString(payload, n, itemLen);
					}
					break;

					// Both token kinds share one slot, so the last token chunk seen sets both the
					// type and the value.
					case CameraItem.OptionalTypeEnum.CameraToken:
					case CameraItem.OptionalTypeEnum.ProfileToken:
					{
						profileType = type;
						profileToken = ConvertArray.ToString(payload, n, itemLen);
					}
					break;

					case CameraItem.OptionalTypeEnum.Stream:
					{
						// The stream chunk holds a 2-byte video input line followed by a one-byte
						// stream number, which is stored as decimal text.
						if (n + 2 < payload.Length)
						{
							line = ConvertArray.ToUInt16(payload, n);
							byte streamNumber = payload[n+2];
							stream = Convert.ToString(streamNumber);
						}
					}
					break;
				}

				n += itemLen;
			}

			CameraItem camera = new CameraItem(cameraID, "", url, line, profileType, stream, profileToken, "", deviceType, deviceType, protocol, connection, null);
			// Looks up a known device by the URL's ID so that the GUI type name and device
			// reference can be attached. When no device matches, the raw type is shown instead.
			IDevice device = DeviceManager.GetDeviceByUrlID(camera.Url.ID);

			if (device != null)
			{
				camera.DeviceTypeGUI = device.TypeInfo.Name;
				camera.Device = device;
			}
			else
			{
				camera.DeviceTypeGUI = camera.DeviceType;
			}

			// The indexer replaces any camera that already has this ID rather than throwing, as
			// Add would.
			m_cameraByID[camera.ID] = camera;
			return cameraID;
		}

		/// <summary>
		/// Names are looked up by camera ID. A null result leaves the current name in place, and
		/// IDs in the value with no camera are never visited.
		/// </summary>
		public void updateCameraNames(Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue value)
		{
			foreach (KeyValuePair<UInt16, CameraItem> cameraIt in m_cameraByID)
			{
				string name = value.GetString(cameraIt.Key);

				if (name != null)
				{
					cameraIt.Value.CameraName = name;
				}
			}
		}

		/// <summary>
		/// Renumbers cameras to 1..N in ascending order of their old IDs; for example, 3, 7 and 12
		/// become 1, 2 and 3. The same CameraItem objects are changed in place, so any other holder
		/// of them sees the new IDs.
		/// </summary>
		public void ArrangeCameraIDs()
		{
			Dictionary<UInt16, CameraItem> cameraByID = new Dictionary<UInt16,CameraItem>();
			List<UInt16> idList = new List<UInt16>();

			foreach (UInt16 idIt in m_cameraByID.Keys)
			{
				try
				{
					idList.Add(idIt);
				}
				catch { }
			}

			// Sorting here is what keeps the cameras in their old relative order after
			// renumbering.
			idList.Sort();

			//! Save each camera to by-id-dictionary with ordering number as identitier
			UInt16 newId = 1;
			foreach (UInt16 idIt in idList)
			{
				CameraItem camera = null;

				if (m_cameraByID.TryGetValue(idIt, out camera))
				{
					camera.ID = newId;
					cameraByID.Add(camera.ID, camera);
					newId++;
				}
			}
			
			//! Save sorted dictionary to member variable
			m_cameraByID.Clear();

			// Copying back into the existing dictionary keeps the object that CameraByID returns
			// the same, while its contents change.
			foreach (KeyValuePair<UInt16, CameraItem> camItem in cameraByID)
			{
				m_cameraByID.Add(camItem.Key, camItem.Value);
			}

			cameraByID.Clear();
		}
	}
}

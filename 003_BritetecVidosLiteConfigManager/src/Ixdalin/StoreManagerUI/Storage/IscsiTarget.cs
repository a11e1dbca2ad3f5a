/*
 * Adapts one iSCSI target to the ISubDevice contract by forwarding nearly every device property
 * and web-facing call to its parent IscsiDevice. When constructed without a parent, Device falls
 * back to one shared static IscsiDevice, so the forwarding members still have an object to call.
 * Only the target ID, numeric ID, shutdown flag and virtual-line flag are held locally.
 * SendPropertyChangedEvent is the one place where the two change events are raised.
 */
using System;
using System.Net.WebSockets;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using DBControls = Britetec.VidosLite.ConfigManager.DBControls;
using IDevice = Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice;

namespace Ixdalin.StoreManagerUI.Storage
{
	public class IscsiTarget : ISubDevice
	{
		/// <summary>
		/// Exposed both directly and through Name; TargetNode assigns it right after construction.
		/// </summary>
		public string TargetId;

		private IscsiDevice m_device = null;

		private int m_id = 0;

		private bool m_shutdown = false;

		public event Action<IDeviceBase, DBControls.DBProperty[]> propertiesChanged;
		public event Action<IDeviceBase, DBControls.DBProperty> propertyChanged;

		public IscsiTarget(IscsiDevice parent, int id)
		{
			m_device = parent;
			m_id = id;
		}


		public IDevice Device
		{
			get
			{
				// TargetNode's parentless constructor passes null and ends up here; every
				// parentless target shares m_emptyDevice.
				if (m_device == null)
				{
					return m_emptyDevice;
				}
				return m_device;
			}
		}

		public int IconID
		{
			get
			{
				return -1;
			}
		}

		public int ID
		{
			get
			{
				return m_id;
			}
		}

		public string Name
		{
			get
			{
				return TargetId;
			}
			set
			{
				TargetId = value;
			}
		}

		public bool Shutdown
		{
			get
			{
				return m_shutdown;
			}

			set
			{
				m_shutdown = value;
			}
		}

		public Url URL
		{
			get
			{
				return Device.URL;
			}
		}

		public string TypeStringOEM => Device.TypeStringOEM;

		public string CTN
		{
			get
			{
				return Device.CTN;
			}

			// Writes through to the device, not to the target, as do the MacAddress and SWVersion
			// setters.
			set
			{
				Device.CTN = value;
			}
		}

		public string MacAddress
		{
			get
			{
				return Device.MacAddress;
			}

			set
			{
				Device.MacAddress = value;
			}
		}

		public string SWVersion
		{
			get
			{
				return Device.SWVersion;
			}

			set
			{
				Device.SWVersion = value;
			}
		}

		public string HWVersion
		{
			get
			{
				return Device.HWVersion;
			}
		}

		public bool StatusAvailable => Device.StatusAvailable;

		/// <summary>
		/// Static, so it is created once for the class and reused by every target that has no
		/// parent.
		/// </summary>
		private static IscsiDevice m_emptyDevice = new IscsiDevice(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Isa422, ISCSIDeviceType.Other, "0.0.0.0",  new Url("0.0.0.0"));

		public bool VirtualLine { get; set; }

		public void Dispose()
		{
		}

		public void SendPropertyChangedEvent(params DBControls.DBProperty[] properties)
		{
			// While Shutdown is set, neither event fires.
			if (m_shutdown)
			{
				return;
			}
			// Subscribers of propertyChanged get one call per property, in array order, before
			// propertiesChanged receives the whole array once.
			foreach (DBControls.DBProperty prop in properties)
			{
				propertyChanged?.Invoke(this, prop);
			}
			propertiesChanged?.Invoke(this, properties);
		}

		public void SetUrl(IUrl url)
		{
			Device.SetUrl(url);
		}

		public T GetDeviceValue<T>(ushort tagCode, ushort numDescr)
		{
			// Returns default(T) for every tag, such as 0 for numbers or null for references,
			// without asking the device.
			return default(T);
		}
	

		// The web API reaches a target through the device it belongs to, as it reaches a camera.
		public string UuidHashBase => Device.UuidHashBase;

		/// <summary>
		/// Each async member below returns the device's task unchanged; for a parentless target,
		/// the shared fallback device answers.
		/// </summary>
		public System.Threading.Tasks.Task<byte[]> GetSnapshot(int line, string size, System.Threading.CancellationToken cancellationToken)
		{
			return Device.GetSnapshot(line, size, cancellationToken);
		}

		public System.Threading.Tasks.Task<System.Drawing.Image> GetDeviceImage(System.Threading.CancellationToken cancellationToken)
		{
			return Device.GetDeviceImage(cancellationToken);
		}

		public System.Threading.Tasks.Task<byte[]> DoRcppRequest(uint opcode, int numericDescriptor, System.IO.Stream body, System.Threading.CancellationToken cancellationToken)
		{
			return Device.DoRcppRequest(opcode, numericDescriptor, body, cancellationToken);
		}

		public System.Threading.Tasks.Task<IDisposable> Stream(int line, Action<byte[]> receiveFrame, System.Threading.CancellationToken cancellationToken)
		{
			return Device.Stream(line, receiveFrame, cancellationToken);
		}

		public System.Threading.Tasks.Task<WebSocket> GetRtspWebSocket(int line, System.Threading.CancellationToken cancellationToken)
		{
			return Device.GetRtspWebSocket(line, cancellationToken);
		}
	}
}

/*
 * Sets a device's recording management mode and mirrors it into the server configuration
 * databases. SetMode stores the requested mode and reads the current mode from the device
 * asynchronously. OnResponse routes each reply to an error, read or write handler. If the stored
 * mode already matches, only the databases are written. Otherwise the mode is written to the
 * device and the databases follow once the write is confirmed. m_mode and m_modeStored are shared
 * across these callbacks, so a second SetMode before the first finishes overwrites m_mode.
 */
using System.Collections.Generic;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{

	public class RecManagerMode
	{
		IDevice m_device;
		StorageList.ManagementMode m_mode;
		StorageList.ManagementMode m_modeStored;

		public RecManagerMode(IDevice device)
		{
			m_device = device;
		}

		/// <summary>
		/// Returns true only when the read was started; false means the device family or version
		/// check failed and nothing is read or written.
		/// </summary>
		public bool SetMode(StorageList.ManagementMode setTo)
		{
			m_mode = setTo;
			// execute always, device sets specific defaults
			if(RcppUtil.IsDeviceFamily(m_device, VersionTools.DeviceFamilyType.VIPX, ">=", 0x00000400))
			{
				ConnectEvents();
				// first we read the rec profile to check if write operation is really needed
				ValueOptions vo = new ValueOptions(new Device.ValueResponseEvent(OnResponse), null);
				m_device.ReadDeviceValue(RecordingManager.RTP_RMNG_MODE_READ, 0, vo);
				
				return true;
			}
			return false;
		}

		/// <summary>
		/// Updates every server config that is not a backup server, addressing the device by its ID
		/// in that config; the mode is stored as its byte number, e.g. mode 2 becomes "2".
		/// </summary>
		public static void WriteRecMgntModeDb(IDevice device, StorageList.ManagementMode mode)
		{
			List<GenericContainer2<ISystemConfig, SCDevice>> inflList = SystemConfigCollection.GetSystemConfigAndSCDevice(device.URL.ID);
			
			foreach (GenericContainer2<ISystemConfig, SCDevice> item in inflList)
			{
				ISystemConfig sc = item.Value1;
				if (sc.Type == SCDBType.Server && !sc.IsBackupServer)
				{
					sc.SetValue("/system/devices/device[@id='" + item.Value2.ID + "']/recmanagement", ((byte)mode).ToString()); 
				}
			}
		}

		#region private methods

		private void ConnectEvents()
		{
		
		}
		private void DisconnectEvents()
		{

		}
		private void OnResponse(string id, object val, ValueOptions vo)
		{
			if(vo.Error)
			{
				OnDeviceValueRWError(id, val, vo);
				return;
			}

			if(!vo.IsReadOperation)
			{
				OnDeviceValueWritten(vo.Device, id, vo);
			}
			else 
			{
				OnDeviceValueReceived(id, val, vo);
			}
		}
		private void OnDeviceValueReceived(string id, object val, ValueOptions vo)
		{
			if(RcppUtil.IsEqualTag(id, RecordingManager.RTP_RMNG_MODE_READ))
			{
				m_modeStored = (StorageList.ManagementMode)val;
				if(m_modeStored == m_mode)
				{
					DisconnectEvents();
					// always write fDb if rec recProfile is already set correctly //! this is an hwDb value
					WriteRecMgntModeDb(m_device, m_modeStored);
				}
				else
				{
					// The write reply returns through OnResponse with IsReadOperation false and
					// reaches OnDeviceValueWritten.
					m_device.WriteDeviceValue(RecordingManager.RTP_RMNG_MODE_WRITE, 0, m_mode, new ValueOptions(new Device.ValueResponseEvent(OnResponse), null));
				}
			}
		}
		/// <summary>
		/// The databases receive m_modeStored. After a failed read that is the value from an
		/// earlier read, or the default on a fresh instance. After a failed write it is the mode
		/// just read from the device.
		/// </summary>
		private void OnDeviceValueRWError(string id, object val, ValueOptions vo)
		{ 
			if(RcppUtil.IsEqualTag(id, RecordingManager.RTP_RMNG_MODE_READ) || RcppUtil.IsEqualTag(id, RecordingManager.RTP_RMNG_MODE_WRITE))
			{
				DisconnectEvents();
				WriteRecMgntModeDb(m_device, m_modeStored);
			}
		}
		private void OnDeviceValueWritten(IDevice source, string id, ValueOptions vo)
		{
			if(RcppUtil.IsEqualTag(id, RecordingManager.RTP_RMNG_MODE_WRITE ))
			{
				DisconnectEvents();
				// force fDb if rec recProfile is already set correctly //! this is an hwDb value
				WriteRecMgntModeDb(m_device, m_mode);
			}

		}
		#endregion
	}
}

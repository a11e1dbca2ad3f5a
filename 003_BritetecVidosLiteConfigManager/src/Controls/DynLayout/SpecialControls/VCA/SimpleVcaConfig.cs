/*
 * Wraps an SDK VCA configuration control for one camera and reports progress through StateChanged.
 * Initialize asynchronously reads the camera's VIPROC line, moving from InitializeStart to
 * InitializeStop or InitializeFailed. AttachPlugin then creates the inner control for that id,
 * moving from ConfigStart to ConfigStop or ConfigFailed. Most members forward to the inner control
 * and do nothing, or return defaults, while none is attached. Uninitialize disconnects and
 * disposes the control.
 */
using System;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Ixdalin.VideoSDK.Live;
using Ixdalin.VideoSDK.GCALib;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Windows.Forms;


namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
	class SimpleVcaConfig : Ixdalin.VideoSDK.Live.VcaConfig, IVcaConfig, _IVcaConfigEvents_Event
	{
		/// <summary>
		/// Set by the VIPROC reply in OnResponse, or by a successful AttachPlugin.
		/// </summary>
		uint m_viprocId = 0;
		VcaDisplayModes m_displayMode = VcaDisplayModes.modeNone;
		VcaConfig m_config = null;
		VcaConfigStates m_state;
		Camera m_camera = null;
		Control m_parent;

		public event _IVcaConfigEvents_StateChangedEventHandler StateChanged;

		public Control DisplayControl
		{
			// Null until AttachPlugin succeeds, and null again after Uninitialize.
			get { return m_config; }
		}
		public Camera Camera
		{
			get
			{
				return m_camera;
			}
			set
			{
				m_camera = value;
			}
		}

		public uint ViprocId
		{
			get { return m_viprocId; }
		}

		public VcaDisplayModes DisplayMode
		{
			get { return m_displayMode; }
			set
			{
				// The mode is stored even with no control attached, so AttachPlugin applies it
				// later.
				m_displayMode = value;
				if (m_config != null)
					m_config.DisplayMode = m_displayMode;
			}
		}

		public Ixdalin.VideoSDK.VcaConfigData Configuration
		{
			get
			{
				// Returns a new data object on every call; it is empty when no control is attached
				// and otherwise takes the inner control's buffer.
				Ixdalin.VideoSDK.VcaConfigData retVal = new Ixdalin.VideoSDK.VcaConfigDataClass();
				if (m_config != null)
					retVal.Buffer = m_config.Configuration.Buffer;
				return retVal;
			}
			set
			{
				if (m_config != null)
					m_config.Configuration = value;
			}
		}

		public VcaConfigStates State
		{
			get { return m_state; }
			// Unlike ChangeState, this setter does not raise StateChanged.
			set
			{
				m_state = value;
			}
		}

		void ChangeState(VcaConfigStates state)
		{
			m_state = state;
			if (StateChanged != null)
				StateChanged(this, state);
		}

		public void AttachPlugin(uint viprocId, uint pluginID, uint mode, string lang)
		{
			ChangeState(VcaConfigStates.stateConfigStart);
			// mode is cast to DetectorModes. On failure, m_viprocId keeps its previous value.
			m_config = VcaConfig.CreateVcaConfig(viprocId, pluginID, lang);
			if (m_config != null)
			{
				m_viprocId = viprocId;
				m_config.DetectorMode = (VcaConfig.DetectorModes)mode;
				m_config.DisplayMode = m_displayMode;
				ChangeState(VcaConfigStates.stateConfigStop);
				return;
			}
			ChangeState(VcaConfigStates.stateConfigFailed);
		}

		public bool BackgroundImageSet
		{
			get { return m_config != null && m_config.BackgroundImage != null; }
		}
		public Image BackgroundImage
		{
			set
			{
				if (m_config != null)
				{
					Image im = m_config.BackgroundImage;
					try
					{
						m_config.BackgroundImage = value;
					}
					catch (Exception)
					{
					}
					finally
					{
						// The previous image is disposed even when the assignment throws.
						if (im != null)
							im.Dispose();
					}
				}
			}
		}
		public void UploadConfiguration()
		{
			return;
		}
		public void DownloadConfiguration()
		{
			return;
		}
		public void SetConfigTags(Ixdalin.VideoSDK.VcaConfigData pConfigTag)
		{
			return;
		}


		public void Initialize()
		{
			ChangeState(VcaConfigStates.stateInitializeStart);
			// A null camera fails synchronously; otherwise the result arrives later in OnResponse.
			m_displayMode = VcaDisplayModes.modeNone;

			// Read the VIPROC line number from the MPG
			if (m_camera == null)
			{
				ChangeState(VcaConfigStates.stateInitializeFailed);
				return;
			}
			m_camera.Device.ReadDeviceValue(Britetec.RcpPlus.OpCode.CH_DP_VIPROC_LINE, (UInt16)m_camera.ID, new ValueOptions(m_parent, OnResponse, null));
		}
		private void OnResponse(string id, object val, ValueOptions vo)
		{
			if (vo.Error)
			{
				ChangeState(VcaConfigStates.stateInitializeFailed);
				return;
			}

			m_viprocId = Convert.ToUInt32(val);
			ChangeState(VcaConfigStates.stateInitializeStop);
		}





		public string GetOption(string Option)
		{
			// Exceptions from the control are swallowed, and "" is returned when there is no
			// control or the call throws.
			try { if (m_config != null) return m_config.GetOption(Option); }
			catch (Exception) { }
			return "";
		}
		public void SetOption(string Option, string Value)
		{
			try { if (m_config != null) m_config.SetOption(Option, Value); }
			catch (Exception) { }
		}
		public void Uninitialize()
		{
			// The state is reset before teardown, and AttachPlugin must run again to get a new
			// control.
			ChangeState(VcaConfigStates.stateNone);
			if (m_config != null)
				m_config.Disconnect();
			if (m_config != null)
				m_config.Dispose();
			m_config = null;
		}
		public void PushMetadata(byte[] rtppacket)
		{
			if (m_config != null)
				m_config.PushMetadata(rtppacket);
		}

		/// <summary>
		/// No control is created here; Initialize and AttachPlugin do that.
		/// </summary>
		public SimpleVcaConfig(Control parent, Camera cam)
		{
			m_parent = parent;
			m_camera = cam;
		}
	}
}

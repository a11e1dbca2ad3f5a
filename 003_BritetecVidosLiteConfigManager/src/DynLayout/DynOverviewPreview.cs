/*
 * Provides a snapshot-view control for the web layout that has no Windows Forms control behind it
 * and holds only plain settings and a refresh flag, plus a small holder of live-video options. The
 * parent dynamic control is handed in through ParentDynControl. Connect then re-enables refreshing
 * and asks that parent to send its value-received event, while Freeze(true) and Disconnect only
 * clear the flag. CustomVideoSize derives the stored width and height from the IsHD aspect ratio,
 * so IsHD must be set before it is called. LiveVideoConfig is a plain field bag whose defaults
 * turn on VCA config support, the context menu and a fixed set of VCA drawing modes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Ixdalin.VideoSDK.AxCameoLib;
using Ixdalin.VideoSDK.CameoLib;
using Ixdalin.VideoSDK.Live;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.HttpServer.Exceptions;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebDynSnapshotViewControl : IDynSnapshotViewControl
    {
        private IDynControl m_parent;
        private bool m_isHD;
        private int m_width;
        private int m_height;
        /// <summary>
        /// Starts true; Connect sets it, and Disconnect clears it, including when Disconnect is
        /// reached through Freeze(true).
        /// </summary>
        private bool m_refresh = true;
        /// <summary>
        /// Stays -1 until the Stream setter assigns a value.
        /// </summary>
        private int m_stream = -1;
        private string m_jpegSize = "M";
        private bool m_showMenu = true;
        private bool m_autoconnect = true;

        public WebDynSnapshotViewControl()
        {
        }

        public event Controls.LiveVideo.VideoStatusChanged videoStatusChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        public System.Windows.Forms.Control Control
        {
            get { return null; }
        }

        public string JpegSize
        {
            set
            {
                m_jpegSize = value;
            }
        }

        public bool ShowMenu
        {
            set
            {
                m_showMenu = value;
            }
        }

        public IDynControl ParentDynControl
        {
            set
            {
                m_parent = value;
            }
        }

        public bool IsHD
        {
            get
            {
                return m_isHD;
            }
            set
            {
                m_isHD = value;
            }
        }

        public int Stream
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

        public byte[] VCAConfig
        {
            get { return null; }
        }

        public RcppTools.Url Url
        {
            get { return null; }
            set { }
        }

        public Controls.ILiveVideo LiveVideo
        {
            get { return null; }
        }

        public bool TimeLine { get; set; }

        public bool Playback { get; set; }

        public bool Recording { get; set; }

        public bool Export { get; set; }

        public bool Delete { get; set; }

        public bool PtzButton
        {
            set { }
        }

        public bool StreamSelector
        {
            set { }
        }

        public TimeLineControl TimeLineControl
        {
            get { return null; }
        }

        public bool Autoconnect
        {
            get
            {
                return m_autoconnect;
            }
            set
            {
                m_autoconnect = value;
            }
        }

        public Controls.ConfigHelper Vca
        {
            get { return null; }
        }

        public Utility.OverlaySchema OverlaySchema { get; set; }

        public float RotateImageAngle { get; set; }

        public int MaxWidth { get; set; }

        public int MaxHeight { get; set; }

        public int HeightOffset { get; set; }

        public bool VideoButtonsEnabled { get; set; }

        public int RefreshInterval { get; set; } = -1;

        /// <summary>
        /// The width is applied first. A positive w sets the width and derives the height as 16:9
        /// for HD or 4:3 otherwise. A positive h then replaces both only if it is smaller than that
        /// height, so the result fits both limits. Example: non-HD with w=640 and h=360 first gives
        /// 640x480; since 360 &lt; 480 the size becomes 480x360. HD with w=1280 and h=0 gives
        /// 1280x720.
        /// </summary>
        public void CustomVideoSize(int w, int h)
        {
            if (w > 0)
            {
                m_width = w;
                m_height = m_isHD ? w * 9 / 16 : w * 3 / 4;
            }
            // Integer division truncates, so HD with w=100 gives 900/16 = 56. When w is not
            // positive, m_height keeps its previous value, which is 0 on a fresh control, so h is
            // then ignored.
            if (h > 0 && h < m_height)
            {
                m_height = h;
                m_width = m_isHD ? h * 16 / 9 : h * 4 / 3;
            }
        }

        public Resources.Devices.IDevice GetDevice()
        {
            return null;
        }

        /// <summary>
        /// Freezing only stops refreshing. Unfreezing does nothing here, so refreshing resumes only
        /// through a later Connect.
        /// </summary>
        public void Freeze(bool on)
        {
            if (on)
            {
                Disconnect();
            }
        }

        public void Cleanup()
        {
        }

        public void Initialize(MonitorEncoder encoder, IDynControl parent, bool withContextMenu = true)
        {
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Does nothing without a parent or while the parent is frozen; otherwise refreshing is
        /// re-enabled and the parent raises its value-received event.
        /// </summary>
        public void Connect()
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }
            m_refresh = true;
            m_parent.SendEventValueReceived();
        }

        public void Disconnect()
        {
            m_refresh = false;
        }

        public void SetValue(string id, object val, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo = null)
        {
        }

        public void SetXML(XmlNode xmlNode)
        {
            throw new ConfigServiceException(ConfigServiceException.ExceptionType.MethodNotYetImplemented);
        }

        public void GetXML(XmlWriter xmlWriter)
        {
            throw new ConfigServiceException(ConfigServiceException.ExceptionType.MethodNotYetImplemented);
        }

        public void ConfigureVideoButtons()
        {
        }

        public void Hide()
        {
        }
    }

    /// <summary>
    /// Holds live-video options as public fields; OverlayMode, ByteConfig and PluginID keep their
    /// type defaults until callers set them.
    /// </summary>
    public class LiveVideoConfig
    {
        public OverlayModeEnum OverlayMode;
        public byte[] ByteConfig;
        public bool SupportVcaConfig = true;
        public VcaConfig.DetectorModes DetectorModes = VcaConfig.DetectorModes.Default;
        /// <summary>
        /// The default display modes are a bitwise OR of drawing flags, so a single mode can be
        /// dropped with &amp; ~flag without rebuilding the set.
        /// </summary>
        public Ixdalin.VideoSDK.Live.VcaDisplayModes VcaDisplayModes = Ixdalin.VideoSDK.Live.VcaDisplayModes.GraphicsDrw3D |
            Ixdalin.VideoSDK.Live.VcaDisplayModes.MetadataDraw |
            Ixdalin.VideoSDK.Live.VcaDisplayModes.FormAnalysisDraw |
            Ixdalin.VideoSDK.Live.VcaDisplayModes.MaitreAnalysisDraw |
            Ixdalin.VideoSDK.Live.VcaDisplayModes.MaitreAnalysis3DDraw |
            Ixdalin.VideoSDK.Live.VcaDisplayModes.CrowdAnalysisDraw |
            Ixdalin.VideoSDK.Live.VcaDisplayModes.HeatMapDraw |
            Ixdalin.VideoSDK.Live.VcaDisplayModes.ObjectPathDraw;

        public bool ContextMenuEnabled = true;
        public UInt32 PluginID;
        /// <summary>
        /// Created empty with each instance, so callers can add entries without a null check.
        /// </summary>
        public Dictionary<string, string> Options = new Dictionary<string, string>();

    }
}

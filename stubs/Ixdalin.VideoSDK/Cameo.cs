// Stand-in for the video SDK's renderer: the Cameo type library (namespace Ixdalin.VideoSDK.CameoLib) and its ActiveX wrapper AxCameo (Ixdalin.VideoSDK.AxCameoLib), showing an empty video area.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Ixdalin.VideoSDK.CameoLib;
using Ixdalin.VideoSDK.Live;

namespace Ixdalin.VideoSDK.CameoLib
{
    public enum VideoStatusEnum
    {
        Started,
        Connected,
        Running,
        Restart,
        LiveVideo,
        DisplayingFirstPicture,
        VideoResolutionChanged,
        VideoStreamStopped,
        ViewTypeChanged
    }

    public enum OverlayModeEnum
    {
        OverlayNone = 0,
        OverlayCamera = 1
    }

    public enum MouseEventEnum
    {
        LeftClick,
        RightClick,
        DoubleClick
    }

    public enum ViewEnum
    {
        Normal,
        Dewarping
    }

    public enum ImageFormatEnum
    {
        Automatic,
        Bmp,
        Jpeg
    }

    public class DewarpingConfig
    {
        public bool Enabled { get; set; }
    }

    public class CameoView
    {
        public ViewEnum Type { get; set; }
        public DewarpingConfig Dewarping { get; } = new DewarpingConfig();
    }

    public class CameoInformation
    {
        /// <summary>Time of the picture shown; null while no picture is shown.</summary>
        public DateTime? Time { get; internal set; }
    }
}

namespace Ixdalin.VideoSDK.AxCameoLib
{
    public class _ICameoEvents_VideoStatusEvent
    {
        public VideoStatusEnum status;
        public object param1;
        public object param2;

        public _ICameoEvents_VideoStatusEvent(VideoStatusEnum status, object param1, object param2)
        {
            this.status = status;
            this.param1 = param1;
            this.param2 = param2;
        }
    }

    public class _ICameoEvents_MouseActionEvent
    {
        public MouseEventEnum evt;
        public int x;
        public int y;

        public _ICameoEvents_MouseActionEvent(MouseEventEnum evt, int x, int y)
        {
            this.evt = evt;
            this.x = x;
            this.y = y;
        }
    }

    public delegate void _ICameoEvents_VideoStatusEventHandler(object sender, _ICameoEvents_VideoStatusEvent e);
    public delegate void _ICameoEvents_MouseActionEventHandler(object sender, _ICameoEvents_MouseActionEvent e);

    /// <summary>
    /// The video renderer control. The stand-in decodes nothing: it shows an empty (black) video area,
    /// reports the mouse actions on it and keeps the settings it is given. A stream set on it starts the
    /// renderer (VideoStatus Started); a capture writes the empty picture.
    /// </summary>
    public class AxCameo : Control, ISupportInitialize
    {
        public AxCameo()
        {
            BackColor = Color.Black;
            MouseClick += (s, e) => OnMouseAction(e.Button == MouseButtons.Right ? MouseEventEnum.RightClick : MouseEventEnum.LeftClick, e);
            MouseDoubleClick += (s, e) => OnMouseAction(MouseEventEnum.DoubleClick, e);
        }

        public event _ICameoEvents_VideoStatusEventHandler VideoStatus;
        public event _ICameoEvents_MouseActionEventHandler MouseAction;

        public VcaConfig VcaConfig { get; } = new VcaConfig();
        public CameoView View { get; } = new CameoView();
        public CameoInformation CameoInformation { get; } = new CameoInformation();
        public OverlayModeEnum OverlayMode { get; set; }
        public ImageFormatEnum CaptureFormat { get; set; }
        public bool EnableInWinPTZ { get; set; }
        public short VideoResolutionWidth { get; private set; }
        public short VideoResolutionHeight { get; private set; }

        public void SetVideoStream(DataStream stream)
        {
            if (stream != null)
                VideoStatus?.Invoke(this, new _ICameoEvents_VideoStatusEvent(VideoStatusEnum.Started, null, null));
            else
                VideoStatus?.Invoke(this, new _ICameoEvents_VideoStatusEvent(VideoStatusEnum.VideoStreamStopped, null, null));
        }

        /// <summary>Nothing moves in the empty area, so freezing it changes nothing.</summary>
        public void FreezeFrame(bool freeze, bool withVca)
        {
        }

        public bool CaptureSingleFrame(string path)
        {
            using (var bitmap = new Bitmap(Math.Max(1, Width), Math.Max(1, Height)))
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(BackColor);
                bitmap.Save(path);
            }
            return true;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        private void OnMouseAction(MouseEventEnum evt, MouseEventArgs e)
        {
            MouseAction?.Invoke(this, new _ICameoEvents_MouseActionEvent(evt, e.X, e.Y));
        }
    }
}

namespace Ixdalin.VideoSDK.AudioLib
{
    /// <summary>Plays the audio of the streams added to it; the stand-in's streams carry no audio.</summary>
    public class AudioReceiver
    {
        private readonly System.Collections.Generic.List<DataStream> m_streams = new System.Collections.Generic.List<DataStream>();

        public void AddStream(DataStream stream)
        {
            m_streams.Add(stream);
        }

        public void RemoveStream(DataStream stream)
        {
            m_streams.Remove(stream);
        }

        private object m_url;
        private int m_line;
        private bool m_connected;

        /// <summary>Receives the audio line of the device at url (the program passes its own URL object); the stand-in only keeps them.</summary>
        public void Connect(object url, int line)
        {
            m_url = url;
            m_line = line;
            Connect();
        }

        /// <summary>Connects again to the last device and line given.</summary>
        public void Connect()
        {
            m_connected = m_url != null;
        }

        public void Disconnect()
        {
            m_connected = false;
        }

        public void Dispose()
        {
            Disconnect();
            m_streams.Clear();
        }
    }
}

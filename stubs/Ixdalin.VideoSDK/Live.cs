// Stand-in for the video SDK's live-view layer (namespace Ixdalin.VideoSDK.Live): the VCA configurator control, camera control and media file writer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Ixdalin.VideoSDK.GCALib;

namespace Ixdalin.VideoSDK.Live
{
    public delegate void _IVcaConfigEvents_ConfigTagChangedEventHandler(byte[] data);

    /// <summary>
    /// The VCA configurator control of the renderer. The stand-in shows an empty area, keeps the options,
    /// modes and configuration buffer it is given and reports its state changes; it runs no analytics plugin.
    /// </summary>
    public class VcaConfig : UserControl
    {
        [Flags]
        public enum DetectorModes
        {
            Default = 0,
            Alarm = 1 << 0,
            Tamper = 1 << 1,
            KIND_OF_CAMERA_TAMPERING = Tamper,
            SodMode = 1 << 2,
            BestShotIndication = 1 << 3,
            GeoObject = 1 << 4,
            TargetLimits = 1 << 5,
            VcaOnly = 1 << 6,
            britetecForwardImage = 1 << 7
        }

        public enum PluginGroup
        {
            PLUGIN_SIMPLE_OBJECT_DETECTION = 4
        }

        public enum PluginTag
        {
            TAG_PLUGIN_PROFILE_NAME_GRP = 0x0F00
        }

        public enum Tags
        {
            TAG_CMN_DATA = 0x0001
        }

        public enum StreamMode
        {
            LIVE,
            PLAYBACK
        }

        private readonly Dictionary<string, string> m_options = new Dictionary<string, string>();

        public VcaConfig()
        {
            BackColor = Color.Black;
        }

        public event _IVcaConfigEvents_StateChangedEventHandler StateChanged;
        public event _IVcaConfigEvents_ConfigTagChangedEventHandler ConfigTagChanged;

        public uint ViprocId { get; private set; }
        public uint PluginId { get; private set; }
        public VcaDisplayModes DisplayMode { get; set; }
        public DetectorModes DetectorMode { get; set; }
        public VcaConfigData Configuration { get; set; } = new VcaConfigDataClass();

        public static VcaConfig CreateVcaConfig(uint viprocId, uint pluginId, string lang)
        {
            var config = new VcaConfig { ViprocId = viprocId, PluginId = pluginId };
            config.SetOption("lang", lang);
            return config;
        }

        public void AttachPlugin(uint viprocId, uint pluginId, uint mode, string lang)
        {
            ViprocId = viprocId;
            PluginId = pluginId;
            DetectorMode = (DetectorModes)mode;
            SetOption("lang", lang);
            OnStateChanged(VcaConfigStates.Attached);
        }

        public string GetOption(string option)
        {
            return m_options.TryGetValue(option, out var value) ? value : "";
        }

        public void SetOption(string option, string value)
        {
            m_options[option] = value;
        }

        public void PushMetadata(byte[] rtpPacket)
        {
        }

        /// <summary>No plugin is attached after initialization; AttachPlugin attaches one.</summary>
        public void Initialize()
        {
            OnStateChanged(VcaConfigStates.VcaNotAttached);
        }

        public void Disconnect()
        {
            OnStateChanged(VcaConfigStates.Disconnecting);
        }

        public void Uninitialize()
        {
            OnStateChanged(VcaConfigStates.Uninitialized);
        }

        protected void OnStateChanged(VcaConfigStates state)
        {
            StateChanged?.Invoke(this, state);
        }

        protected void OnConfigTagChanged(byte[] data)
        {
            ConfigTagChanged?.Invoke(data);
        }
    }

    /// <summary>Camera control (PTZ, focus, iris, presets) of one video input.</summary>
    public interface CameraController
    {
        bool IsControllable { get; }
        NameValuePairs Parameters { get; }
        AuxCommands AuxCommands { get; }
        IGCACollection ModelNames { get; }
        void PTZ(int panSpeed, int tiltSpeed, int zoomSpeed, PTZModeEnum Mode);
        void GotoPreset(int Preset);
        void SetPreset(int Preset);
        void Focus(int Speed);
        void Iris(int Speed);
    }

    /// <summary>The camera control of the stand-in's video input: it reports no controllable camera.</summary>
    public class CameraControllerClass : CameraController
    {
        public bool IsControllable => false;
        public NameValuePairs Parameters => null;
        public AuxCommands AuxCommands => null;
        public IGCACollection ModelNames => null;
        public void PTZ(int panSpeed, int tiltSpeed, int zoomSpeed, PTZModeEnum Mode) { }
        public void GotoPreset(int Preset) { }
        public void SetPreset(int Preset) { }
        public void Focus(int Speed) { }
        public void Iris(int Speed) { }
    }

    public interface AuxCommands
    {
    }

    public interface NameValuePair
    {
        string Name { get; }
        string Value { get; }
    }

    public interface NameValuePairs : IEnumerable
    {
        int Count { get; }
        NameValuePair this[object Index] { get; }
        void AddItem(NameValuePair pNameValuePair);
    }

    public enum MediaFileFormatEnum
    {
        MP4,
        MKV
    }

    public enum RecordingStoppedEnum
    {
        StreamFinished,
        ClientDisconnected,
        ConnectionLoss,
        DeviceStopped,
        RemovedNotStopped,
        RemovedTooManyFiles,
        RestartFailed,
        WriteError
    }

    public delegate void _IMediaFileWriterEvents_RecordingStoppedEventHandler(RecordingStoppedEnum Reason);

    /// <summary>Writes the streams of a device to a media file; the stand-in's streams carry no media.</summary>
    public delegate void _IMediaFileWriterEvents_NewFileCreatedEventHandler(string Filename);

    public class MediaFileWriter
    {
        public event _IMediaFileWriterEvents_RecordingStoppedEventHandler RecordingStopped;
        public event _IMediaFileWriterEvents_NewFileCreatedEventHandler NewFileCreated;

        private readonly System.Collections.Generic.List<Ixdalin.VideoSDK.DataStream> m_streams = new System.Collections.Generic.List<Ixdalin.VideoSDK.DataStream>();

        public void AddStream(Ixdalin.VideoSDK.DataStream stream)
        {
            m_streams.Add(stream);
        }

        /// <summary>Starts writing the added streams to fileName; with no media in the streams no file is written.</summary>
        public void StartRecording(string fileName, MediaFileFormatEnum format)
        {
        }

        public void StopRecording()
        {
            RecordingStopped?.Invoke(RecordingStoppedEnum.StreamFinished);
        }
    }
}

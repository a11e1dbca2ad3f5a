/*
 * Shows live video from one camera of a device in a non-blocking window that appears in the
 * taskbar. The constructor picks the camera for the requested video input, falling back to the
 * device's first camera, and connects the LiveVideo control with the chosen stream. When 1:1 view
 * is requested, a status handler resizes the window to the video resolution. Closing the form
 * unsubscribes that handler, closes any camera control opened by TemporaryPTZControl, then
 * disconnects and disposes the control.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Live video of one video input of a device, non-modal. With the 1:1 view the window takes
    /// the size of the video resolution once the stream reports it.
    /// </summary>
    public class LiveVideoDialog : Form
    {
        /// <summary> Stream (encoder) of the video input. </summary>
        public enum EncoderType
        {
            One = 1
        }

        private readonly LiveVideo m_liveVideo;
        private readonly bool m_1to1View;

        static string tr(string text) => Translator.Translate("LiveVideoDialog", text);

        public static string CameraControl => tr("Camera control...");

        public LiveVideoDialog(IDevice device, int videoInput, EncoderType encoder, bool _1to1View)
        {
            Device = device;
            m_1to1View = _1to1View;
            BackColor = ColorScheme.DialogBackgroundColor;
            ShowInTaskbar = true;
            Text = $"{device.Name} [{device.URL.ID}]";

            ISubDevice camera;
            if (!device.Camera.TryGetValue(videoInput, out camera))
                camera = device.Camera.Values.FirstOrDefault();
            m_liveVideo = new LiveVideo(this, camera as Camera, null);
            m_liveVideo.DeviceClassType = device.DeviceClassType;
            m_liveVideo.Dock = DockStyle.Fill;
            m_liveVideo.ContextMenuEnabled = true;
            ClientSize = LiveVideo.ControlSize16x9Medium;
            Controls.Add(m_liveVideo);
            m_liveVideo.SetPtz(device.IsPTZCamera);
            m_liveVideo.videoStatusChanged += OnVideoStatusChanged;
            // Connecting comes last, so the status handler is already attached when the stream
            // starts reporting.
            m_liveVideo.Connect(camera, (int)encoder);
        }

        public IDevice Device { get; }

        /// <summary>
        /// Opens the camera control with the video and closes it with the dialog.
        /// </summary>
        public bool TemporaryPTZControl { get; set; }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // This is read in OnShown, so TemporaryPTZControl must be set before Show to take
            // effect.
            if (TemporaryPTZControl)
                m_liveVideo.ShowCameraControlDialog();
        }

        private void OnVideoStatusChanged(ILiveVideo source, Ixdalin.VideoSDK.AxCameoLib._ICameoEvents_VideoStatusEvent e)
        {
            // An empty resolution means the stream has not reported one yet. BeginInvoke needs a
            // created handle and runs the resize on the form's UI thread.
            if (m_1to1View && !m_liveVideo.VideoResolution.IsEmpty && IsHandleCreated)
                BeginInvoke(new Action(() => ClientSize = m_liveVideo.VideoResolution));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Unsubscribing first stops late status events from resizing a form that is closing.
            m_liveVideo.videoStatusChanged -= OnVideoStatusChanged;
            if (TemporaryPTZControl)
                m_liveVideo.CloseCameraControlDialog();
            m_liveVideo.Disconnect();
            m_liveVideo.Dispose();
            base.OnFormClosed(e);
        }
    }
}

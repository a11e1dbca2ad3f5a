/*
 * A plain property bag. The recording dialog fills it when it closes, and the caller reads it
 * afterwards.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice
{
	/// <summary>
	/// This object stores all the settings from the popup dialog, when
	/// initializing recording in a remote device.
	/// </summary>
	public class UserChoiceInitRecording
	{
		public string RecordingMode
		{
			get { return m_recordingMode;}
			set { m_recordingMode = value;}
		}

		public int RecordingModeIndex
		{
			get { return m_recordingModeIndex; }
			set { m_recordingModeIndex = value; }
		}

		public bool OverrideRecordingScheduler
		{
			get { return m_overrideRecordingScheduler; }
			set { m_overrideRecordingScheduler = value; }
		}

		public bool OverrideRecordingProfile
		{
			get { return m_overrideRecordingProfile; }
			set { m_overrideRecordingProfile = value; }
		}

		public bool OverrideMotionDetector
		{
			get { return m_overrideMotionDetector; }
			set { m_overrideMotionDetector = value; }
		}

		/// <summary>
		/// Until the dialog fills it, an instance reports an empty mode string, index 0 and all
		/// three override flags false, meaning no settings are overwritten.
		/// </summary>
		private string m_recordingMode = "";
		private int m_recordingModeIndex;
		private bool m_overrideRecordingScheduler;
		private bool m_overrideRecordingProfile;
		private bool m_overrideMotionDetector;
	}
}

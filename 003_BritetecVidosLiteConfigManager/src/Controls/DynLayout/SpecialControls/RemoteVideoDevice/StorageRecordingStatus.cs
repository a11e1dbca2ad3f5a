/*
 * Maps a storage recording status byte to translated text under the "StorageRecordingStatus"
 * context.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice
{
	public static class StorageRecordingStatus
	{
		public enum Status : byte
		{
			OFFLINE = 0x01,
			IDLE = 0x02,
			PEND = 0x03,
			RUNNING = 0x04,
			ERROR = 0x05,
			RECORDING = 0x06,
			READY = 0x07,
			INITIALIZING = 0x08
		}
		public static string tr(string text)
		{
			return Translator.Translate("StorageRecordingStatus", text);
		}
		
		public static string GetStatusString(Status t)
		{
			// Starts as two-digit lowercase hex, so a byte with no matching case, such as
			// (Status)0x1A, is returned as "0x1a" rather than as translated text.
			string s = "0x" + String.Format("{0:x2}", (byte)t);
			switch (t) {
				case StorageRecordingStatus.Status.OFFLINE:
					s = tr("Offline");
					break;
				case StorageRecordingStatus.Status.IDLE:
					s = tr("Idle");
					break;
				case StorageRecordingStatus.Status.PEND:
					s = tr("Pending");
					break;
				case StorageRecordingStatus.Status.RUNNING:
					s = tr("Running");
					break;
				case StorageRecordingStatus.Status.ERROR:
					s = tr("Error");
					break;
			}
			return s;
		}
	}
}

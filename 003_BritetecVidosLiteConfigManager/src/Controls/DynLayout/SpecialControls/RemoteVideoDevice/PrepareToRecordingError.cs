/*
 * Turns a prepare-to-recording status byte into a translated, readable message, using the
 * "PrepareToRecordingError" translation context.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice
{
	class PrepareToRecordingError
	{
		public enum Status : byte
		{
			NOLOCALSTORAGE = 0x01,
			REMOTEDEVCFGERR = 0x02,
			LOCALDEVCFGERR = 0x03,
			REMOTEDEVOFF = 0x04,
			COMMONERR = 0x05,
			REMOTEDEVVRMMNG = 0x06,
			ISCIAUTHERR = 0x07
		}

		static string tr(string text)
		{
			return Translator.Translate("PrepareToRecordingError", text);
		}


		public static string GetStatusString(Status t)
		{
			// The hex text is the fallback, so a byte outside the enum, such as (Status)0x1A,
			// comes out as "0x1a"; each of the seven defined values replaces it with its
			// translated message.
			string s = "0x" + String.Format("{0:x2}", (byte)t);
			switch (t) {
				case PrepareToRecordingError.Status.NOLOCALSTORAGE:
					s = tr("No local storage configured");
					break;
				case PrepareToRecordingError.Status.REMOTEDEVCFGERR:
					s = tr("Remote device configuration error");
					break;
				case PrepareToRecordingError.Status.LOCALDEVCFGERR:
					s = tr("Local device configuration error");
					break;
				case PrepareToRecordingError.Status.REMOTEDEVOFF:
					s = tr("Remote device offline");
					break;
				case PrepareToRecordingError.Status.COMMONERR:
					s = tr("Common errors");
					break;
				case PrepareToRecordingError.Status.REMOTEDEVVRMMNG:
					s = tr("Remote device VRM-managed");
					break;
				case PrepareToRecordingError.Status.ISCIAUTHERR:
					s = tr("iSCSI authentication error");
					break;
			}
			return s;
		}
	}
}

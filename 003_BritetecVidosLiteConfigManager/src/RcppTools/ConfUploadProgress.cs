/*
 * Holds an upload progress value and maps numeric upload error codes to messages translated in the
 * "FirmwareUploadDialog" context. GetErrorString puts the translated "Error {0}:" label, filled
 * with the code, in front of the message.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfUploadProgress
    {
        private int m_progress;

        /// <summary>
        /// A plain stored value with no range check.
        /// </summary>
        public int Progress
        {
            get { return m_progress; }
            set { m_progress = value; }
        }

        public static string tr(string text)
        {
            return Translator.Translate("FirmwareUploadDialog", text);
        }

        public static string GetErrorString(int id)
        {
            // Example: 102 gives the translated "Error 102:", then a space, then the translated
            // "Flash write error".
            return string.Format(tr("Error {0}:"), id) + " " + GetErrorMessage(id);
        }

        private static string GetErrorMessage(int id)
        {
            // Several codes share one text: 101, 114, 115 and 119 all give "Corrupt file", and 113
            // and 117 both give "Incompatible file", so only the code in the prefix tells them
            // apart. Codes 107 to 109 and 121 to 129 have no case of their own.
            switch (id)
            {
                case 101:   return tr("Corrupt file");
                case 102:   return tr("Flash write error");
                case 103:   return tr("Flash read back error");
                case 104:   return tr("Flash verify error");
                case 105:   return tr("checksum mismatch (read back flash content vs. written data) ");
                case 106:   return tr("checksum mismatch (announced in header vs. received data) ");
                case 110:   return tr("Invalid file");
                case 111:   return tr("File version not supported");
                case 112:   return tr("Incompatible flash type");
                case 113:   return tr("Incompatible file");
                case 114:   return tr("Corrupt file");
                case 115:   return tr("Corrupt file");
                case 116:   return tr("Area already written");
                case 117:   return tr("Incompatible file");
                case 118:   return tr("Unauthorized file");
                case 119:   return tr("Corrupt file");
                case 120:   return tr("The firmware file is not suitable for this device. Go to Service > Logging and see 'Event Logging' for more information (error 120).");
                case 130:   return tr("Invalid file name");
                case 131:   return tr("ROM init error");
                case 132:   return tr("ROM write error");
                case 133:   return tr("ROM close error");
                case 134:   return tr("Communication error");
                case 135:   return tr("Overflow error");
                case 136:   return tr("Final flush error");
                case 137:   return tr("File format error");
                case 138:   return tr("Logo size error");
                case 139:   return tr("Logo compression error");
                case 140:   return tr("Logo color error");
                case 141:   return tr("The certificate or key already exists.");
                case 142:   return tr("The format of the certificate or key is invalid.");
                case 143:   return tr("No matching certificate was found for the uploaded key. Please upload the certificate before the key.");
                case 144:   return tr("No more keys can be added to the list.");
                case 145:   return tr("There is no certificate storage space available.");
                case 146:   return tr("Device not fully booted");
                case 147:   return tr("Password required");
                case 148:   return tr("No memory to store the file");
                case 149:   return tr("File is too large for the type of upload");


                // Any unlisted code, including zero and negative values, gets this text.
                default:    return tr("Unknown error");
            }
        }
    }
}

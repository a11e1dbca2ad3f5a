/*
 * Bundles the target file for one firmware upload, fixed at construction, with the IFirmwareUpload
 * client that callers may set later.
 */
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    public class StartFirmwareUploadArgs
    {
        public TargetFile File { get; private set;}

        public IFirmwareUpload Client { get; set; }

        public StartFirmwareUploadArgs(TargetFile file)
        {
            File = file;
        }
    }
}

/*
 * Upload status stages, declared from Unknown through Reboot to Completed and Failed.
 */
namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    public enum FirmwareUploadStatusEn : int
    {
        Unknown,
        Connecting,
        UploadingFile,
        UpdatingDevice,
        Reboot,
        Completed,
        Failed
    }
}

/*
 * A disposable uploader that starts an upload from an argument object and returns an int.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    public interface IFirmwareUpload : IDisposable
    {
        int StartFirmwareUpload(StartFirmwareUploadArgs args);
    }
}

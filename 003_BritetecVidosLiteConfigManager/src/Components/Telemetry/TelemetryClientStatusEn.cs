/*
 * Telemetry client states; Unknown is 0, so an unset field reads as Unknown, followed by
 * TryConnect, Available and Error.
 */
using Forms = System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Ixdalin.VideoSDK.AudioLib;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Components.Telemetry
{
    public enum TelemetryClientStatusEn
    {
        Unknown,
        TryConnect,
        Available,
        Error
    };
}

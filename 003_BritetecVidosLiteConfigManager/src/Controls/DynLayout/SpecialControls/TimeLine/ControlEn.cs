/*
 * None comes last at 6, so a default zero value is Step, not None.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Ixdalin.VideoSDK.AudioLib;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine 
{
    /// <summary>
    /// Enumerator for all available control identifiers.
    /// </summary>
    public enum ControlEn
    {
        Step,
        Play,
        Stop,
        LiveVideo,
        Recording,
        Timeline,
        None
    }
   
}

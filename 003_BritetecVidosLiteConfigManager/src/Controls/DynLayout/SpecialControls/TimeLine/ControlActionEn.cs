/*
 * Click has value 0, so an unassigned ControlActionEn reads as Click; the enum has no member
 * meaning no action.
 */
using System.Windows.Forms;
using Ixdalin.VideoSDK.Live;
using Britetec.VidosLite.ConfigManager.Properties;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Utility;
using Ixdalin.VideoSDK.AudioLib;



namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine 
{
    /// <summary>
    /// Enumerator for all available control actions.
    /// </summary>
    public enum ControlActionEn
    {
        Click,
        MouseDown,
        MouseUp,
        Stop,
        Change
    }
   
}

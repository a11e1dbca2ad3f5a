/*
 * None comes last at 2, so the zero default is Backward rather than None.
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
        public enum TLBackFwStatusEn
        {
            Backward,
            Forward,
            None
        }
   
}

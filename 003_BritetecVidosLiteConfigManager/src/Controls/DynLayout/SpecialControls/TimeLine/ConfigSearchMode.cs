/*
 * None is the zero default, so an unset field means no search scope; All, Selection and Load
 * follow it in order.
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
    /// Scope of records to search
    /// </summary>
    public enum ConfigSearchMode
    {
        None,
        All,
        Selection,
        Load
    }
}

using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Utility;
namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    /// <summary>
    /// The CSTabItem is a member of the CSObject item. This enum is used in the 
    /// the .cs to determine which CSTabItem is being accessed. BaseLine refers
    /// to the highlighted extention of the tab below the ttab.
    /// </summary>
    public enum CSTabItem
    {
        HeaderBackgroundStandard,
        HeaderBackgroundOptional,
        Background,
        Text,
        BaseLine,
    }
}

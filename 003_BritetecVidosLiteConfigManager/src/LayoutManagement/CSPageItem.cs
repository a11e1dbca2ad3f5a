using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Utility;
namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    /// <summary>
    /// The page item is the header tab object that is on the parents page
    /// when a child control is clicked. It holds the state colors for the different
    /// states it could be in.
    /// </summary>
    public enum CSPageItem
    {
        HeaderBackground,
        HeaderBackgroundDisabled,
        HeaderBackgroundNotSelected,
        HeaderBackgroundSelected,
        HeaderBackgroundMouseDown,
        HeaderBackgroundMouseHover,
        Background
    }
}

using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Utility;
namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    /// <summary>
    /// The CSIconColor is defined in the .json file. The list of entries defined here
    /// correspond to the entries in the .json. The icons, in the current form, suffix each
    /// image with one of these entries then what ever is left is the name of the color, and
    /// hence is used to specify which color the colored icon should be. If an unknown color
    /// is used, that an error is logged, and the default color is chosen instead.
    /// </summary>
    public enum CSIconColor
    {
        /// <summary>
        /// An icon's suffix is matched against these names, so a name change breaks icon lookup;
        /// unknown colours fall back to Default.
        /// </summary>
        Red,
        Green,
        Blue,
        Yellow,
        Orange,
        Gray,
        Default
    }
}

using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Utility;
namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    /// <summary>
    /// The CSColorItems are defined in the color scheme file.
    /// </summary>
    public enum CSColorItem
    {
        /// <summary>
        /// Single bit values starting at 2, like the other colour scheme item enums.
        /// DilogBorderColor keeps its spelling because names are matched against the scheme file.
        /// </summary>
        BackGround = 2,
        DialogBackground = 4,
        DialogFont = 8,
        DialogDivider = 16,
        DilogBorderColor = 32
    }
}

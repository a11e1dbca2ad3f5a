using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Utility;
namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    /// <summary>
    /// The CSButton is defined in the .json. It is four button types secondary, tertiary, primary
    /// and inverted primary. This enum is used to identify in which state the button is.
    /// </summary>
    public enum CSButtonType
    {
        /// <summary>
        /// Member names must match the button type names in the colour scheme file.
        /// </summary>
        Primary,
        InvertedPrimary,
        Secondary,
        Tertiary
    }
}

using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Utility;
namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    /// <summary>
    /// This enum is used to specify which state the CSImageControl is in. The
    /// default  state should be normal. The hover state holds when the 
    /// mouse is hovering over the image. The Pressed state holds when
    /// the mouse is pressed over the image, and the disables state holds 
    /// when the CSImageControl is disabled.
    /// </summary>
    public enum CSImageControlColorState
    {
        Normal,
        Hover, 
        Pressed,
        Disabled
    }
}

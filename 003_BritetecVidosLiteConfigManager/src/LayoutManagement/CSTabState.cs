using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Utility;
namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    /// <summary>
    /// The CSTabState is one of the fields of the CSTabItem. The CSTabState
    /// describes which state to CSTab is in.
    /// </summary>
    public enum CSTabState
    {
        /// <summary>
        /// Single bit values so states can be combined, for example Hover | Selected gives 12.
        /// </summary>
        Normal = 2,
        Hover = 4,
        Selected = 8,
        Active = 16
    }
}

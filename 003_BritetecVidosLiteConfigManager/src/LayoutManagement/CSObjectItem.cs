using System.Drawing;
using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Utility;
namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    /// <summary>
    /// The enums correspond to the tagnames in the .json file. When the ModuleName
    /// is ObjectItems, this enum is used to parse and set up each of the most basic
    /// controlls in the .cs file.
    /// </summary>
    public enum CSObjectItem
    {
        /// <summary>
        /// Member names match tag names in the colour scheme file, so renaming one breaks parsing.
        /// </summary>
        Background,
        Font, 
        Border,
        Cursor
    }
}

using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Utility;
namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    /// <summary>
    /// The CSGroupItem is part of the CSObjectItem. The header info and header font refer to the label at the top of the header
    /// tab that is slightly visible above the main group body of the group body.
    /// </summary>
    public enum CSGroupItem
    {
        HeaderBackground,
        HeaderFont,
        Background
    }
}

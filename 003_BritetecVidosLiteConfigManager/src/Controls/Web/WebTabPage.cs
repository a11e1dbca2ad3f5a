using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;

namespace Britetec.VidosLite.ConfigManager.Controls.Web
{ 
    /// <summary>
    /// An empty class that declares the type but has no members.
    /// </summary>
    public class WebTabPage 
    {

    }

}

using System.Collections.Generic;
using System.Text.Json;
using System.Windows.Forms;
using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>RCPP extensions.</summary>
    /// 

    public delegate List<ValueViewItem> GetValueViewItemsDelegate( byte[] value );
}

using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Windows.Forms;
using static Britetec.VidosLite.ConfigManager.Controls.FormsMinimizedWindow;
using Britetec.VidosLite.ConfigManager.Collections;
using System.Diagnostics.CodeAnalysis;
using Britetec.VidosLite.ConfigManager.Controls.CloseableTabControl;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Communication.Managers;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.WebAppsHost;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.StatusTools;

namespace Britetec.VidosLite.ConfigManager.Dialogs.ProjectAssistant
{
    /// <summary>
    /// The values are used as column positions, so reordering them moves data into the wrong
    /// column.
    /// </summary>
    enum ViewColumn
    {
        IP = 0,
        Name = 1,
        MAC = 2,
        Sealing = 3,
        Status = 4
    }
}

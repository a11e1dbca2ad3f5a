/*
 * Names five columns, IP, name, MAC, sealing and status, as numbered enum members.
 */
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Collections;
using System.Diagnostics.CodeAnalysis;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;

namespace Britetec.VidosLite.ConfigManager.Dialogs.ProjectAssistant
{
    /// <summary>
    /// Members carry explicit consecutive values from 0 to 4, so each value can serve as a
    /// zero-based column position. Renumbering or reordering them changes every stored or compared
    /// number.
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

/*
 * Declares a callback signature whose handler receives the FormsDynGroupBox involved, so one
 * handler can serve several group boxes.
 */
using Ixdalin.VideoSDK.Device;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout.DynGroupBoxControlNS;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Management;
using System.Diagnostics.CodeAnalysis;
using Britetec.VidosLite.ConfigManager.DBControls;
using DevComponents.DotNetBar;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.DynLayout.DynGroupBoxNS
{
    /// <summary>
    /// DynGroupBoxControlNS, imported above, also declares a HeadMouseDownDelegate, but with no
    /// parameters. Inside this namespace the local declaration wins name lookup. Code that imports
    /// both namespaces must qualify the name.
    /// </summary>
    public delegate void HeadMouseDownDelegate(FormsDynGroupBox dynGroupBox);
}

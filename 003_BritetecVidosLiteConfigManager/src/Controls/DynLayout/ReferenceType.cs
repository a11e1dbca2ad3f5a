/*
 * Reference kinds numbered 0 to 3; Unknown is 0, so a default value matches none of the supported
 * kinds.
 */
using System;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout
{
    /// <summary>
    /// FunctionGroup
    /// Supported reference types
    /// </summary>
    public enum ReferenceType
    {
        Unknown = 0,
        NumDescriptor = 1,
        GroupNumDescriptor = 2,
        Attribute = 3
    }
}

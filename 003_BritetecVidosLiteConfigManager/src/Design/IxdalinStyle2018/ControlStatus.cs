/*
 * Status bit flags on uint; Any is 0xFF, covering bits 0 to 7 but not Error at 256, and several
 * names alias Default (0).
 */
using System;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    [Flags]
    public enum ControlStatus: uint
    {
        Default    = 0,
        Validated  = 1 << 0,
        Warning    = 1 << 1,
        DebugError = 1 << 2,
        Off        = 1 << 3,
        Locked     = 1 << 4,
        Multiple   = 1 << 5,
        Disabled   = 1 << 6,
        Information = 1 << 7,
        
        Error      = 1 << 8,

        Any = 0xFF,

        None = Default,
        NONE = Default,
        Normal = Default,
        Ok = Default,
        OK = Default,
        WarningMinor = Warning
    }
}

using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.RcpPlus;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    // VCA profile or camera interruption lock, used to display lock information in gui
    public enum LockState
    {
        /// <summary>
        /// Values are explicit. 1 is not used, and 2 and 3 are compared as stored.
        /// </summary>
        Unknown = 0,
        LockedByMe = 0x2,
        LockedByOther = 0x3
    };

    /// <summary>
    /// Raised with the lock and its new state.
    /// </summary>
    public delegate void ProfileLockChanged(ProfileLock plock, LockState state);
}

/*
 * An internal filter choice with the values ALL (0), IXDALIN_ONLY (1) and ONVIF_ONLY (2).
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    enum NSFilterEnum
    {
        ALL = 0,
        IXDALIN_ONLY = 1,
        ONVIF_ONLY = 2
    }
}

/*
 * An internal enum that fixes zero-based column positions: INDEX 0, CAMERA 1, URL 2, STATUS 3.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    enum CameraViewColumns
    {
        INDEX=0,
        CAMERA=1,
        URL=2,
        STATUS=3
    }
}

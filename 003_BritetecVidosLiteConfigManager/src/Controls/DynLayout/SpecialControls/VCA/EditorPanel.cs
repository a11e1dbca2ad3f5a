/*
 * Delegate signatures for VCA editor notifications about configuration, selection, error state and
 * element changes.
 */
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public delegate void ConfigChanged(bool setValueChanged);
    public delegate void SelectionChanged(int i, int type);
    public delegate void ErrorState(bool set);
    public delegate void ElementChanged();
} 

/*
 * A control contract that holds an InfoMessageItem and a second item, TmpImi, and has Init and
 * Reset calls.
 */
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public interface IInfoMessageControl : IControl
    {
        InfoMessageItem InfoMessageItem { get; set; }
        InfoMessageItem TmpImi { get; set; }

        void Reset();
        void Init();
    }
}

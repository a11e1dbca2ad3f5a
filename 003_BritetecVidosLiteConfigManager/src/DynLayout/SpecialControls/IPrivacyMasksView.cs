/*
 * A view contract that creates a page from a video line and a last line, reports the selected page
 * id, and receives its parent control in FinishControlCreation.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public interface IPrivacyMasksView
    {
        IDynControl Logic { get; }
        bool Enabled { get; set; }
        IPrivacyMasksPage CreatePage(int videoLine, int lastLine);
        int GetSelectedPageID();
        bool Visible { get; set; }
        bool ContainsSubControl(string id);
        void FinishControlCreation(IPrivacyMaskDynControl parent);
    }
}

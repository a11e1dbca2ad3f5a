/*
 * Turns incoming window messages into events. Messages 74 and 1092 carry either a selection (when
 * WParam is 1, with two 16-bit numbers packed into LParam) or a configuration change; message 1093
 * raises the element-changed event. Every message, handled or not, is still passed on to the base
 * panel.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public class PropertyPanel : Panel, IPropertyPanel
    {
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_COPYDATA:
                case WM_CONFIGCHANGED:
                    if (m.WParam == (System.IntPtr)1)
                    {
                        if (this.selectionChanged != null)
                        {
                            int lpart = (int)m.LParam;
                            // The low 16 bits give the first argument and the bits above them give
                            // the second. For example, LParam 0x00030002 raises
                            // selectionChanged(2, 3).
                            this.selectionChanged(lpart & 0xffff, lpart >> 16);
                        }
                    }
                    else if (this.configurationChanged != null)
                    {
                        this.configurationChanged(true);
                    }
                    break;
                case WM_ELEMENTCHANGED:
                    if (this.elementChanged != null)
                    {
                        this.elementChanged();
                    }
                    break;
            }
            base.WndProc(ref m);
        }

        public const int WM_COPYDATA = 74;
        public const int WM_CONFIGCHANGED = 1092;
        public const int WM_ELEMENTCHANGED = 1093;
        public event ConfigChanged configurationChanged;
        public event SelectionChanged selectionChanged;
        public event ElementChanged elementChanged;
    }
}

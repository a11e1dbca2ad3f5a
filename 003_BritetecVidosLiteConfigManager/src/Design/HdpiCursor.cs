/*
 * Loads the system hand cursor once, through user32's LoadCursor with the predefined IDC_HAND id
 * and no module handle. Where that call is unavailable, it falls back to the managed Cursors.Hand.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Design
{
    public class HdpiCursor
    {
        public static readonly Cursor SystemHandCursor = LoadHandCursor();

        private static Cursor LoadHandCursor()
        {
            try
            {
                return new Cursor(LoadCursor(System.IntPtr.Zero, IDC_HAND));
            }
            catch (System.EntryPointNotFoundException)
            {
                // No user32 (Mono): the managed hand cursor stands in.
                return Cursors.Hand;
            }
            catch (System.DllNotFoundException)
            {
                // Same fallback when user32 itself cannot be loaded.
                return Cursors.Hand;
            }
        }

        private const int IDC_HAND = 32649;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern System.IntPtr LoadCursor(System.IntPtr hInstance, int lpCursorName);
    }
}

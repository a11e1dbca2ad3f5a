/*
 * Estimates tool strip button widths: TextRenderer measures the text in a shared Arial 9pt font,
 * and 10px of margin is added on each side. The fonts are static and created once.
 */
using System.Windows.Forms;
using System.Drawing;
namespace Britetec.VidosLite.ConfigManager.Design
{
    public class ElementSizeHelper
    {
        /// <summary>
        /// Static initializers run in textual order, so these two fields must stay above the fonts
        /// that read them or the fonts would see 0.
        /// </summary>
        static int defaultMarginToolStripButton = 10;
        static float defaultFontToolStripButton = 9f;

        public static int GetToolStripButtonWidth(string text)
        {
            // Example: text measuring 40px returns 20 + 40 = 60.
            var len = 2 * defaultMarginToolStripButton;
            var size = TextRenderer.MeasureText(text, ToolStripButtonFont);
            len += size.Width;
            return len;
        }

        public static int GetGroupToolStripButtonWidth(string text)
        {
            var len = 2 * defaultMarginToolStripButton;
            var size = TextRenderer.MeasureText(text, ToolStripButtonGroupFont);
            len += size.Width;
            return len;
        }
        public static Font ToolStripButtonFont = new Font("Arial", defaultFontToolStripButton, FontStyle.Regular);
        public static Font ToolStripButtonFontSelected = new Font("Arial", defaultFontToolStripButton, FontStyle.Bold);
        public static Font ToolStripButtonGroupFont = new Font("Arial", defaultFontToolStripButton, FontStyle.Bold);
        public static Font GroupBoxHeaderFont = new Font("Arial", defaultFontToolStripButton, FontStyle.Bold);
    }
}

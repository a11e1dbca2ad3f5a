/*
 * Hands back the TextBox it is given, unchanged; no styling is applied.
 */
using System.Windows.Forms;
namespace Britetec.VidosLite.ConfigManager.Design
{
    public class IxdalinControlFactory
    {
        #region Style controls
        public static TextBox StyleTextBox(TextBox target)
        {
            return target;
        }
        #endregion
    }
}

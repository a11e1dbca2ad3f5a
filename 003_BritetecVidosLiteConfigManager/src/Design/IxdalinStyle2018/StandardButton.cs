using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// Button of the settings pages: the secondary style, sized to its text.
    /// </summary>
    public class StandardButton : Button
    {
        public StandardButton()
            : base(ButtonStyle.ButtonType.Secondary, IxdalinStyle.Size.Standard)
        {
            UseVisualStyleBackColor = true;
        }
    }
}

/*
 * Gives drop-down lists the Standard size and a border array in which only the bottom side is set,
 * using the inherited BorderColor; the other three entries keep their defaults.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    public class DroDownListStyle : IxdalinStyle
    {
        public override BorderInfo[] Borders
        {
            get
            {
                var leftBorder = new BorderInfo[4];

                leftBorder[(int)RectangleSide.Bottom] = new BorderInfo(BorderStyle.FixedSingle, BorderColor);

                return leftBorder;
            }
        }

        public DroDownListStyle(IIxdalinControl ixdalinControl)
        : base(ixdalinControl, IxdalinStyle.Size.Standard)
        {
        }
    }
}

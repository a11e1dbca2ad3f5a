/*
 * Text box styling: horizontal padding depends on size and is widened on the left when an icon
 * sits there, and there is a single bottom border in the inherited BorderColor.
 */
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    public class TextBoxStyle : IxdalinStyle
    {
        public override Padding PaddingContent
        {
            get
            {
                // Bottom padding shrinks to REM_0_75 when a label is shown and is REM_1_125
                // otherwise; the top value comes from TopOffset.
                return new Padding(s_paddingH[m_size] + (IconLeft ? WinUtil.REM_2 : 0), TopOffset, s_paddingH[m_size], HasLabel ? WinUtil.REM_0_75 : WinUtil.REM_1_125);
            }
        }

        public override Padding PaddingLabel
        {
            get
            {
                // Subtracting the label font's top letter offset moves the label up, so the
                // visible tops of its letters sit about REM_0_375 below the top edge.
                return new Padding(s_paddingH[m_size] + (IconLeft ? WinUtil.REM_2 : 0), WinUtil.REM_0_375 - FontLabel.LetterOffsetTop, s_paddingH[m_size], WinUtil.REM(0.5));
            }
        }

        public override IxdalinStyle.BorderInfo[] Borders
        {
            get
            {
                var leftBorder = new IxdalinStyle.BorderInfo[4];
                leftBorder[(int)RectangleSide.Bottom] = new IxdalinStyle.BorderInfo(BorderStyle.FixedSingle, BorderColor);
                return leftBorder;
            }
        }

        public TextBoxStyle(IIxdalinControl ixdalinControl, IxdalinStyle.Size size = IxdalinStyle.Size.Standard)
            : base(ixdalinControl, size)
        {
        }
    }
}

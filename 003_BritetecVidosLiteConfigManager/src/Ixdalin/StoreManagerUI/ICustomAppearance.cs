/*
 * Exposes settable colors for group boxes, tab pages and tree rows, with light and dark pairs for
 * the header and tab gradients.
 */
using System.Drawing;

namespace Ixdalin.StoreManagerUI;

public interface ICustomAppearance
{
    Color GroupBoxBackColor { get; set; }
    Color GroupBoxHeaderGradientLight { get; set; }
    Color GroupBoxHeaderGradientDark { get; set; }

    Color TabPageGradientLight { get; set; }
    Color TabPageGradientDark { get; set; }
    Color TreeEvenRowsColor { get; set; }
    Color TreeHoverRowColor { get; set; }
}

// Stand-in for DevComponents.DotNetBar.Rendering: the global renderer and the scroll bar colour tables the code sets.
using System.Drawing;

namespace DevComponents.DotNetBar.Rendering
{
    /// <summary>
    /// Keeps only a start colour, which cannot be set; the DotNetBar class also has an end colour
    /// and a gradient angle.
    /// </summary>
    public class LinearGradientColorTable
    {
        public LinearGradientColorTable(Color color)
        {
            Start = color;
        }

        public Color Start { get; }
    }

    public class Office2007ScrollBarStateColorTable
    {
        public LinearGradientColorTable TrackOuterBorder { get; set; }
        public LinearGradientColorTable TrackInnerBorder { get; set; }
        public LinearGradientColorTable TrackSignBackground { get; set; }
    }

    public class Office2007ScrollBarColorTable
    {
        public Office2007ScrollBarStateColorTable Default { get; } = new Office2007ScrollBarStateColorTable();
        public Office2007ScrollBarStateColorTable MouseOver { get; } = new Office2007ScrollBarStateColorTable();
        public Office2007ScrollBarStateColorTable MouseOverControl { get; } = new Office2007ScrollBarStateColorTable();
        public Office2007ScrollBarStateColorTable Pressed { get; } = new Office2007ScrollBarStateColorTable();
    }

    public class Office2007ColorTable
    {
        public Office2007ScrollBarColorTable AppScrollBar { get; } = new Office2007ScrollBarColorTable();
    }

    public class BaseRenderer
    {
    }

    public class Office2007Renderer : BaseRenderer
    {
        public Office2007ColorTable ColorTable { get; set; } = new Office2007ColorTable();
    }

    /// <summary>
    /// The renderer shared by all controls of the library.
    /// </summary>
    public static class GlobalManager
    {
        public static BaseRenderer Renderer { get; set; } = new Office2007Renderer();
    }
}

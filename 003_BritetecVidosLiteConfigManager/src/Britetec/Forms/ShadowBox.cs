/*
 * A container that draws a one-pixel bevel at its edge and insets its DisplayRectangle by Border
 * on each side, so docked or anchored children leave the edge visible. By default the top-left
 * edge is dark and the bottom-right light; Inverse swaps them.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.Forms
{
    public class ShadowBox : ContainerControl
    {
        public bool Inverse = false;
        Color lightColorValue;
        Color darkColorValue;
        int border = 1;

        public ShadowBox() {
            InitializeComponent();
            lightColorValue = Color.FromArgb( 145, 145, 145);
            darkColorValue = Color.Black;
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        /// <summary>
        /// Children are laid out in this inset area: with Border 2, a 100×50 area becomes 96×46 at
        /// (2, 2).
        /// </summary>
        public override Rectangle DisplayRectangle {
            get {
                Rectangle r = base.DisplayRectangle;
                r.X += border;
                r.Y += border;
                r.Width  -= (2 * border);
                r.Height -= (2 * border);
                return r;
            }
        }

        /// <summary>
        /// The width of the inset; the bevel stays one pixel wide whatever the value, and a value
        /// of 0 or less skips drawing.
        /// </summary>
        public int Border {
            get {
                return border;
            }
            set {
                border = value;
                Invalidate();
            }
        }

        public Color LightEdgeColor {
            get {
                return lightColorValue;
            }
            set {
                lightColorValue = value;
            }
        }

        public Color DarkEdgeColor {
            get {
                return darkColorValue;
            }
            set {
                darkColorValue = value;
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            if (border > 0) {
                Rectangle r = base.DisplayRectangle;
                // Width and height shrink by one so the right and bottom lines land on the last
                // visible pixel rather than just outside it.
                r.Width--;
                r.Height--;
                using (Pen lightPen = new Pen(lightColorValue))
                using (Pen DarkPen = new Pen(darkColorValue))
                    if (Inverse) {
                        DrawBorder(e.Graphics, r, lightPen, DarkPen);
                    }
                    else {
                        DrawBorder(e.Graphics, r, DarkPen, lightPen);
                    }
            }
        }

        /// <summary>
        /// The top-left pen draws the left and top edges, and the bottom-right pen draws the bottom
        /// and right edges.
        /// </summary>
        void DrawBorder(Graphics g, Rectangle r, Pen topLeft, Pen bottomRight) {
            g.DrawLine(topLeft, r.Left, r.Bottom, r.Left, r.Top);
            g.DrawLine(topLeft, r.Left, r.Top, r.Right, r.Top);
            g.DrawLine(bottomRight, r.Left, r.Bottom, r.Right, r.Bottom);
            g.DrawLine(bottomRight, r.Right, r.Bottom, r.Right, r.Top);
        }

        private void InitializeComponent() {
        }
    }
}

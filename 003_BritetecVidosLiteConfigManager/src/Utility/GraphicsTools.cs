/*
 * Draws a soft drop shadow along the bottom and right edges of a rectangle as gray lines that get
 * lighter outward. DrawShadow builds one gray level per shadow pixel and hands the same table to
 * the two border methods. Each border method finishes with one line in the background color at the
 * left end of the bottom strip or the top end of the right strip.
 */
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class GraphicsTools
    {
        public GraphicsTools()
        {
        }

        public static void DrawShadow(Graphics g, int x, int y, int width, int height, int shadowWidth, Color bckgr)
        {
            // Gray levels start at 100 and rise by (224 - 100) / shadowWidth + 7 per line.
            // Example: shadowWidth 4 gives step 31 + 7 = 38 and levels 100, 138, 176, 214.
            int[] linesWithColorValue = new int[shadowWidth];
            int lv = 100;
            int rv = 224;
            int step = (rv - lv) / shadowWidth;
            int colorValue = lv;

            step = step + 7;
            for (int i = 0; i < shadowWidth; i++)
            {
                linesWithColorValue[i] = colorValue;
                colorValue = colorValue + step;
            }

            DrawShadowBorderBottom(g, x, y, width, height, shadowWidth, linesWithColorValue, bckgr);
            DrawShadowBorderRight(g, x, y, width, height, shadowWidth, linesWithColorValue, bckgr);
        }

        /// <summary>
        /// Each pass draws a horizontal line one pixel lower and one pixel longer at both ends,
        /// starting at y = height - shadowWidth. From the second pass on, a vertical line at the
        /// new left end joins it to the first line's height, which rounds the lower-left corner.
        /// </summary>
        public static void DrawShadowBorderBottom(Graphics g, int x, int y, int width, int height, int shadowWidth, int[] colors, Color bckgr)

        {
            int ry = x + shadowWidth;
            int rw = width - shadowWidth;
            int ch = height - shadowWidth;
            int prevch = ch;
            for (int i = 0; i < shadowWidth; i++)
            {
                using (Pen p = new Pen(Color.FromArgb((byte)colors[i], (byte)colors[i], (byte)colors[i])))
                {
                    g.DrawLine(p, ry, ch, rw, ch);

                    if (i > 0)
                    {
                        g.DrawLine(p, ry, prevch, ry, ch);
                    }
                }

                ry--;
                rw++;
                ch++;
            }

            using (Pen pen = new Pen(bckgr))
            {
                g.DrawLine(pen, x, height - shadowWidth, x, height);
            }
        }

        /// <summary>
        /// Mirror of the bottom border: each pass draws a vertical line one pixel further right
        /// that reaches one pixel higher and lower, starting at x = width - shadowWidth. From the
        /// second pass on, a horizontal stub at its top joins it back to that first column.
        /// </summary>
        public static void DrawShadowBorderRight(Graphics g, int x, int y, int width, int height, int shadowWidth, int[] colors, Color bckgr)
        {
            int cw = width - shadowWidth;
            int ty = y + shadowWidth;
            int ch = height - shadowWidth;
            int prevcw = cw;

            for (int i = 0; i < shadowWidth; i++)
            {
                using (Pen p = new Pen(Color.FromArgb((byte)colors[i], (byte)colors[i], (byte)colors[i])))
                {
                    g.DrawLine(p, cw, ty, cw, ch);

                    if (i > 0)
                    {
                        g.DrawLine(p, prevcw, ty, cw, ty);
                    }
                }

                cw++;
                ty--;
                ch++;
            }
            using (Pen pen = new Pen(bckgr))
            {
                g.DrawLine(pen, width - shadowWidth, y, width, y);
            }
        }

     
    }
}

/*
 * Renders a round progress indicator as a bitmap. Grey pie slices are laid clockwise from the top
 * up to the progress percentage. A white disc a third of the size is then drawn over the centre,
 * which leaves a ring. The brushes and pens are built lazily once and shared by all calls.
 * Finished bitmaps are cached by radius, progress and shade set, so repeated calls return the same
 * Image instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Britetec.VidosLite.ConfigManager.Design
{
    public class EllipseProgressBar
    {
        /// <summary>
        /// Used only in the cache key to tell nice images from simple ones; the shade lists
        /// themselves hold 101 and 11 entries.
        /// </summary>
        static int niceCount = 100;
        static int count = 10;

        /// <summary>
        /// Builds both shade lists on first use; nice selects the 101-shade set, otherwise the
        /// 11-shade set is used.
        /// </summary>
        static void GetPenBrush(out List<Pen> p, out List<Brush> b, bool nice)
        {
            p = null;
            b = null;
            if(brushesNice==null || brushes == null) {
                CreateGradients();
            }
            if (nice)
            {
                p = pensNice;
                b = brushesNice;
                return;
            }
            p = pens;
            b = brushes;
        }

        static List<Brush> brushesNice = null;
        static List<Brush> brushes = null;

        static List<Pen> pensNice = null;
        static List<Pen> pens = null;

        static Dictionary<ProgressInfo, Image> m_images = new Dictionary<ProgressInfo, Image>();

        class ProgressInfo
        {
            byte R;
            byte Progress;
            byte ColorsCount;

            public ProgressInfo(byte r, byte p, byte c)
            {
                R = r;
                Progress = p;
                ColorsCount = c;
            }

            public override bool Equals(object obj)
            {
                var pi = obj as ProgressInfo;
                if (pi == null)
                {
                    return false;
                }
                return pi.R == R && pi.Progress == Progress && pi.ColorsCount == ColorsCount;
            }
            public override int GetHashCode()
            {
                // Each part is a byte in its own 8-bit lane, so distinct keys get distinct hashes.
                return (Progress << 16) | (R << 8) | ColorsCount;
            }

        }
        public static Image GetImage(int progress, int r = 200, int b = 1, bool nice = true)
        {
            // Clamped to 255 so the byte casts below cannot wrap; there is no lower clamp.
            if (progress > 255) { progress = 255; }
            if(r > 255){ r = 255; }
            ProgressInfo pi = new ProgressInfo((byte)r, (byte)progress, (byte)(nice ? niceCount : count));
            Image image;
            if(m_images.TryGetValue(pi, out image)) {
                return image;
            }
            // Example with r 200 and b 1: the inner disc is 66 wide, thickness is 2, and the arc
            // box starts at 2 with side 196.
            int innerR = r / 3;

            int thickness = b * 2;

            Bitmap bmp = new Bitmap(r, r, PixelFormat.Format32bppArgb);

            Graphics g = Graphics.FromImage(bmp);

            g.SmoothingMode = SmoothingMode.AntiAlias;

            int arcRadius = r - thickness * 2;

            Rectangle arcRect = new Rectangle(thickness, thickness, arcRadius, arcRadius);

            List<Brush> brushes = null;
            List<Pen> pens = null;
            GetPenBrush(out pens, out brushes, nice);

            int colorIndex = 0;
            // Example: progress 50 gives 90°. Slices start at -90°, the top.
            float targetAngle = 360f * progress / 100f - 90f;// -90 to give a correct starting point
            float oneColorAngle = 360f / brushes.Count;
            // Each slice spans 360/101 ≈ 3.56° (nice) or 360/11 ≈ 32.7° (simple), so the last
            // slice can pass targetAngle by up to one slice. Progress 0 draws no slice.
            for (float currentComputedAngle = -90; currentComputedAngle < targetAngle; currentComputedAngle += oneColorAngle)
            {
                // Stops after the last shade, which also caps progress above 100 at one full
                // circle.
                if(colorIndex >= brushes.Count) {
                    break;
                }
                g.FillPie(brushes[colorIndex], arcRect, currentComputedAngle, oneColorAngle);
                if (nice)
                {
                    g.DrawPie(pens[colorIndex], arcRect, currentComputedAngle, oneColorAngle);
                }
                colorIndex++;
            }


                // Centres the disc in the arc box: 2 + (196 - 66) / 2 = 67, so the disc spans 67
                // to 133 around the centre at 100.
                int ellipseStart = thickness + (arcRadius - innerR) / 2;
            Rectangle ellipseRect = new Rectangle(ellipseStart, ellipseStart, innerR, innerR);
            using (Brush brush = new SolidBrush(Color.White))
            {
                g.FillEllipse(brush, ellipseRect);
            }
            m_images.Add(pi, bmp);
            return bmp;
        }

        private static void CreateGradients()
        {
            List<Color> nice = new List<Color>();
            List<Color> simple = new List<Color>();

            // 150 down to 50 in steps of 1 gives 101 greys with the lighter ones first, so slices
            // darken clockwise; the simple list steps by 10 and gives 11.
            for (int i = 150; i >= 50; i--)
            {
                nice.Add(Color.FromArgb(i, i, i));
            }
            for (int i = 150; i >= 50; i -= 10)
            {
                simple.Add(Color.FromArgb(i, i, i));
            }

            brushes = new List<Brush>();
            pens = new List<Pen>();

            brushesNice = new List<Brush>();
            pensNice = new List<Pen>();

            foreach (Color c in simple)
            {
                brushes.Add(new SolidBrush(c));
                pens.Add(new Pen(c));
            }
            foreach (Color c in nice)
            {
                brushesNice.Add(new SolidBrush(c));
                pensNice.Add(new Pen(c));
            }
        }
    }
}

/*
 * Draws one text glyph, held in the Image string, in an icon font as this panel's icon. Setting
 * Image renders the glyph onto an off-screen bitmap the size of the control and scans its pixels
 * to find the inked box and that box's offset from the drawing origin. OnPaint then uses the box
 * and offset to place the ink centred either in the whole control or in a fixed square inset by
 * the margin.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    internal class IconBox : Panel
    {
        /// <summary>
        /// True centres the glyph in the whole panel; false centres it in an IconHeight square
        /// inset by IconMargin from the top-left corner.
        /// </summary>
        internal bool auto = false;
        public string Image
        {
            get { return m_image; }
            set
            {
                m_image = value;
                // The measurement uses the current Width, Height and Font, so it reflects the
                // control's state when Image is assigned.
                LetterSize = GetLetterSize(out LetterOffset);
            }
        }
        string m_image = string.Empty;
        public static float IconMargin = WinUtil.REM_0_5; // the distance between the edge of the icon image and the edge of the content area
        public static float IconHeight = WinUtil.REM_1_75; 
        public static float IconFontSize = WinUtil.ICON_SIZE;
        public Size LetterSize = Size.Empty;
        public Size LetterOffset = Size.Empty;
        public IconBox()
        {
            Font = new Font(IxdalinFonts.Icons, IconFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
            LetterSize = GetLetterSize(out LetterOffset);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!string.IsNullOrEmpty(Image))
            {
                using (SolidBrush brush = new SolidBrush(ForeColor))
                {
                    float top = 0;
                    float left = 0;
                    if (auto)
                    {                        
                        top += (Height - LetterSize.Height) / 2.0f;
                        left += (Width - LetterSize.Width) / 2.0f;
                    }
                    else
                    {
                        top = IconMargin;
                        left = IconMargin;
                        top += (IconHeight - LetterSize.Height) / 2.0f;
                        left += (IconHeight - LetterSize.Width) / 2.0f;
                    }
                    // DrawString leaves space before the ink, so the measured offset is subtracted
                    // to put the ink itself at the computed spot. For example, with auto, Height
                    // 40 and a glyph 20 high, top is 10; an offset of 6 moves the draw point to 4.
                    top -= LetterOffset.Height;
                    left -= LetterOffset.Width;
                    e.Graphics.DrawString(Image, Font, brush, new Point((int)Math.Ceiling(left), (int)Math.Ceiling(top)));
                }
            }
        }
        Size GetLetterSize(out Size offset)
        {
            offset = Size.Empty;
            // An empty string or a zero-sized control cannot be rendered, so the size and offset
            // stay empty.
            if (string.IsNullOrEmpty(Image) || Width == 0 || Height == 0)
            {
                return Size.Empty;
            }

            // The bitmap matches the control's size, so ink beyond the control's bounds is not
            // measured.
            Bitmap bmp = new Bitmap(Width, Height);
            Graphics g = Graphics.FromImage(bmp);
            SolidBrush brush = new SolidBrush(Color.Black);
            g.Clear(Color.White);
            g.DrawString(Image, Font, brush, 0, 0);
            brush.Dispose();
            int left = int.MaxValue;
            int right = 0;
            int top = int.MaxValue;
            int bottom = 0;
            for (int i = 0; i < bmp.Height; i++)
            {
                for (int j = 0; j < bmp.Width; j++)
                {
                    Color color = bmp.GetPixel(j, i);
                    // Only a pixel that differs from opaque white counts as glyph ink.
                    if (color != Color.White && color != Color.FromArgb(255, 255, 255, 255))
                    {
                        if (top > i)
                        {
                            top = i;
                        }
                        if (bottom < i)
                        {
                            bottom = i;
                        }
                        if (left > j)
                        {
                            left = j;
                        }
                        if (right < j)
                        {
                            right = j;
                        }
                    }
                }
            }
            // No ink was found, so the glyph is treated as having no size.
            if (top == Int32.MaxValue && bottom == 0)
            {
                return Size.Empty;
            }
            offset = new Size(left, top);
            // Bounds are inclusive: ink in columns 3 to 10 gives a width of 8 and a left offset of
            // 3.
            return new Size(right - left + 1, bottom - top + 1);
        }
    }
}

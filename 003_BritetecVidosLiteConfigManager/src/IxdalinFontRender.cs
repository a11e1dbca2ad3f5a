/*
 * Builds a measurement table for one font family and presents it as an image, an HTML page or C#
 * source. GetFontSize drives everything: for each scale, style and base size it renders candidate
 * pixel sizes and measures the inked height of each with GetLetterHeight. It keeps the candidate
 * nearest the target height and caches the resulting list. Render, FillFontHTML and FillFont only
 * read that cached list, so the family in m_renderText.Font at the first call, set by UpdateFont
 * from the name box, fixes every later output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using TextBox = System.Windows.Forms.TextBox;

namespace Britetec.VidosLite.ConfigManager
{
    public class IxdalinFontRender: Form
    {
        public class FontInfo
        {
            public Font Font;
            public int LetterHeight;
            public int LetterOffsetTop;
            public FontInfo(Font font, int letterHeight, int letterOffsetTop)
            {
                this.Font = font;
                this.LetterHeight = letterHeight;
                this.LetterOffsetTop = letterOffsetTop;
            }
        }

        /// <summary>
        /// One chosen measurement: REM is the base size over 16, DefinedLetterHeight the target
        /// pixel height, LetterHeight and LetterOffset the measured ink span and its top row,
        /// FontSize the chosen pixel size and FontSizeTotal the font's line height.
        /// </summary>
        public struct FontData
        {
            public string Scale;
            public float ScaleNumeric;
            public FontFamily FontFamily;
            public string FontFamilyName;
            public FontStyle Style;
            public float REM;
            public float DefinedLetterHeight;
            public float LetterHeight;
            public float LetterOffset;
            public float FontSize;
            public float FontSizeTotal;

            public FontData(float scale, FontFamily fontFamily, FontStyle style, float rem, float letterDefined, float letterHeightMeasured, float letterOffset, float fontSize, float fontSizeTotal)
            {
                this.ScaleNumeric = scale;
                // Label used for grouping and headers; scale 1.5 becomes "@1.5x " including the
                // trailing space.
                this.Scale = String.Format("@{0:0.###}x ", scale);
                this.Style = style;
                this.REM = rem;
                this.FontFamily = fontFamily;
                this.FontFamilyName = fontFamily.Name;
                this.DefinedLetterHeight = letterDefined;
                this.LetterHeight = letterHeightMeasured;
                this.LetterOffset = letterOffset;
                this.FontSize = fontSize;
                this.FontSizeTotal = fontSizeTotal;
            }
        }


        static string foxtext = "";
        Random rnd = new Random();
        /// <summary>
        /// Left margin of each measured row in Render; headers are drawn at x = 0.
        /// </summary>
        float xOffset = 5;
        private Bitmap bm;

        const float Size_1REM = 16;
        /// <summary>
        /// Six scales × three styles × ten sizes gives the 180 entries GetFontSize produces.
        /// </summary>
        float[] Scales = new float[6] {0.625f,0.75f,1,1.5f,2, 3};
        /// <summary>
        /// Base sizes in pixels at 1 rem = 16 px, so 12 becomes 0.75 rem.
        /// </summary>
        float[] Sizes = new float[10] { 8, 9, 10, 11, 12, 14, 16, 20, 24,32 };
        FontStyle[] Styles = new FontStyle[3] { FontStyle.Regular, FontStyle.Bold, FontStyle.Italic };

        private System.ComponentModel.IContainer components;
        private PictureBox m_image;
        private Design.IxdalinStyle2018.Button button1;
        private Design.IxdalinStyle2018.Button button2;
        private Design.IxdalinStyle2018.Button button3;
        private TextBox m_fontName;
        private Design.IxdalinStyle2018.Button button4;
        private TextBox m_renderText;
        private TextBox m_testString;

        /// <summary>
        /// InitializeComponent must run first because the remaining lines touch its controls; the
        /// direct UpdateFont call applies the initial name in the font box.
        /// </summary>
        public IxdalinFontRender()
        {
            InitializeComponent();
            bm = new Bitmap(100,100);
            m_image.Image = bm;
            this.m_renderText.Text = foxtext;
            this.m_testString.Text ="XYZ" ;
            this.m_fontName.TextChanged += UpdateFont;
            this.UpdateFont(null, null);
        }

        /// <summary>
        /// When IxdalinFonts finds no family for the typed name, the form's own family is used;
        /// both text boxes then share one new Font that keeps the previous size and unit.
        /// </summary>
        private void UpdateFont(object sender, EventArgs e)
        {
            FontFamily fam = IxdalinFonts.GetFontFamily(m_fontName.Text);
            if (fam == null) {
                fam = this.Font.FontFamily;
            }

            this.m_renderText.Font = this.m_testString.Font = new Font(fam, this.m_renderText.Font.Size, this.m_renderText.Font.Unit);
        }
        
        /// <summary>
        /// Rows are grouped by family, scale label and style, each group opening with a highlighted
        /// header row; the last cell shows the sample text at the chosen pixel size.
        /// </summary>
        void FillFontHTML(StringBuilder sb)
        {
            sb.AppendLine("<html><head><title>FONTS</title><link rel=\"stylesheet\" type=\"text/css\" href=\"fonts.css\"><link rel=\"stylesheet\" type=\"text/css\" href=\"bootstrap.min.css\"></head><body><table class=\"table table-striped\">");
            sb.AppendLine("<thead class=\"thead-dark\"><tr><th scope=\"col\">Size [rem]</th><th scope=\"col\">Font size[px]</th><th scope=\"col\">Letter height [px]</th><th scope=\"col\">Offset top[px]</th><th scope=\"col\">Font height[px]</th><th></th></tr></thead>");
            sb.AppendLine("<tbody>");
            foreach (var fontgroup in GetFontSize().GroupBy(x => x.FontFamilyName + " " + x.Scale + " " + x.Style.ToString()))
            {
                sb.AppendFormat("<tr class=\"table-primary\"><td colspan=\"6\">{0}</td></tr>", fontgroup.Key);
                foreach (var f in fontgroup)
                {
                    string str = "<tr><td>{0:0.###}</td><td>{1:0}</td><td>{2:0}</td><td>{3:0}</td><td>{4:0}</td><td style=\"font-family: '{5}'; font-size: {6}px;\">{7}</td></tr>";
                    string tr = String.Format(str,
                        f.REM, 
                        Math.Ceiling( f.FontSize),
                        f.LetterHeight,
                        f.LetterOffset,
                        Math.Ceiling(f.FontSizeTotal),
                        f.FontFamilyName +" "+ f.Style.ToString(),
                    f.FontSize,
                        this.m_renderText.Text);
                    sb.AppendLine(tr);
                }
            }
            sb.AppendLine("</tbody>");
            sb.AppendLine("</table></body></html>");

        }

        /// <summary>
        /// Style Regular with size 0.75 yields "Regular_0_750" when the culture's decimal separator
        /// is a dot.
        /// </summary>
        string GetRemName(float size, FontStyle style)
        {
            return String.Format("{0}_{1:0.000}", style.ToString(), size).Replace(".", "_");
        }

        /// <summary>
        /// Emits C# source: an interface with one dictionary property per style, one sealed class
        /// per scale, and IxdalinFontsScaled mapping each scale to an instance of its class.
        /// Invariant culture keeps a dot as the decimal separator in the generated literals.
        /// </summary>
        private void FillFont(StringBuilder sb)
        {
            sb.AppendLine("public interface IIxdalinFont {\r\n");
            foreach (var e in Styles)
            {
                sb.AppendLine("\tDictionary<float, FontInfo> " + e.ToString() + " { get; }");
            }
            sb.AppendLine("}\r\n");

            var fontsByGroup = this.GetFontSize().GroupBy(f => f.ScaleNumeric);
            Dictionary<float, string> interfaceclassName = new Dictionary<float, string>();

            foreach (var fontgroup in fontsByGroup)
            {
                // Spaces and dots are stripped, so family "A B" at scale 1.5 gives "ABScale15" and
                // at 0.625 gives "ABScale0625".
                string scaleClassName = String.Format(CultureInfo.InvariantCulture, "{0}Scale{1:0.###}", 
                    fontgroup.FirstOrDefault().FontFamilyName.Replace(" ", "")
                    ,fontgroup.Key).Replace(".","");
                // The scale key is unique per group, so Add cannot collide here.
                interfaceclassName.Add(fontgroup.Key, scaleClassName);
                sb.AppendLine("public sealed class " + scaleClassName + " : IIxdalinFont {\r\n");
                foreach (var e in Styles)
                {
                    sb.AppendLine("");
                    string varName = String.Format("m_{0}", e.ToString());
                    sb.AppendLine("\t Dictionary<float, FontInfo> " + varName + " = new  Dictionary<float, FontInfo>(){");

                    foreach (var f in fontgroup.Where(f=> f.Style == e))
                    {
                        string list = String.Format(CultureInfo.InvariantCulture, "new FontInfo(new Font(\"{0}\", {1:0.0}f, FontStyle.{2}), (int){3}, (int){4})", f.FontFamilyName, f.FontSize, f.Style.ToString(), (int)f.LetterHeight, (int)f.LetterOffset);
                        sb.AppendLine("\t\t{" + String.Format(CultureInfo.InvariantCulture, "{0:0.###}f", f.REM) + ", " + list + "},");
                    }
                    sb.AppendLine("\t };");
                    sb.AppendLine("\t public Dictionary<float, FontInfo> " + e.ToString() + " { get {return "+varName+"; } }");
                }
                sb.AppendLine("}");
            }

            sb.AppendLine("public sealed class IxdalinFontsScaled {\r\n");
            sb.AppendLine("\tpublic static Dictionary<float, IIxdalinFont> Fonts = new  Dictionary<float, IIxdalinFont>(){");

            foreach (var e in interfaceclassName)
            {
                sb.AppendLine("\t\t{" + String.Format(CultureInfo.InvariantCulture, "{0:0.000}f", e.Key) + ", new " + e.Value + "()},");
            }
            sb.AppendLine("\t};");


            sb.AppendLine("}");
        }

        /// <summary>
        /// Draws every cached measurement into a fresh bitmap the size of the picture box, each row
        /// advancing by the font's line height, while tracking the widest measured row.
        /// </summary>
        void Render()
        {
            float maxfontwidth = 0;

            // The image is detached before the old bitmap is disposed so the picture box never
            // holds a disposed bitmap.
            this.m_image.Image = null;

            if (bm!=null)
            { 
            bm.Dispose();
            }
            bm = new Bitmap(this.m_image.Width, this.m_image.Height);
            float currectPosition = 0;
            using (Graphics graph = Graphics.FromImage(bm)) {
                graph.Clear(Color.White);
                var fontlist = this.GetFontSize();
                using (SolidBrush sb = new SolidBrush(Color.Black)) {
                    string currentScale = null;
                    // A value that matches none of the three Styles, so together with the null
                    // scale the first entry always gets a header.
                    FontStyle cstyle = (FontStyle)255;

                    foreach (var f in fontlist) {
                        bool showheader = false;
                        if (currentScale != f.Scale) {
                            showheader = true;
                        }
                        if (f.Style != cstyle)
                        {
                            showheader = true;
                        }
                        if (showheader)
                        {
                            float fontsize = Size_1REM;
                            using (var test = new Font(f.FontFamily, fontsize, f.Style, GraphicsUnit.Pixel)) {
                                graph.DrawString(f.FontFamilyName + " " + f.Style + " " + f.Scale, test, sb, 0, currectPosition + this.Font.Height);
                            }
                            // A header takes three times 16 px, i.e. 48 px of vertical space.
                            currectPosition += fontsize * 3;
 
                        }
                        currentScale = f.Scale;
                        cstyle = f.Style;

                        using (var test = new Font(f.FontFamily, f.FontSize, f.Style, GraphicsUnit.Pixel)) {
                            var renderingtext = String.Format("Size: {0:0.00}rem Height: {1:0}px Offset top: {2:0}px Font size: {3:0.##}px Font height: {4:0.##}px ", f.REM, f.LetterHeight, f.LetterOffset, f.FontSize, f.FontSizeTotal) + this.m_renderText.Text;
                            graph.DrawString(renderingtext, test, sb, this.xOffset, currectPosition );


                            var size = TextRenderer.MeasureText(renderingtext, test, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPadding);
                            var fstringwidth = size.Width;
                            if (fstringwidth > maxfontwidth) {
                                maxfontwidth = fstringwidth;
                            }

                            currectPosition += f.FontSizeTotal;
                        }
                    }
                }
            }
            // If the content does not fit, the box is resized to it and Render runs again; the
            // font list is cached, so the second pass measures the same extent, fits, and takes
            // the else branch.
            if (m_image.Height < (int) currectPosition || m_image.Width < ( int ) maxfontwidth) {
                this.m_image.Height =  ( int ) currectPosition;
                this.m_image.Width =  ( int ) maxfontwidth;
                Render();
            }

            else {
                this.m_image.Image = bm;
                this.m_image.Invalidate();
            }
        }

        List<FontData> fonts;

        /// <summary>
        /// Built on the first call and returned unchanged afterwards. For base size 14 at scale 1.5
        /// the target is ceil(21) = 21 px, candidates 21 through 31 px are tried (below 31.5), and
        /// REM is 14/16 = 0.875.
        /// </summary>
        public List<FontData> GetFontSize()
        {

            if (fonts != null)
            {
                return fonts;
            }
            Graphics g = this.CreateGraphics();
            g.TextRenderingHint = TextRenderingHint.SystemDefault;

            StringFormat temp = StringFormat.GenericTypographic;
            temp.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

            g.PageUnit = GraphicsUnit.Pixel;

            fonts = new List<FontData>();
            foreach (float scale in this.Scales)
            {
                foreach (FontStyle style in this.Styles)
                {
                    foreach ( float w in this.Sizes)
                    {
                        
                        float heightStart = ( float ) Math.Ceiling(w  * scale);

                        List<FontData> list = new List<FontData>();
                        // Even the smallest target, ceil(8 × 0.625) = 5, yields candidates 5, 6
                        // and 7, so the list is never empty.
                        for (float cheight = heightStart; cheight  < heightStart *1.5f; ++cheight)
                        {
                            using (Font f = new Font(this.m_renderText.Font.FontFamily, cheight, style, GraphicsUnit.Pixel))
                            {
                                float offset;
                                list.Add(new FontData(scale, f.FontFamily, style, w / Size_1REM, heightStart, GetLetterHeight(f,out offset), offset, cheight, f.GetHeight()));
                            }
                        }


                        FontData data = new FontData();
                        float devisionScore = float.MaxValue;

                        // Strict < keeps the first, smaller pixel size when two candidates are
                        // equally close to the target.
                        foreach (FontData d in list)
                        {
                            var current = Math.Abs(d.DefinedLetterHeight - d.LetterHeight);
                            if (current<devisionScore)
                            {
                                devisionScore = current; data = d;
                            }
                        }
                        fonts.Add(data);
                    }
                }
            }
            return this.fonts;

        }

        /// <summary>
        /// Renders into a square bitmap of 120 pixels, or of the font's line height where that is
        /// larger, and scans for non-white pixels. The result is the inked row span,
        /// bottom − top + 1, and offset receives the top row.
        /// </summary>
        private float GetLetterHeight(Font f, out float offset)
        {
            offset = -1;
            int side = Math.Max(120, (int)Math.Ceiling(f.GetHeight()));
            Bitmap bm = new Bitmap(side, side);

            Graphics g = Graphics.FromImage(bm);
            SolidBrush brush = new SolidBrush(Color.Black);
            g.Clear(Color.White);
            g.DrawString("",f,brush , 0,0);
            brush.Dispose();
            // Despite the names, max ends as the topmost inked row and min as the bottom-most.
            int max = int.MaxValue;
            int min = 0;
            for (int h = 0; h< bm.Height; ++h)
            {
                for (int w= 0; w<bm.Width; ++w)
                {
                    var pixel = bm.GetPixel(w, h);
                    if (  pixel != Color.White && pixel != Color.FromArgb(255,255,255,255))
                    {
                        if (max > h) max = h;
                        if (min < h) min = h;
                    }
                }
            }


            // With no inked pixel the result is 0 and offset stays -1. Ink on rows 3 to 14 gives
            // 14 + 1 − 3 = 12 with offset 3.
            if (max == int.MaxValue && min==0)
            return 0;

            offset = ( float ) max;
            return min+1 - max;

        }

        /// <summary>
        /// Generated source is built only after the user confirms a file name.
        /// </summary>
        private void onSaveCS(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "HTML page (*.html)|*.html*";
           

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                FillFont(sb);
                System.IO.File.WriteAllText(sfd.FileName, sb.ToString());
            }
        }

        private void onSaveHTML(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "HTML page (*.html)|*.html*";
           

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                FillFontHTML(sb);
                System.IO.File.WriteAllText(sfd.FileName, sb.ToString());
            }
        }

        /// <summary>
        /// Saves whatever bm holds: the 100×100 bitmap from the constructor until Render has
        /// replaced it.
        /// </summary>
        private void onSavePNG(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Image (*.png)|*.png*";

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                bm.Save(sfd.FileName, ImageFormat.Png);
            }
        }

        private void OnRender(object sender, EventArgs e)
        {
            Render();
           
        }

        /// <summary>
        /// Disposes the designer container when disposing is true, then lets Form release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_image = new PictureBox();
            this.button1 = new Design.IxdalinStyle2018.Button();
            this.button2 = new Design.IxdalinStyle2018.Button();
            this.button3 = new Design.IxdalinStyle2018.Button();
            this.m_fontName = new TextBox();
            this.button4 = new Design.IxdalinStyle2018.Button();
            this.m_renderText = new TextBox();
            this.m_testString = new TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_image)).BeginInit();
            this.SuspendLayout();
            // 
            // m_image
            // 
            this.m_image.Location = new Point(13, 43);
            this.m_image.Name = "m_image";
            this.m_image.Size = new Size(959, 706);
            this.m_image.TabIndex = 0;
            this.m_image.TabStop = false;
            // 
            // button1
            // 
            this.button1.Location = new Point(283, 13);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Save PNG";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.onSavePNG);
            // 
            // button2
            // 
            this.button2.Location = new Point(364, 12);
            this.button2.Name = "button2";
            this.button2.Size = new Size(75, 23);
            this.button2.TabIndex = 2;
            this.button2.Text = "Save HTML";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.onSaveHTML);
            // 
            // button3
            // 
            this.button3.Location = new Point(445, 12);
            this.button3.Name = "button3";
            this.button3.Size = new Size(75, 23);
            this.button3.TabIndex = 3;
            this.button3.Text = "Save CS";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.onSaveCS);
            // 
            // m_fontName
            // 
            this.m_fontName.Location = new Point(13, 12);
            this.m_fontName.Name = "textBox1";
            this.m_fontName.Size = new Size(181, 20);
            this.m_fontName.TabIndex = 4;
            this.m_fontName.Text = "Ixdalin Sans Regular";
            // 
            // button4
            // 
            this.button4.Location = new Point(201, 12);
            this.button4.Name = "button4";
            this.button4.Size = new Size(75, 23);
            this.button4.TabIndex = 5;
            this.button4.Text = "Render";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new EventHandler(this.OnRender);
            // 
            // m_renderText
            // 
            this.m_renderText.Location = new Point(563, 12);
            this.m_renderText.Name = "m_renderText";
            this.m_renderText.Size = new Size(220, 20);
            this.m_renderText.TabIndex = 6;
            // 
            // m_testString
            // 
            this.m_testString.Location = new Point(790, 12);
            this.m_testString.Name = "m_testString";
            this.m_testString.Size = new Size(182, 20);
            this.m_testString.TabIndex = 7;
            // 
            // IxdalinFontRender
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new Size(984, 761);
            this.Controls.Add(this.m_testString);
            this.Controls.Add(this.m_renderText);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.m_fontName);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.m_image);
            this.Name = "IxdalinFontRender";
            this.Text = "Form1";
            ((System.ComponentModel.ISupportInitialize)(this.m_image)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

namespace Britetec.VidosLite.ConfigManager.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;

    /// <summary>
    /// Overlay drawn over a snapshot, given by the page's "overlay" attribute: items separated by
    /// ';', each either a line "x1,y1,x2,y2" or a label "x,y,text", coordinates in percent of the
    /// picture. For example "50,0,50,100;0,50,100,50" draws a cross through the centre.
    /// </summary>
    public class OverlaySchema
    {
        public class Item
        {
            public PointF From;
            public PointF To;
            public string Text;
        }

        public List<Item> Items { get; } = new List<Item>();

        /// <summary>
        /// Rotation of the whole overlay about the picture centre, in degrees.
        /// </summary>
        public int Rotate { get; set; }

        /// <summary>
        /// Returns null for an empty text or when no item could be read.
        /// </summary>
        public static OverlaySchema Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            OverlaySchema schema = new OverlaySchema();
            foreach (string entry in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(',');
                float[] v = new float[4];
                int count = 0;
                while (count < parts.Length && count < 4 && float.TryParse(parts[count].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[count]))
                    count++;
                if (count == 4 && parts.Length == 4)
                    schema.Items.Add(new Item { From = new PointF(v[0], v[1]), To = new PointF(v[2], v[3]) });
                else if (count >= 2 && parts.Length > 2)
                    schema.Items.Add(new Item { From = new PointF(v[0], v[1]), Text = string.Join(",", parts, 2, parts.Length - 2) });
            }
            return schema.Items.Count > 0 ? schema : null;
        }
    }

    /// <summary>
    /// Draws an overlay schema onto a picture of the given size.
    /// </summary>
    public static class Overlays
    {
        public static void Draw(Graphics g, int width, int height, Font font, OverlaySchema schema)
        {
            if (schema == null)
                return;
            var state = g.Save();
            try
            {
                g.TranslateTransform(width / 2f, height / 2f);
                g.RotateTransform(schema.Rotate);
                g.TranslateTransform(-width / 2f, -height / 2f);
                Func<PointF, PointF> toPicture = p => new PointF(p.X * width / 100f, p.Y * height / 100f);
                using (Pen pen = new Pen(Color.Yellow, 2f))
                {
                    foreach (OverlaySchema.Item item in schema.Items)
                    {
                        if (item.Text == null)
                            g.DrawLine(pen, toPicture(item.From), toPicture(item.To));
                        else
                            g.DrawString(item.Text, font, Brushes.Yellow, toPicture(item.From));
                    }
                }
            }
            finally
            {
                g.Restore(state);
            }
        }
    }
}

/*
 * Draws one frame of an image strip, a single icon-font glyph, or an empty outline, and can paint
 * a coloured header band across the top. Setting the strip, its frame count or HasRegion goes
 * through OnImagesChanged or UpdateRegion, which reshape or resize the control and then repaint.
 * ImageIndex picks both the frame and, in icon mode, the glyph colour. IconPos is a static helper
 * that centres a glyph in a rectangle.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.VdnAppearance;

namespace Britetec.Forms
{
  [System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.PictureBox))] 
  public class ImageControl : System.Windows.Forms.Control
  {
    /// <summary>
    /// Holds the strip and its frame geometry; every image property reads or writes it, and OnPaint
    /// and UpdateRegion take frame sizes from it.
    /// </summary>
    protected ImageSet m_images = new ImageSet();
    private bool m_hasRegion = false;
    protected int m_imageIndex = 0;
    /// <summary>
    /// Set by Dispose so that a paint arriving during teardown returns at once.
    /// </summary>
    private bool m_disposed = false;
    private string m_icon = null;
    private Color[] m_colors = null;
    private Color m_headerColor = Color.Empty;
    private int m_headerHeight = 0;

    /// <summary>
    /// Per-frame glyph colours; with no explicit array set, the shared ColorScheme array is
    /// returned instead.
    /// </summary>
    internal Color[] Colors {
      get { 
        if (m_colors != null) {
          return m_colors; 
        }
        return ColorScheme.ImageControlColors;
      }
      set { 
        m_colors = value; 
      }
    }

    public string Icon {
      get { return m_icon; }
      set { 
        m_icon = value; 
        // Glyphs only render with the icon font, so any other font is replaced by it at ICON_SIZE
        // pixels; an existing icon font keeps its size.
        if (Font.FontFamily != IxdalinFonts.Icons) {
          Font = new Font(IxdalinFonts.Icons, WinUtil.ICON_SIZE, FontStyle.Regular, GraphicsUnit.Pixel);
        }
        Invalidate();
      }
    }

    public ImageControl() : base() 
    {
      // Opaque means no background erase is done for the control, which is why OnPaint clears the
      // whole area itself.
      this.SetStyle(ControlStyles.Opaque | ControlStyles.FixedWidth | ControlStyles.FixedHeight | ControlStyles.AllPaintingInWmPaint, true);
    }

    [System.ComponentModel.DefaultValue(false)]
    public bool HasRegion
    {
      get { return this.m_hasRegion; }
      set 
      { 
        this.m_hasRegion = value; 
        this.UpdateRegion();
      }
    }

    /// <summary>
    /// An image strip given as an image instead of a resource name; magenta is transparent.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public Image ImageSet
    {
      set
      {
        this.m_images.SetRawImageSet(value, Color.Magenta);
        this.OnImagesChanged();
      }
    }

    [System.ComponentModel.Editor(typeof(ImageEditor), typeof(UITypeEditor))]
    [System.ComponentModel.Description("Resourcename of a imagestrip")]
    public string Images
    {
      get { return this.m_images.ResourceName; }
      set 
      { 
        this.m_images.ResourceName = value;
        this.OnImagesChanged();
      }
    } 

    public int ImageCount
    {
      get { return this.m_images.ImageCount; }
      set
      {
        this.m_images.ImageCount = value;
        this.OnImagesChanged();
      }
    }

    [System.ComponentModel.DefaultValue(false)]
    public int ImageIndex
    {
      get { return this.m_imageIndex; }
      set 
      {
        // Clamps into range: ImageCount 4 and value 9 gives 3. With an icon set the upper clamp is
        // skipped, so the index may exceed the frame count and still select a colour. With zero
        // frames and no icon, the clamp gives -1.
        if (value != this.m_imageIndex) {
          this.m_imageIndex = value;
          if (this.m_imageIndex < 0) { 
            this.m_imageIndex = 0; 
          }
          if (this.m_imageIndex >= this.ImageCount && this.m_icon == null) { 
            this.m_imageIndex = this.ImageCount - 1; 
          }
          this.Invalidate();
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      // Set before the base call so any paint triggered during disposal sees the flag.
      this.m_disposed = true;
      base.Dispose(disposing);
    }

    protected void UpdateRegion()
    {
      // Without a strip there is neither a frame size nor a mask to apply, so the current shape
      // and size stay as they are.
      if (m_images.IsEmpty) {
        return;
      }
      if (this.HasRegion)
      {
        // The shape comes from the last frame's rectangle of the raw strip, with magenta as the
        // colour passed for exclusion.
        this.Region = BitmapToRegion.Convert((Bitmap)this.m_images.RawImageSet, m_images.ImageRectangle(m_images.ImageCount-1), Color.Magenta);
      }
      else 
      {
        this.Region = null;
        // Without a custom region the control snaps to the size of one frame.
        this.Size = this.m_images.ImageSize;
      }
    }

    /// <summary>
    /// Only stores the values; nothing is invalidated, so the band appears on the next repaint.
    /// </summary>
    public void SetHeader(Color color, int height)
    {
      m_headerColor = color;
      m_headerHeight = height;
    }

    protected void OnImagesChanged()
    {
      this.UpdateRegion();
      this.Invalidate();
    }
    
    protected override void OnPaint(PaintEventArgs pe)
    {
      // catch the flicker-problem and disable redrawing
      if (m_disposed || !this.IsHandleCreated || this.Handle == IntPtr.Zero)
        return;

      // Order matters: background first, then frame or glyph, then the header band, so the band
      // covers the top rows of whatever was drawn.
      pe.Graphics.Clear(this.BackColor);
      if (m_images.IsEmpty) {
        if (string.IsNullOrEmpty(m_icon))
        {
          using (Pen pen = new Pen(this.ForeColor)) {
            pe.Graphics.DrawRectangle(pen, this.ClientRectangle);
        }
      }
        else
        {                    
          // draw icon 
          Color sc = ForeColor;
          if (Colors != null) {
            // An index past the colour array, or -1, falls back to the first colour; an empty
            // array keeps ForeColor.
            if (ImageIndex != -1 && ImageIndex < Colors.Length) {
              sc = Colors[ImageIndex];
            } else if (Colors.Length > 0) {
              sc = Colors[0];
            }
          }
          using (Brush brush = new SolidBrush(sc)){
            pe.Graphics.DrawString(m_icon, Font, brush, IconPos(ClientRectangle, pe.Graphics, m_icon, Font));
          }
        }
      }
      else {
        m_images.Draw(pe.Graphics, ImageIndex);
      }
      if (m_headerHeight > 0) {
        using (Brush brush = new SolidBrush(m_headerColor)) {
          pe.Graphics.FillRectangle(brush, 0, 0, Width, m_headerHeight);
        }
      }
    }

    /// <summary>
    /// Centres the measured string in target, flooring horizontally and ceiling vertically, then
    /// shifts both axes by descent divided by line spacing times the font size. Example: target
    /// 32×32 and measured 20×24 give offsets 6 and 4; with descent 400, line spacing 2000 and size
    /// 16, both get 3.2 more, truncated by the int cast.
    /// </summary>
    internal static Point IconPos(Rectangle target, Graphics g, string icon, Font iconFont) { 
      double x = target.X;
      double y = target.Y; 

      // height of icon
      SizeF size = g.MeasureString(icon, iconFont);

      // Text height from tops of ascender to decender
      int lineSpacing = iconFont.FontFamily.GetLineSpacing(FontStyle.Regular);
      int cellAscent = iconFont.FontFamily.GetCellAscent(FontStyle.Regular);
      int cellDescent = iconFont.FontFamily.GetCellDescent(FontStyle.Regular);

      // Horizontal position
      x += Math.Floor((target.Width - size.Width) / 2);
      // Vertical position, calc relative offset
      y += Math.Ceiling((target.Height - size.Height) / 2);

      // calc relative offset
      x += (((float)cellDescent/(float)lineSpacing) * (float)iconFont.Size);
      y += (((float)cellDescent/(float)lineSpacing) * (float)iconFont.Size);
      return new Point((int)x, (int)y);
    }
  }
}

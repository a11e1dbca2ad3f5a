using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System;
using System.Collections;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls
{
  /// <summary>
  /// Zusammenfassung für MotionTracker.
  /// </summary>
  public class MotionTracker : System.Windows.Forms.UserControl
  {
    Rect m_visibleAreaRect;
    private System.ComponentModel.Container components;
    ArrayList m_motionTrackerItemList;
    public MotionTracker()
    {
      // Dieser Aufruf ist für den Windows Form-Designer erforderlich.
      InitializeComponent();

      // Double buffering with all painting in WM_PAINT avoids flicker when a new packet triggers
      // Refresh.
      this.SetStyle(ControlStyles.UserPaint|ControlStyles.ResizeRedraw|ControlStyles.AllPaintingInWmPaint|ControlStyles.DoubleBuffer, true);
      m_motionTrackerItemList = new ArrayList();
      m_visibleAreaRect = new Rect(0, 0, this.Width, this.Height);

      this.Resize += new EventHandler(OnResize);
    } // MotionTracker

    /// <summary>
    /// Die verwendeten Ressourcen bereinigen.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Erforderliche Methode für die Designerunterstützung.
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent()
    {
      // 
      // MotionTracker
      // 
      this.BackColor = System.Drawing.SystemColors.WindowText;
      this.Name = "MotionTracker";
      this.Size = new System.Drawing.Size(100, 100);

    } // private void InitializeComponent()

    #region Befehle
    /// <summary>
    /// Löscht Inhalt des Controles
    /// </summary>
    public void ClearWidget( )
    {
      m_motionTrackerItemList.Clear();
      this.Refresh();
    } // ClearWidget

    /// <summary>
    ///   Hängt vom Controllobjekt angenommene Daten nun an die Collection und stellt diese dar.
    /// </summary>
    /// <param name="arr"></param>
    public void AppendItem(byte[] arr)
    {
      // A packet shorter than the header is dropped and the previous objects stay on screen.
      if (arr.Length < 4)
      {
        return;
      }
      // Each packet replaces the whole list, so only the objects of the latest packet are drawn.
      m_motionTrackerItemList.Clear();
      // The first 4 bytes are a header that is skipped; each object is a 16-byte record of eight
      // 16-bit big-endian fields, and a trailing partial record is ignored. Example: 40 bytes give
      // (40-4)/16 = 2 objects.
      int count = (arr.Length - 4) / 16;

      int tupleLength = 16;
      int j = 4;

      for (int i = 0; i < count; i++)
      {
        // The cast to short keeps both bytes, so each value ends up in the range -32768 to
        // 32767.
        int inumber = (short)(arr[ j+ 0] << 8 | (arr[ j + 1]));
        int isize = (short)(arr[ j + 2] << 8 | (arr[ j + 3]));
        int itemp1 = (short)(arr[ j + 4] << 8 | (arr[ j + 5]));
        int itemp2 = (short)(arr[ j + 6] << 8 | (arr[ j + 7]));
        int iVelX = (short)(arr[ j +8] << 8 | (arr[ j + 9]));
        int iVelY = (short)(arr[ j+ 10] << 8 | (arr[ j + 11]));
        int iPosX = (short)(arr[ j + 12] << 8 | (arr[ j + 13]));
        int iPosY = (short)(arr[ j + 14] << 8 | (arr[ j + 15]));
        
        j += tupleLength;

        m_motionTrackerItemList.Add(new MotionTrackerItem(inumber,
                                                          isize,
                                                          itemp1, 
                                                          itemp2,
                                                          iVelX,
                                                          iVelY,
                                                          iPosX,
                                                          iPosY));
      } // end for all tuples
      this.Refresh();
    } // AppendItem

    /// <summary>
    ///   Methode für die Größenveränderung.
    ///
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnResize(object sender, EventArgs e)
    {
      // Only the stored area is updated; ResizeRedraw set in the constructor causes the repaint.
      m_visibleAreaRect.Left = 0;
      m_visibleAreaRect.Top = 0;
      m_visibleAreaRect.Right = this.Width;
      m_visibleAreaRect.Bottom = this.Height;

    } // private void OnResize(object sender, EventArgs e)

    /// <summary>
    /// Converts degrees to radians.
    /// </summary>
    private const double fact = Math.PI/180.0;

    /// <summary>
    /// Wird gerufen, wenn das Control gezeichnet werden soll.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPaint( PaintEventArgs e )
    {
      Graphics g = e.Graphics;

      int pixelWidth = m_visibleAreaRect.Width;
      int pixelHeight = m_visibleAreaRect.Height;

      // Positions are scaled on a 22 by 18 grid to the control size. Example: a 220 pixel wide
      // control gives magX = 10, so IPosX 5 is drawn at x = 50.
      double magX = (double)pixelWidth / 22.0;
      double magY = (double)pixelHeight / 18.0;

      int vectorMagnitude = 24;
      
      System.Drawing.Pen curPen = null;
      int itemCounter = 0;
      MotionTrackerItem item;
      // draw item rectangles
      System.Collections.IEnumerator en = m_motionTrackerItemList.GetEnumerator();
      while (en.MoveNext())
      {
        item =(MotionTrackerItem)en.Current;
        // The first five objects get red, green, blue, magenta and yellow in packet order; all
        // later ones are black.
        switch (itemCounter )
        {
          case 0: curPen = new System.Drawing.Pen(Color.Red, 1.0f);
                  break;
          case 1: curPen = new System.Drawing.Pen(Color.Green, 1.0f);
                  break;
          case 2: curPen = new System.Drawing.Pen(Color.Blue, 1.0f);
                  break;
          case 3: curPen = new System.Drawing.Pen(Color.Magenta, 1.0f);
                  break;
          case 4: curPen = new System.Drawing.Pen(Color.Yellow, 1.0f);
                  break;
          default:curPen = new System.Drawing.Pen(Color.Black, 1.0f);
                  break;
        }


        int x = (int)((double)item.IPosX * magX);
        int y = (int)((double)item.IPosY * magY);

        // The clamp never changes the width because it starts at 4, so every dot is 4 pixels
        // across.
        int width = 4; 
        if (width> 20)
        {
          width = 20;
        }
        else
        {
          if (width< 4)
          {
            width = 4;
          }
        }

        g.DrawEllipse(curPen, x-(width/2), y-(width/2), width, width);
        // The sum is computed in double so squaring cannot overflow int.
        double mag = (double)item.IVelX*item.IVelX + (double)item.IVelY*item.IVelY;
        if (mag < 0)
        {
          mag = 1.0;
        }
        mag = Math.Sqrt(mag);
        // A floor of 1 avoids dividing by zero when both velocities are 0.
        if (mag < 1.0)
        {
          mag = 1.0;
        }

        // The velocity is scaled to a fixed arrow length of 24 pixels, keeping only its direction.
        // Example: velocity (3,4) has magnitude 5 and gives (14,19) after truncation.
        int u = (int)((float)item.IVelX * (float)vectorMagnitude/mag);
        int v = (int)((float)item.IVelY * (float)vectorMagnitude/mag);

        // A zero vector draws no arrow, only the dot.
        if ((Math.Abs(u) > 0) || (Math.Abs(v) > 0))
        {
          // vector exists
          int x1 = x+u;
          int y1 = y+v;

          g.DrawLine(curPen, x, y, x1, y1);

          double f = Math.Atan2((double) (y1-y), (double)(x1-x));
          // The two 8 pixel strokes at 135 and 225 degrees from the arrow direction form the
          // arrowhead.
          DrawLinePolar(g, curPen, x1, y1, f+((135.0)*fact), 8.0);
          DrawLinePolar(g, curPen, x1, y1, f+((225.0)*fact), 8.0);
        } // end if vector exists
        itemCounter++;
        // Each pen is disposed before the next object so pens do not build up across repaints.
        if (curPen != null)
        {
          curPen.Dispose();
        }
      } // end foreach target
    } // protected override void OnPaint(PaintEventArgs e)

    /// <summary>
    /// Draws a line of length len from (x1,y1) at angle alpha in radians; y grows downwards in
    /// screen coordinates.
    /// </summary>
    private void DrawLinePolar(Graphics g, Pen curPen, int x1,int y1, double alpha, double len)
    {
      int x2 = x1 + (int)(len * Math.Cos(alpha));
      int y2 = y1 + (int)(len * Math.Sin(alpha));
      g.DrawLine(curPen, x1,y1, x2,y2);
    } // private void DrawLinePolar(Graphics g, Pen curPen, int x1,int y1, double alpha, double len)
    #endregion Befehle

  } // public class MotionTracker : System.Windows.Forms.UserControl
} // namespace Britetec.VidosLite.ConfigManager.Controls

/*
 * Shows a borderless, 90% opaque message window centred on screen that draws Msg in 20-pixel bold
 * Arial, centred, and closes on any key release or mouse click. Msg should be set before showing,
 * since OnPaint reads it and setting it does not repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs {
  using Design.IxdalinStyle2018;
  public class TransparentInfoDialog : Form { 
    private string m_msg = "";

    private System.ComponentModel.Container components;

    public string Msg
    {
      get { return m_msg; }
      set { m_msg = value; }
    }

    public TransparentInfoDialog()
    {
      InitializeComponent();

      // The whole form is painted in OnPaint, double-buffered, and repainted on resize so the text
      // stays centred.
      SetStyle(ControlStyles.UserPaint
               | ControlStyles.ResizeRedraw
               | ControlStyles.AllPaintingInWmPaint
               | ControlStyles.DoubleBuffer,
               true
               );

      Font = new Font("Arial", 20, FontStyle.Bold, GraphicsUnit.Pixel, 0);
      
    }


    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// The TransparencyKey of magenta matches no colour used here, because the background is
    /// ControlLightLight and the text is black.
    /// </summary>
    private void InitializeComponent()
    {
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.ClientSize = new System.Drawing.Size(464, 192);
      this.ControlBox = false;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.KeyPreview = true;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "TransparentInfoDialog";
      this.Opacity = 0.9D;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.TransparencyKey = System.Drawing.Color.Magenta;
      this.Click += new System.EventHandler(this.TransparentInfoDialog_Click);
      this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TransparentInfoDialog_KeyUp);

    }
    #endregion

    protected override void OnPaint(PaintEventArgs e)
    {
      Graphics g = e.Graphics;

      StringFormat sf = new StringFormat();
      SizeF s = g.MeasureString(m_msg, Font);

      // Example: with Width 464 and text 200 pixels wide, left is 232 - 100 = 132. Outer Width and
      // Height are used, which match the client area because there is no border.
      int left = (Width / 2) - (int)(s.Width / 2);
      int top = (Height / 2) - (int)(s.Height / 2);

      using (SolidBrush br = new SolidBrush(Color.Black))
      {
        g.DrawString(m_msg, Font, br, left, top, sf);
      }

    }

    private void TransparentInfoDialog_KeyUp(object sender, KeyEventArgs e)
    {
      Close();
    }

    private void TransparentInfoDialog_Click(object sender, EventArgs e)
    {
      Close();
    }
  }
}

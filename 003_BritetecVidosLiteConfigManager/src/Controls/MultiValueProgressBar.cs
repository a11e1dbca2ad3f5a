using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.LayoutManagement;


namespace Britetec.VidosLite.ConfigManager.Controls
{
  /// <summary>
  /// Anzeige von Werten in einem Fortschrittsbalken
  /// </summary>
  public class MultiValueProgressBar : UserControl
  {
    #region Datafields
    private CustomBorder m_customBorder = new CustomBorder();
    private int[] m_value;
    private bool m_valueMargin = true;
    private List<Color> m_valueColor = new List<Color>();
    #endregion Datafields

    #region Properties

    /// <summary>
    /// Individual border object
    /// </summary>
    public CustomBorder CustomBorder { get => m_customBorder; }

    /// <summary>
    /// Abstand der Balken vom Rand
    /// </summary>
    public bool ValueMargin { get => m_valueMargin; set => m_valueMargin = value; }

    /// <summary>
    /// Color property. collection for different values
    /// </summary>
    public List<Color> ValueColor { get => m_valueColor; set => m_valueColor = value; }

    /// <summary>
    /// Array of ints for the different values on
    /// exact one position for the different values on the bar
    /// </summary>
    public int[] Value { get => m_value; set { m_value = value; Refresh(); } }
    #endregion Properties

    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public MultiValueProgressBar()
    {
      InitializeComponent();
      BackColor = IxdalinColors.IxdalinGray25;
    }
    #endregion Constructor

    #region Commands
    /// <summary>
    /// Zeichenroutine
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPaint(PaintEventArgs e)
    {
      Graphics displayGraphics = e.Graphics;
      //Border
      CustomBorder.Paint(e.Graphics, Width, Height);
      //First check, to keep paint save.

      if (Value == null) { return; }
      // Each value needs its own colour, so nothing is drawn while the two lists differ in length,
      // for example while one has been set and the other not yet.
      if (Value.Length != ValueColor.Count) { return; }

      int lineSize = CustomBorder.LineSize;
      float height = Height - lineSize * 2;
      int top = 1;
      int bottom = Height - 1;
      int width = Width - lineSize * 2;
      // The margin leaves one extra pixel between the border and the bars on every side.
      if (ValueMargin == true)
      {
        top++;
        bottom--;
        height -= 2;
        width -= 2;
      }
      for (int i = 0; i < Value.Length; i++)
      {
        // Values are percentages of the inner height. Example: inner height 60 and value 25 give a
        // segment of 15 pixels. Values above 100 are not clamped and run past the top.
        float valueHeight= (int)Math.Round(height * (Value[i] / 100f));
        using (SolidBrush solidbrush = new SolidBrush(ValueColor[i]))
        {
          // The top variable is passed as the x coordinate, so the left edge moves with the margin
          // setting.
          displayGraphics.FillRectangle(solidbrush, top, (bottom - valueHeight), width, valueHeight);
        }
        // Segments stack upwards: each one begins where the previous one ended.
        bottom -= (int)valueHeight;
      }
    }

        /// <summary>
        /// Cleanup
        /// </summary>
        protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null) { components.Dispose(); };
      }
      base.Dispose(disposing);
    }

    #endregion Commands

    #region Layout
    private System.ComponentModel.IContainer components = null;
    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // MultiValueProgressBar
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Name = "MultiValueProgressBar";
      this.Size = new System.Drawing.Size(18, 66);
      this.ResumeLayout(false);
    }
    #endregion //Component Designer generated code
    #endregion Layout
  }
}

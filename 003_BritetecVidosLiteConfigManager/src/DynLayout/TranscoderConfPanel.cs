/*
 * Builds a bordered, read-only panel that shows a transcoder's HTTP and HTTPS ports under a
 * translated, centred title. The constructor stores the sizes and ports, calls InitializeComponent
 * to create a four-column table, and then sizes and positions the header and labels from measured
 * text. The port text boxes are then filled from the stored fields, and the HTTPPort and HTTPSPort
 * setters keep them in step afterwards. Clicking or focusing any label or the header turns the
 * border blue, and OnPaint redraws it in the current colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using IxdalinStyle2018 = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
   public class TranscoderConfPanel : Panel
   {
      private int m_borderSize = 1;

      private int m_HTTPPort = 80;
      /// <summary>
      /// The setter writes the text box, so it can only be used after the constructor has run
      /// InitializeComponent. A negative value resets the field to 80 but shows "Error", so the
      /// getter and the displayed text differ afterwards; ToString reports "Error".
      /// </summary>
      public int HTTPPort
      {
         get { return m_HTTPPort; }
         set
         {
            if (value < 0)
            {
               m_HTTPPort = 80;
               m_transcoderHTTPTextBox.Text = "Error";
               return;
            }
            m_HTTPPort = value;
            m_transcoderHTTPTextBox.Text = value.ToString();
         }
      }

      private int m_HTTPSPort = 443;
      /// <summary>
      /// Works like HTTPPort, with 443 as the fallback for negative values.
      /// </summary>
      public int HTTPSPort
      {
         get { return m_HTTPSPort; }
         set
         {
            if (value < 0)
            {
               m_HTTPSPort = 443;
               m_transcoderHTTPSTextBox.Text = "Error";
               return;
            }
            m_HTTPSPort = value;
            m_transcoderHTTPSTextBox.Text = value.ToString();
         }
      }

      /// <summary>
      /// OnPaint subtracts this from the rectangle's width and height; the default of 1 keeps the
      /// right and bottom edges inside the client area.
      /// </summary>
      public int BorderSize
      {
         get { return m_borderSize; }
         set { m_borderSize = value; }
      }

      private System.Drawing.Color m_borderColor;
      /// <summary>
      /// The setter does not call Invalidate, so a new colour appears only at the next repaint.
      /// </summary>
      public System.Drawing.Color BorderColor
      {
         get { return m_borderColor; }
         set { m_borderColor = value; }
      }

      /// <summary>
      /// Looks up text in the "TranscoderConfPanel" translation context; used for the title and
      /// both label names.
      /// </summary>
      public static string tr(string text)
      {
         return Translator.Translate("TranscoderConfPanel", text);
      }

      /// <summary>
      /// Only this row height stays scaled, because the constructor overwrites the width and
      /// height. For example, a WinScale of 1.5 gives a row height of 37 after the int cast
      /// truncates 37.5.
      /// </summary>
      private int m_transcoderTableRowHeight = ((int)(25 * IxdalinStyle2018.Scale.WinScale));
      private int m_transcoderTableWidth = ((int)(300.0f * IxdalinStyle2018.Scale.WinScale));
      private int m_transcoderTableHeight = (int)(75.0f * IxdalinStyle2018.Scale.WinScale);
      /// <summary>
      /// Index 0 holds the HTTP label and index 1 the HTTPS label; they are filled before
      /// InitializeComponent and reused by ToString.
      /// </summary>
      private string[] m_transcoderLabelsNames = new string[2];
      private string m_transcoderTitle = "";

      private TableLayoutPanel m_layout;
      private Label m_tableHeader;
      private Panel m_tableHeaderPanel;
      private Label m_transcoderHTTPport;
      private Label m_transcoderHTTPSport;
      private TextBox m_transcoderHTTPTextBox;
      private TextBox m_transcoderHTTPSTextBox;

      /// <summary>
      /// The ports are stored directly in the fields, so the setters' negative check does not apply
      /// to the initial values.
      /// </summary>
      public TranscoderConfPanel(int width, int height, int httpPort, int httpsPort)
      {
         m_HTTPPort = httpPort;
         m_HTTPSPort = httpsPort;
         m_transcoderTableWidth = width;
         m_transcoderTableHeight = height;
         this.Paint += OnPaint;
         BorderColor = IxdalinColors2.IxdalinLightGray;
         BackColor = IxdalinColors.IxdalinGray5;
         // The extra 2 pixels leave a one-pixel border on each side, since InitializeComponent
         // places m_layout at (1,1). A width of 300 gives a 302-pixel panel with the table
         // spanning x=1 to 300.
         Width = m_transcoderTableWidth + 2;
         Height = m_transcoderTableHeight + 2;

         m_transcoderLabelsNames[0] = tr("HTTP port");
         m_transcoderLabelsNames[1] = tr("HTTPS port");
         m_transcoderTitle = tr("Transcoder");

         // Must run before the lines below, which size and wire up the controls it creates.
         InitializeComponent();

         m_tableHeaderPanel.Width = m_transcoderTableWidth;
         m_tableHeaderPanel.Height = m_transcoderTableRowHeight;
         m_tableHeaderPanel.MouseClick += new MouseEventHandler(OnClickOnAnyComponent);
         m_tableHeaderPanel.GotFocus += new EventHandler(OnFocusOnAnyComponent);


         m_layout.Width = m_transcoderTableWidth;
         m_layout.Height = m_transcoderTableHeight;

         m_tableHeader.AutoSize = false;
         m_tableHeader.Font = new Font("Tahoma", 12.0f, FontStyle.Regular);
         m_tableHeader.Text = m_transcoderTitle;
         // The title is centred horizontally in the header panel. With a table width of 300 and a
         // label width of 100, it sits at x=100.
         m_tableHeader.Width = (int)(MeasureString.MeasureStringAndFont(m_tableHeader.Text, m_tableHeader.Font).ToSize().Width * 1.05);
         m_tableHeader.Height = MeasureString.MeasureStringAndFont(m_tableHeader.Text, m_tableHeader.Font).ToSize().Height;
         m_tableHeader.Location = new Point((m_transcoderTableWidth-m_tableHeader.Width)/2, (m_transcoderTableRowHeight - m_tableHeader.Height)/2);
         // The minimum size keeps the label from shrinking below its measured text.
         SizeF size = m_tableHeader.CreateGraphics().MeasureString(m_tableHeader.Text, m_tableHeader.Font);
         m_tableHeader.MinimumSize = new Size((int)(size.Width), (int)(size.Height));
         m_tableHeader.ForeColor = IxdalinColors.IxdalinBlack;
         m_tableHeader.BackColor = ColorScheme.GroupBoxHeaderColor;
         m_tableHeader.Anchor = AnchorStyles.None;
            m_tableHeader.MouseClick += new MouseEventHandler(OnClickOnAnyComponent);
            m_tableHeader.GotFocus += new EventHandler(OnFocusOnAnyComponent);

            m_transcoderHTTPport.Text = m_transcoderLabelsNames[0];
         m_transcoderHTTPport.Width = (int)(MeasureString.MeasureStringAndFont(m_transcoderHTTPport.Text, m_transcoderHTTPport.Font).ToSize().Width * 1.1);
         m_transcoderHTTPport.Height = MeasureString.MeasureStringAndFont(m_transcoderHTTPport.Text, m_transcoderHTTPport.Font).ToSize().Height;
         // Vertically centres the label within one row height.
         m_transcoderHTTPport.Location = new Point(3, (m_transcoderTableRowHeight - m_transcoderHTTPport.Height) / 2);
            m_transcoderHTTPport.MouseClick += new MouseEventHandler(OnClickOnAnyComponent);
            m_transcoderHTTPport.GotFocus += new EventHandler(OnFocusOnAnyComponent);

            m_transcoderHTTPSport.Text = m_transcoderLabelsNames[1];
         m_transcoderHTTPSport.Width = (int)(MeasureString.MeasureStringAndFont(m_transcoderHTTPSport.Text, m_transcoderHTTPSport.Font).ToSize().Width * 1.1);
         m_transcoderHTTPSport.Height = MeasureString.MeasureStringAndFont(m_transcoderHTTPSport.Text, m_transcoderHTTPSport.Font).ToSize().Height;
         m_transcoderHTTPSport.Location = new Point(3, (m_transcoderTableRowHeight - m_transcoderHTTPSport.Height) / 2);
            m_transcoderHTTPSport.MouseClick += new MouseEventHandler(OnClickOnAnyComponent);
            m_transcoderHTTPSport.GotFocus += new EventHandler(OnFocusOnAnyComponent);

            m_transcoderHTTPTextBox.Text = m_HTTPPort.ToString();

         m_transcoderHTTPSTextBox.Text = m_HTTPSPort.ToString();
      }

      /// <summary>
      /// With ports 80 and 443, this gives "&lt;title&gt; =&gt; &lt;HTTP label&gt;: 80, &lt;HTTPS
      /// label&gt;: 443."
      /// </summary>
      public override string ToString()
      {
         return string.Format("{0} => {1}: {2}, {3}: {4}.", m_transcoderTitle, m_transcoderLabelsNames[0], m_transcoderHTTPTextBox.Text, m_transcoderLabelsNames[1], m_transcoderHTTPSTextBox.Text);    
      }

      /// <summary>
      /// Every label and the header panel route their GotFocus here. Invalidate triggers OnPaint so
      /// that the blue border is drawn.
      /// </summary>
      private void OnFocusOnAnyComponent(Object sender, EventArgs e)
      {
         m_borderColor = IxdalinColors.IxdalinBlue100;

         Invalidate();
      }

      /// <summary>
      /// Right and middle clicks are ignored. Nothing in this class resets the colour to gray
      /// afterwards.
      /// </summary>
      private void OnClickOnAnyComponent(Object sender, MouseEventArgs e)
      {
         if(e.Button != MouseButtons.Left)
         {
            return;
         }

         m_borderColor = IxdalinColors.IxdalinBlue100;

         Invalidate();
      }

      void OnPaint(Object sender, PaintEventArgs arg)
      {
         using (Pen pen = new Pen(m_borderColor))
         {
            // Width and height are reduced by m_borderSize because DrawRectangle draws one pixel
            // beyond its size; without this the right and bottom edges fall outside the client area.
            arg.Graphics.DrawRectangle(pen, ClientRectangle.Left, ClientRectangle.Top, ClientRectangle.Width - m_borderSize, ClientRectangle.Height - m_borderSize);
         }
      }

      /// <summary>
      /// Lays out a 3-row, 4-column table with columns at 30/20/30/20 percent, so a width of 300
      /// splits into about 90/60/90/60 before padding. Row 0 holds the header spanning all columns,
      /// row 1 is empty, and row 2 holds label/box pairs. The boxes are ReadOnly, so the ports
      /// change only through the properties.
      /// </summary>
      private void InitializeComponent()
      {
            this.m_layout = new System.Windows.Forms.TableLayoutPanel();
            this.m_tableHeaderPanel = new System.Windows.Forms.Panel();
            this.m_tableHeader = new System.Windows.Forms.Label();
            this.m_transcoderHTTPport = new System.Windows.Forms.Label();
            this.m_transcoderHTTPTextBox = new System.Windows.Forms.TextBox();
            this.m_transcoderHTTPSport = new System.Windows.Forms.Label();
            this.m_transcoderHTTPSTextBox = new System.Windows.Forms.TextBox();
            this.m_layout.SuspendLayout();
            this.m_tableHeaderPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_layout
            // 
            this.m_layout.ColumnCount = 4;
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.m_layout.Controls.Add(this.m_tableHeaderPanel, 0, 0);
            this.m_layout.Controls.Add(this.m_transcoderHTTPport, 0, 2);
            this.m_layout.Controls.Add(this.m_transcoderHTTPTextBox, 1, 2);
            this.m_layout.Controls.Add(this.m_transcoderHTTPSport, 2, 2);
            this.m_layout.Controls.Add(this.m_transcoderHTTPSTextBox, 3, 2);
            this.m_layout.Location = new System.Drawing.Point(1, 1);
            this.m_layout.Name = "m_layout";
            this.m_layout.RowCount = 3;
            this.m_layout.Size = new System.Drawing.Size(200, 100);
            this.m_layout.TabIndex = 0;
            // 
            // m_tableHeaderPanel
            // 
            this.m_tableHeaderPanel.BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.GroupBoxHeaderColor;
            this.m_layout.SetColumnSpan(this.m_tableHeaderPanel, 4);
            this.m_tableHeaderPanel.Controls.Add(this.m_tableHeader);
            this.m_tableHeaderPanel.Location = new System.Drawing.Point(3, 3);
            this.m_tableHeaderPanel.Name = "m_tableHeaderPanel";
            this.m_tableHeaderPanel.Size = new System.Drawing.Size(194, 100);
            this.m_tableHeaderPanel.TabIndex = 0;
            // 
            // m_tableHeader
            // 
            this.m_tableHeader.Location = new System.Drawing.Point(0, 0);
            this.m_tableHeader.Name = "m_tableHeader";
            this.m_tableHeader.Size = new System.Drawing.Size(100, 23);
            this.m_tableHeader.TabIndex = 0;
            // 
            // m_transcoderHTTPport
            // 
            this.m_transcoderHTTPport.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_transcoderHTTPport.Location = new System.Drawing.Point(3, 107);
            this.m_transcoderHTTPport.Name = "m_transcoderHTTPport";
            this.m_transcoderHTTPport.Size = new System.Drawing.Size(54, 23);
            this.m_transcoderHTTPport.TabIndex = 1;
            this.m_transcoderHTTPport.AutoSize = true;
            // 
            // m_transcoderHTTPTextBox
            // 
            this.m_transcoderHTTPTextBox.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_transcoderHTTPTextBox.Location = new System.Drawing.Point(63, 109);
            this.m_transcoderHTTPTextBox.Multiline = true;
            this.m_transcoderHTTPTextBox.Name = "m_transcoderHTTPTextBox";
            this.m_transcoderHTTPTextBox.ReadOnly = true;
            this.m_transcoderHTTPTextBox.Size = new System.Drawing.Size(34, 20);
            this.m_transcoderHTTPTextBox.TabIndex = 2;
            // 
            // m_transcoderHTTPSport
            // 
            this.m_transcoderHTTPSport.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_transcoderHTTPSport.Location = new System.Drawing.Point(103, 107);
            this.m_transcoderHTTPSport.Name = "m_transcoderHTTPSport";
            this.m_transcoderHTTPSport.Size = new System.Drawing.Size(54, 23);
            this.m_transcoderHTTPSport.TabIndex = 3;
            this.m_transcoderHTTPSport.AutoSize = true;
            // 
            // m_transcoderHTTPSTextBox
            // 
            this.m_transcoderHTTPSTextBox.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_transcoderHTTPSTextBox.Location = new System.Drawing.Point(163, 109);
            this.m_transcoderHTTPSTextBox.Multiline = true;
            this.m_transcoderHTTPSTextBox.Name = "m_transcoderHTTPSTextBox";
            this.m_transcoderHTTPSTextBox.ReadOnly = true;
            this.m_transcoderHTTPSTextBox.Size = new System.Drawing.Size(34, 20);
            this.m_transcoderHTTPSTextBox.TabIndex = 4;
            // 
            // TranscoderConfPanel
            // 
            this.Controls.Add(this.m_layout);
            this.m_layout.ResumeLayout(false);
            this.m_layout.PerformLayout();
            this.m_tableHeaderPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}

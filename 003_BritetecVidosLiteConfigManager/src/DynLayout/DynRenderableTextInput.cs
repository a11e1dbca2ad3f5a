using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Controls.Web;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using static Britetec.VidosLite.ConfigManager.DynLayout.ClassInfo;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynRenderableTextInputControl : Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox, IDynRenderableTextInputControl
    {
        /// <summary>
        /// Contains the actual logic for the control.
        /// </summary>
        private RenderableTextInputLogic m_logic;

        ///<inheritdoc/>
        public RenderableTextInputLogic RenderableControlLogic
        {
            get { return m_logic; }
        }

        public bool MultipleValue { get; set; }

        ///<inheritdoc/>
        public void OnTextChangedManual(object sender, EventArgs args)
        {
            // Every edit, typed or set from code, goes back into the logic without triggering
            // renderableTextSet.
            m_logic.Text = (sender as System.Windows.Forms.TextBox).Text;
        }

        ///<inheritdoc/>
        void OnRenderableTextSet(string text)
        {
            // Setting Text raises TextChanged, which writes the same value back to the logic; the
            // logic setter does not fire again, so there is no loop.
            Text = text;
            UpdateUnderline();
            this.Refresh();
        }

        /// <summary>Default constructor.</summary>
        public DynRenderableTextInputControl()
            : base()
        {
            m_logic = new RenderableTextInputLogic();
            m_logic.renderableTextSet += OnRenderableTextSet;
            // Typed input is copied into the logic; the logic pushes text back through
            // renderableTextSet.
            TextChanged += OnTextChangedManual;
        }

        ///<inheritdoc/>
        protected void UpdateUnderline()
        {
            string s = Text;
            Int32 sLength = s.Length;

            m_logic.WavePosition.Clear();

            Int32 start = 0, end = 0, numErrors = 0;
            bool InErrors = false;

            // The loop runs from right to left, so the end of each invalid run is seen before its
            // start and start/stop pairs are added in that order.
            for (Int32 i = sLength - 1; i >= 0; i--)
            {
                if (m_logic.CharIsSupported(s[i]))
                {
                    // End of style Range (exclusive)
                    if (InErrors)
                    {
                        // We render exclusive last valid character.
                        start = GetPositionFromCharIndex(i + 1).X;

                        m_logic.WavePosition.Add(start);
                        m_logic.WavePosition.Add(end);
                        InErrors = false;
                    }
                }
                else
                {
                    // Begin of invalid StyleRange (inclusive)
                    if (!InErrors)
                    {
                        // We don't know of the length of the last character, render it +50% extra
                        if ((i + 1) == sLength)
                        {
                            // A character's right edge has no following character, so the width is
                            // estimated as half the control height.
                            end = GetPositionFromCharIndex(i).X + (Int32)(0.5f * Height);
                        }
                        else
                        {
                            end = GetPositionFromCharIndex(i + 1).X;
                        }

                        InErrors = true;
                    }

                    // A run that reaches the start of the text never meets a valid character, so
                    // its pair is closed here.
                    if (i == 0)
                    {
                        start = GetPositionFromCharIndex(i).X;

                        m_logic.WavePosition.Add(start);
                        m_logic.WavePosition.Add(end);
                    }

                    numErrors++;
                }
            }

            // The event fires only when the count changes, so repeated key presses do not repeat
            // it.
            if (m_logic.NumErrors != numErrors)
            {
                m_logic.SendInvalidChars(numErrors, s);
            }
            m_logic.NumErrors = numErrors;
        }

        /// <summary>Mouse button release event: updates the underline.</summary>
        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            UpdateUnderline();
            Refresh();
        }

        /// <summary>Key release event: updates the underline.</summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            UpdateUnderline();
            Refresh();
        }

        /// <summary>Draws the wave underlines of the invalid characters.</summary>
        /// <param name="g">An instance of <c>Graphics</c> object to draw with.</param>
        protected void CustomDraw(System.Drawing.Graphics g)
        {
            Int32 lineHeight = Font.Height + 1;
            Int32 start;

            Pen p = Pens.Red;
            // WavePosition.Count is encoded as: x(Start 1), x(Stop 1), x(Start 2), x(Stop 2), ..., x(Start n), x(Stop n).
            for (Int32 i = 0; i < m_logic.WavePosition.Count; i += 2)
            {
                start = m_logic.WavePosition[i + 0];
                Int32 stop = m_logic.WavePosition[i + 1];
                // Runs of 4 pixels or less are too short for a wave; DrawLines needs at least two
                // points.
                if (stop - start <= 4) continue;

                // Example: start 10, stop 30 gives (22/4)*2 = 10 points, the same number the loop
                // below fills.
                Point[] points = new Point[(((stop + 2 - start) / 4) * 2)];
                Int32 p_ctr = 0;
                for (Int32 j = start; j <= stop - 2; j += 4)
                {
                    points[p_ctr++] = new Point(j + 0, lineHeight);
                    points[p_ctr++] = new Point(j + 1, lineHeight + 1);
                }
                g.DrawLines(p, points);
            }
        }

        /// <summary>Handles the "Paint" message and draws the underlines on top.</summary>
        protected override void WndProc(ref Message m)
        {
            // 0xF is WM_PAINT. The box paints itself first and the waves are drawn on top, so they
            // are not painted over.
            if (m.Msg == 0xF)
            {
                Invalidate();
                base.WndProc(ref m);
                // Each paint message makes a new Graphics object, which is disposed after drawing.
                using (Graphics g = Graphics.FromHwnd(Handle))
                {
                    CustomDraw(g);
                }
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        bool ITextBox.WordWrap { get { return WordWrap; } set { WordWrap = value; } }
        bool ITextBox.ReadOnly { get { return ReadOnly; } set { ReadOnly = value; } }

        event EventHandler IControl.TextChanged { add { TextChanged += value; } remove { TextChanged -= value; } }
        event EventHandler IControl.Click { add { Click += value; } remove { Click -= value; } }

        Boolean IControl.Enabled { get { return Enabled; } set { Enabled = value; } }
        Int32 IControl.Height { get { return Height; } set { Height = value; } }
        Int32 IControl.Left { get { return Left; } set { Left = value; } }
        String IControl.Name { get { return Name; } set { Name = value; } }
        Int32 IControl.Top { get { return Top; } set { Top = value; } }
        Int32 IControl.Width { get { return Width; } set { Width = value; } }
    }

    /// <summary>
    /// This control implementation is a text-field that only allows characters of the supported types.
    /// </summary>
    public class WebDynRenderableTextInputControl : Britetec.VidosLite.ConfigManager.Controls.Web.TextBox, IDynRenderableTextInputControl
    {
        /// <summary>
        /// Contains the actual logic for the control.
        /// </summary>
        private RenderableTextInputLogic m_logic;

        public RenderableTextInputLogic RenderableControlLogic
        {
            get { return m_logic; }
        }

        public bool MultipleValue { get; set; }

        /// <summary>Default constructor.</summary>
        public WebDynRenderableTextInputControl()
            : base()
        {
            m_logic = new RenderableTextInputLogic();
            m_logic.renderableTextSet += OnRenderableTextSet;
        }

        ///<inheritdoc/>
        protected void UpdateUnderline()
        {
            string s = Text;
            Int32 sLength = s.Length;

            Int32 start = 0, end = 0, numErrors = 0;

            bool InErrors = false;

            m_logic.WavePosition.Clear();

            for (Int32 i = sLength - 1; i >= 0; i--)
            {
                if (m_logic.CharIsSupported(s[i]))
                {
                    // End of style Range (exclusive)
                    if (InErrors)
                    {
                        // Screen positions are not known here, so every pair is 0,0; only the
                        // error count matters.
                        start = 0;
                        m_logic.WavePosition.Add(start);
                        m_logic.WavePosition.Add(end);
                        InErrors = false;
                    }
                }
                else
                {
                    // Begin of invalid StyleRange (inclusive)
                    if (!InErrors)
                    {
                        if ((i + 1) == sLength)
                        {
                            end = 0;
                        }
                        else
                        {
                            end = 0;
                        }

                        InErrors = true;
                    }

                    if (i == 0)
                    {
                        start = 0;

                        m_logic.WavePosition.Add(start);
                        m_logic.WavePosition.Add(end);
                    }

                    numErrors++;
                }
            }

            if (m_logic.NumErrors != numErrors)
            {
                m_logic.SendInvalidChars(numErrors, s);
            }

            m_logic.NumErrors = numErrors;
        }

        ///<inheritdoc/>
        void OnRenderableTextSet(string text)
        {
            Text = text;
            UpdateUnderline();
        }
    }

    /// <summary>
    /// This <c>IDynControl</c> implementation represents a Dyn-control instance based on the <c>ITextBox</c> interface or a child.
    /// The control instance are usually created internally.
    /// </summary>
    public class DynRenderableTextInput : DynRenderableTextInputBase<DynRenderableTextInputControl>
    {
        /// <summary>
        /// Method CreateDynControl
        /// <br />
        /// This static method is used by CPP Layout Parser to actually create a new DynRenderableTextInput instance. This function is mapped to the function pointer provided with
        /// the 'ClassInfo' object.
        /// </summary>
        static public new IDynControl CreateDynControl(Attributes a)
        {
            return new DynRenderableTextInput();
        }

        protected DynRenderableTextInput()
            : base()
        {
            // no further setup at top level since all done by template constructor func
        }
    }

    /// <summary>
    /// This <c>IDynControl</c> implementation represents a Dyn-control instance based on the <c>ITextBox</c> interface or a child for the Web HTML control.
    /// The control instance are usually created internally.
    /// </summary>
    public class WebDynRenderableTextInput : DynRenderableTextInputBase<WebDynRenderableTextInputControl>
    {
        /// <summary>
        /// Method CreateDynControl
        /// <br />
        /// This static method is used by CPP Layout Parser to actually create a new WebDynRenderableTextInput instance. This function is mapped to the function pointer provided with
        /// the 'ClassInfo' object.
        /// </summary>
        static public new IDynControl CreateDynControl(Attributes a)
        {
            return new WebDynRenderableTextInput();
        }

        protected WebDynRenderableTextInput()
            : base()
        {
            // Only the web variant marks the value as changed when the invalid-character count
            // changes.
            DControl.RenderableControlLogic.InvalidChars += OnInvalidChars;
        }

        /// <summary>
        /// This method is called by the 'Logic' class when the number of invalid characters changes; marks the value as changed.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="message"></param>
        public void OnInvalidChars(int error, String message)
        {
            IsValueChanged = true;
        }
    }
}

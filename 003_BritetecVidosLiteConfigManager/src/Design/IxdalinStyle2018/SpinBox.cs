using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.Util;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// Numeric text box bound to a DynNumMapper: typed text is committed to the mapper when the
    /// box is left or Enter is pressed, the up and down buttons, arrow keys and the mouse wheel
    /// step by the mapper's increment, and the text follows the mapper's display string.
    /// </summary>
    public class SpinBox : TextBox
    {
        private const string IconUp = "\uE0B5";
        private const string IconDown = "\uE0B2";

        private readonly DynNumMapper m_mapper;
        private bool m_updating;

        public SpinBox(Attributes a, IxdalinStyle.Size size, bool showButtons, TextStyle style)
            : this(a, size, showButtons, style, new DynNumMapper())
        {
        }

        /// <param name="mapper">The mapper to show; a slider hands in the one it shares with its track.</param>
        public SpinBox(Attributes a, IxdalinStyle.Size size, bool showButtons, TextStyle style, DynNumMapper mapper)
            : base(a, size, style)
        {
            m_mapper = mapper;
            if (showButtons)
                m_buttonStates = new[] { new ButtonInfo(IconUp), new ButtonInfo(IconDown) };
            m_mapper.onValueChanged += OnMapperValueChanged;
            ShowMapperValue();
        }

        public DynNumMapper Mapper
        {
            get { return m_mapper; }
        }

        /// <summary>
        /// Commits the typed text to the mapper.
        /// </summary>
        public void UpdateValue()
        {
            if (m_updating || Text == m_mapper.DisplayString)
                return;
            m_mapper.DisplayString = Text;
        }

        private void Step(decimal direction)
        {
            if (ReadOnly || !Enabled)
                return;
            UpdateValue();
            decimal step = m_mapper.IsMapped ? 1 : m_mapper.Increment;
            m_mapper.DisplayValue = m_mapper.DisplayValue + direction * step;
        }

        private void OnMapperValueChanged(DynNumMapper.Source source)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(ShowMapperValue));
                return;
            }
            ShowMapperValue();
        }

        private void ShowMapperValue()
        {
            m_updating = true;
            try
            {
                Text = m_mapper.DisplayString;
            }
            finally
            {
                m_updating = false;
            }
        }

        protected override void OnButtonDown(uint index)
        {
            base.OnButtonDown(index);
            Step(index == 0 ? 1 : -1);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Up:
                    Step(1);
                    e.Handled = true;
                    break;
                case Keys.Down:
                    Step(-1);
                    e.Handled = true;
                    break;
                case Keys.Return:
                    UpdateValue();
                    break;
            }
            base.OnKeyDown(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (Focused)
                Step(Math.Sign(e.Delta));
        }

        protected override void OnLeave(EventArgs e)
        {
            UpdateValue();
            base.OnLeave(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_mapper.onValueChanged -= OnMapperValueChanged;
            base.Dispose(disposing);
        }
    }
}

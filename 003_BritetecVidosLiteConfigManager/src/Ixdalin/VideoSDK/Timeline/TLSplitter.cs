/*
 * A thin vertical panel that acts as a divider in the timeline; it shows a split cursor and draws
 * a raised bevel. Its color and width come from a TLAppearanceProvider, which it builds from a
 * shared TLAppearance and refreshes whenever that appearance raises AppearanceChanged. A lock
 * shared by the refresh and OnPaint keeps a paint from reading the provider while it is being
 * updated. Disposing the panel unsubscribes it from the appearance event.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Ixdalin.VideoSDK.Timeline
{
    /// <summary>
    /// Summary description for TLSplitter.
    /// </summary>
    internal class TLSplitter : Panel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private TLAppearance m_tlAppearance;
        private TLAppearanceProvider m_tlAppearanceProvider;
        public TLAppearanceProvider TLAppearanceProvider
        {
            get
            {
                return m_tlAppearanceProvider;
            }
        }

        private object m_updateAppearanceLock = new object();

        public TLSplitter(TLAppearance appearance)
        {
            m_tlAppearance = appearance;
            // The handler is removed again in Dispose. Without that, the appearance object would
            // keep this panel reachable and keep updating it after disposal.
            m_tlAppearance.AppearanceChanged += this.m_tlAppearance_AppearanceChanged;

            m_tlAppearanceProvider = new TLAppearanceProvider();
            // Runs before InitializeComponent, so the provider is filled before the color and
            // width below are read from it.
            this.UpdateAppearance(appearance);

            InitializeComponent();

            // Setup the default styles
            this.BackColor = this.TLAppearanceProvider.SplitterColor;
            // Double buffering, user painting and all painting inside WM_PAINT let OnPaint draw
            // the whole surface without background flicker.
            SetStyle(ControlStyles.DoubleBuffer |
                ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint,
                true);

            this.Width = this.TLAppearanceProvider.SplitterWidth;
            this.Cursor = Cursors.VSplit;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_tlAppearance.AppearanceChanged -= this.m_tlAppearance_AppearanceChanged;

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        private void UpdateAppearance(TLAppearance appearance)
        {
            lock (m_updateAppearanceLock)
            {
                // Refreshes the provider from the stored appearance, then copies the new color and
                // width onto the panel under the same lock that OnPaint takes.
                this.TLAppearanceProvider.UpdateApperance(m_tlAppearance);
                this.BackColor = this.TLAppearanceProvider.SplitterColor;
                this.Width = this.TLAppearanceProvider.SplitterWidth;
            }
        }

        private void m_tlAppearance_AppearanceChanged(TLAppearance appearance)
        {
            this.UpdateAppearance(appearance);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            lock (m_updateAppearanceLock)
            {
                // A panel two pixels wide or narrower gets no bevel, only its back color.
                if (this.Width > 2)
                {
                    // Dark lines on the right and bottom edges and white lines on the left and top
                    // make the splitter look raised. The white lines stop one pixel short, so the
                    // dark corner stays visible.
                    Graphics g = e.Graphics;
                    Pen lightPen = new Pen(Color.White);
                    Pen darkPen = new Pen(Color.Black);

                    // Paint the dark lines first
                    g.DrawLine(darkPen, new Point(Width - 1, 0), new Point(Width - 1, Height - 1));
                    g.DrawLine(darkPen, new Point(Width - 1, Height - 1), new Point(0, Height - 1));

                    // Paint the white lines
                    g.DrawLine(lightPen, new Point(0, Height - 2), new Point(0, 0));
                    g.DrawLine(lightPen, new Point(0, 0), new Point(Width - 2, 0));
                }
            }

            base.OnPaint(e);
        }
    }
}

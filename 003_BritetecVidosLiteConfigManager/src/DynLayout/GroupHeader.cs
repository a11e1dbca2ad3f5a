/*
 * Paints a group header panel: a thin colour strip chosen by index, a filled header band, an arrow
 * that shows the Collapsed state, and bold text. The panel hosts at most one image button at its
 * top right, created by whichever of SetIcon or HelpLink runs first and then reused. When HelpLink
 * creates the button, a click opens a CHM help file. The file is found from the language, the
 * install directory and, for VCA links, the plugin help base and the cameras of the view from
 * GetResourceView.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
    using Britetec.VidosLite.ConfigManager.LayoutManagement;
    using Britetec.VidosLite.ConfigManager.Controls;
    using Britetec.VidosLite.ConfigManager.Resources.Devices;
    using Britetec.VidosLite.ConfigManager.Utility;

    public class GroupHeader : Panel
    {
        /// <summary>
        /// Static and scaled once, so every header shares the same strip height.
        /// </summary>
        private static int ColorBarHeight = WinUtil.LU(3d);
        /// <summary>
        /// The constructor fills letterHeight and topOffset from the font lookup, and OnPaint uses
        /// them to centre the text vertically.
        /// </summary>
        private int letterHeight;
        private int topOffset;

        internal const string VCA_help = "VCA::";
        /// <summary>
        /// Optional callback; it may be unset, so each use checks for null before reading the view.
        /// </summary>
        internal Func<IResourceView> GetResourceView;

        private DynImageButtonControl m_button;

        private string m_help;

        /// <summary>
        /// OnPaint reads this to pick the arrow direction; assigning it does not repaint the panel
        /// by itself.
        /// </summary>
        public bool Collapsed;

        public string HelpLink
        {
            get => m_help;

            set
            {
                m_help = value;
                CreateHelpButton();
                // An empty link hides the button, even if it was created earlier.
                m_button.Visible = !string.IsNullOrEmpty(m_help);
            }
        }

        private Color m_headerColor = Color.Transparent;

        public GroupHeader(int index = 0)
        {
            // The control paints everything itself, double-buffered, and repaints on resize so the
            // strip and centred text follow the new size.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            Font = new FontInfo(IxdalinFontsScaled.GetFont(ColorScheme.DefaultFont, FontStyle.Bold, IxdalinStyle.s_fontSize[IxdalinStyle.Size.Standard], out letterHeight, out topOffset), letterHeight, topOffset).Font;
            // The modulo cycles through the palette: with four colours, index 5 picks the colour
            // at position 1.
            m_headerColor = ColorScheme.GroupBoxHeaderColors[index % ColorScheme.GroupBoxHeaderColors.Length];
        }

        /// <summary>
        /// When this is the help value, the task page is chosen from the cameras' VCA algorithms.
        /// </summary>
        internal const string VCA_TASK_DYNAMIC = "$$TASK_HELP";

        private void OnHelpRequested(object sender, EventArgs e)
        {
            var lang = Ut.GetLanguage();

            // Install Directory
            var fileName = Config.GetBinDirectory();

            // Check if VCA
            bool vcaHelp = false;

            var help = m_help;

            // For example, "VCA::$$TASK_HELP" sets vcaHelp and leaves help as "$$TASK_HELP".
            if (help.StartsWith(VCA_help))
            {
                vcaHelp = true;
                help = help.Substring(VCA_help.Length);
            }

            // The language and ".chm" are appended later, giving "Manager_" followed by the
            // language code and ".chm".
            var helpChm = "Manager_";

            if (vcaHelp)
            {
                // VCA Plugin
                var view = GetResourceView?.Invoke();
                if (view != null)
                {
                    helpChm = Ut.GetPluginHelpBase(view);
                }
                else
                {
                    helpChm = Ut.GetPluginHelpBase();
                }
            }

            //
            // Check if Nativ Help is activated
            //
            HelpNavigator navigator = HelpNavigator.TopicId;
            object id = 0;

            // A link such as "TopicId=42" gives navigator TopicId and id "42". If the left part is
            // not a HelpNavigator name, the navigator becomes Topic and id stays 0. Any two-part
            // link sets help to null so that the navigator overload runs, while other strings stay
            // as a topic name.
            if (help.Contains("="))
            {
                string[] sp = help.Split('=');
                if (sp.Length == 2)
                {
                    if (!Enum.TryParse(sp[0], out navigator))
                    {
                        navigator = HelpNavigator.Topic;
                    }
                    else
                    {
                        id = sp[1];
                    }
                    help = null;
                }
            }

            if (vcaHelp)
            {
                // Plugin help files sit in this subfolder of the install directory rather than
                // directly in it.
                fileName += @"\Ixdalin.VideoSDK5.Core\vca_plugins";

                //
                // Check if task dynamic must be resolved
                //
                if (VCA_TASK_DYNAMIC.Equals(help, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Default page. Each camera can override it and the last match wins: an
                    // algorithm containing "viproc_c56" selects Flow, and one not starting with
                    // "viproc" selects Motion.
                    help = "Configuring_tasks_general.html";

                    if (GetResourceView != null)
                    {
                        var targets = GetResourceView()?.Targets;
                        if (targets != null)
                        {
                            foreach (Camera cam in targets.Cameras.Cast<Camera>())
                            {
                                if (cam != null)
                                {
                                    if (cam.VCAAlgorithm.Contains("viproc_c56"))
                                    {
                                        help = "Configuring_tasks_general_Flow.html";
                                    }
                                    if (!cam.VCAAlgorithm.StartsWith("viproc"))
                                    {
                                        help = "Configuring_tasks_general_Motion.html";
                                    }
                                }
                            }
                        }
                    }
                }
            }            

            // Build chm file
            var chmFile = helpChm + lang + ".chm";

            // If no help file exists for the current language, the English file is tried; if that
            // is missing too, the click does nothing.
            if (!File.Exists(fileName + @"\" + chmFile))
            {
                // Try to find english version...
                chmFile = helpChm + "en.chm";
            }

            // Cancel
            if (!File.Exists(fileName + @"\" + chmFile))
            {
                return;
            }

            // Any exception from ShowHelp is swallowed, so a failed help launch never leaves the
            // click handler.
            try
            {
                // Special Topic selected?
                if (help != null)
                {
                    Help.ShowHelp(this, fileName + @"\" + chmFile, help);
                }
                else
                {
                    // Specifie-Type
                    Help.ShowHelp(this, fileName + @"\" + chmFile, navigator, id);
                }
            }
            catch
            {
                // Failed but ignored
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;

            using (Brush brush = new SolidBrush(m_headerColor))
            {
                // The strip takes the top ColorBarHeight pixels, and the rest of the height gets
                // the scheme's header colour.
                g.FillRectangle(brush, 0, 0, Width, ColorBarHeight);
            }

            int heigth = Height - ColorBarHeight;

            using (Brush brush = new SolidBrush(ColorScheme.GroupBoxHeaderColor))
            {
                g.FillRectangle(brush, 0, ColorBarHeight, Width, heigth);
            }

            if (Height > 0)
            {
                using (StringFormat sf = new StringFormat())
                {
                    using (SolidBrush brush = new SolidBrush(ColorScheme.GroupBoxHeaderFontColor))
                    {
                        // The arrow sits in a square of REM_0_75 starting at REM_0_375 from the
                        // left and is centred in the band below the strip. The text starts at
                        // REM_1_5, which leaves room for the arrow.
                        Rectangle rc = new Rectangle(WinUtil.REM_0_375, ColorBarHeight + (heigth - WinUtil.REM_0_75) / 2, WinUtil.REM_0_75, WinUtil.REM_0_75);

                        paintExpandableIcon(e.Graphics, rc, Collapsed);

                        // With strip 3, height 27, letterHeight 14 and topOffset 2, the band is 24
                        // and the text y is 3 + 5 - 2 = 6.
                        g.DrawString(Text, Font, brush, WinUtil.REM_1_5, ColorBarHeight + (heigth - letterHeight) / 2 - topOffset, sf);
                    }
                }
            }
        }

        /// <summary>
        /// Expanded, it draws a downward chevron; collapsed, a right-pointing one. For a 12x12 rect
        /// at the origin, expanded gives (0,4), (6,9), (11,4) and collapsed gives (4,0), (9,6),
        /// (4,11), with fractions truncated.
        /// </summary>
        private void paintExpandableIcon(Graphics g, Rectangle rect, bool collapsed, float offset=0.39f, float size=0.42f)
        {
            var oldMode = g.SmoothingMode;

            Point pE1 = new Point(rect.X, rect.Y + (int)(offset * rect.Height));
            Point pE2 = new Point(rect.X + rect.Height / 2, pE1.Y + (int)(size * rect.Height));
            Point pE3 = new Point(rect.Right - 1, pE1.Y);

            if (collapsed)
            {
                pE1 = new Point(rect.X + (int)(offset * rect.Width), rect.Y);
                pE2 = new Point(pE1.X + (int)(size * rect.Width), rect.Y + rect.Height / 2);
                pE3 = new Point(pE1.X, rect.Bottom - 1);
            }

            g.SmoothingMode = SmoothingMode.AntiAlias;

            using (Pen pen = new Pen(ColorScheme.GroupBoxHeaderFontColor, 1.3f))
            {
                g.DrawLine(pen, pE1, pE2);
                g.DrawLine(pen, pE3, pE2);
            }

            // Restoring the previous mode keeps anti-aliasing from affecting the rest of the
            // drawing on the same Graphics.
            g.SmoothingMode = oldMode;
        }

        private ToolTip m_toolTipControl;

        /// <summary>
        /// The icon applies only if this call creates the button. Each call builds a new ToolTip,
        /// and an empty tooltip hides the button.
        /// </summary>
        public void SetIcon(string icon, string toolTip)
        {
            CreateImageButton(icon);
            m_toolTipControl = new ToolTip();
            m_toolTipControl.ShowAlways = true;
            m_toolTipControl.SetToolTip(m_button, toolTip);
            m_button.Visible = !string.IsNullOrEmpty(toolTip);
        }

        private void CreateImageButton(string icon)
        {
            // A header keeps a single button, so a later call keeps the existing icon and click
            // handler.
            if (m_button != null)
            {
                return;
            }

            m_button = new DynImageButtonControl();
            m_button.Padding = new Padding(0);
            m_button.Margin = new Padding(0);
            m_button.MinimumSize = new Size(WinUtil.REM_3_0, WinUtil.REM_3_0);
            m_button.Icon = icon;
            // The button is placed at the current right edge and anchored top-right so it stays
            // there when the panel resizes.
            m_button.Location = new Point(this.Width - m_button.Width, 0);
            m_button.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            m_button.SetHeader(m_headerColor, ColorBarHeight);

            this.Controls.Add(m_button);
        }

        private void CreateHelpButton()
        {
            if (m_button != null)
            {
                return;
            }

            // The click handler is attached only when this method creates the button.
            CreateImageButton("\uE89B");
            m_button.Click += OnHelpRequested;
        }
    }
}

// Stand-in for DevComponents.DotNetBar SuperTooltip, SuperTooltipInfo and ISuperTooltipInfoProvider: a header/body tooltip window shown for a provider.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// An element that asks for its tooltip to be shown or hidden and gives its screen rectangle.
    /// </summary>
    public interface ISuperTooltipInfoProvider
    {
        event EventHandler DisplayTooltip;

        event EventHandler HideTooltip;

        Rectangle ComponentRectangle { get; }
    }

    public class SuperTooltipInfo
    {
        public SuperTooltipInfo(string headerText, string footerText, string bodyText, Image bodyImage, Image footerImage, eTooltipColor color)
        {
            HeaderText = headerText;
            BodyText = bodyText;
            BodyImage = bodyImage;
        }

        public string HeaderText { get; set; }
        public string BodyText { get; set; }
        public Image BodyImage { get; set; }
    }

    /// <summary>
    /// Keeps a SuperTooltipInfo per object. For an ISuperTooltipInfoProvider it shows a small
    /// borderless window under the provider's rectangle when the provider raises DisplayTooltip,
    /// and closes it on HideTooltip.
    /// </summary>
    public class SuperTooltip : Component
    {
        private readonly Dictionary<object, SuperTooltipInfo> m_infos = new Dictionary<object, SuperTooltipInfo>();
        private TooltipWindow m_window;

        public Font DefaultFont { get; set; } = Control.DefaultFont;

        /// <summary>
        /// The library's licence key; the stand-in only keeps it.
        /// </summary>
        public string LicenseKey { get; set; } = "";

        public SuperTooltipInfo GetSuperTooltip(object item)
        {
            SuperTooltipInfo info;
            return item != null && m_infos.TryGetValue(item, out info) ? info : null;
        }

        /// <summary>
        /// A null info removes the tooltip of the item.
        /// </summary>
        public void SetSuperTooltip(object item, SuperTooltipInfo info)
        {
            if (item == null)
            {
                return;
            }
            var provider = item as ISuperTooltipInfoProvider;
            bool known = m_infos.ContainsKey(item);
            if (info == null)
            {
                if (known)
                {
                    m_infos.Remove(item);
                    if (provider != null)
                    {
                        provider.DisplayTooltip -= Provider_DisplayTooltip;
                        provider.HideTooltip -= Provider_HideTooltip;
                    }
                }
                return;
            }
            m_infos[item] = info;
            if (!known && provider != null)
            {
                provider.DisplayTooltip += Provider_DisplayTooltip;
                provider.HideTooltip += Provider_HideTooltip;
            }
        }

        private void Provider_DisplayTooltip(object sender, EventArgs e)
        {
            SuperTooltipInfo info = GetSuperTooltip(sender);
            // Not while a button is held: the window would lie under a drag started on the row and take its drop.
            if (info == null || Control.MouseButtons != MouseButtons.None)
            {
                return;
            }
            HideTooltip();
            Rectangle r = ((ISuperTooltipInfoProvider)sender).ComponentRectangle;
            m_window = new TooltipWindow(info, DefaultFont ?? Control.DefaultFont);
            // Below the component and below the pointer: a window under the pointer takes the mouse from the control,
            // which then hides its tooltip at once.
            m_window.Location = new Point(r.Left, Math.Max(r.Bottom, Cursor.Position.Y + Cursors.Default.Size.Height / 2) + 2);
            m_window.Show();
        }

        private void Provider_HideTooltip(object sender, EventArgs e)
        {
            HideTooltip();
        }

        private void HideTooltip()
        {
            if (m_window != null)
            {
                m_window.Close();
                m_window.Dispose();
                m_window = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                HideTooltip();
            }
            base.Dispose(disposing);
        }

        private class TooltipWindow : Form
        {
            private readonly SuperTooltipInfo m_info;
            private readonly Font m_font;
            private readonly Font m_headerFont;

            public TooltipWindow(SuperTooltipInfo info, Font font)
            {
                m_info = info;
                m_font = font;
                m_headerFont = new Font(font, FontStyle.Bold);
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                TopMost = true;
                BackColor = SystemColors.Info;
                Size size = Measure();
                ClientSize = size;
            }

            protected override bool ShowWithoutActivation => true;

            private Size Measure()
            {
                Size header = TextRenderer.MeasureText(m_info.HeaderText ?? "", m_headerFont);
                Size body = TextRenderer.MeasureText(m_info.BodyText ?? "", m_font);
                int imageWidth = m_info.BodyImage != null ? m_info.BodyImage.Width + 6 : 0;
                int bodyHeight = Math.Max(body.Height, m_info.BodyImage?.Height ?? 0);
                return new Size(Math.Max(header.Width, body.Width + imageWidth) + 12, header.Height + bodyHeight + 14);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.DrawRectangle(SystemPens.ControlDark, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
                Size header = TextRenderer.MeasureText(m_info.HeaderText ?? "", m_headerFont);
                TextRenderer.DrawText(g, m_info.HeaderText, m_headerFont, new Point(6, 4), SystemColors.InfoText);
                int x = 6;
                int y = header.Height + 8;
                if (m_info.BodyImage != null)
                {
                    g.DrawImage(m_info.BodyImage, x, y, m_info.BodyImage.Width, m_info.BodyImage.Height);
                    x += m_info.BodyImage.Width + 6;
                }
                TextRenderer.DrawText(g, m_info.BodyText, m_font, new Point(x, y), SystemColors.InfoText);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_headerFont.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}

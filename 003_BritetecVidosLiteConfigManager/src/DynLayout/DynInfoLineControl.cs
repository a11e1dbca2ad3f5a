/*
 * Shows a message line with an optional system icon on the left and a borderless, read-only rich
 * text box filling the rest. Message sets plain text and a matching tooltip, and RawMessage
 * chooses between RTF and plain text. Icon resizes the icon box, so the text moves left when there
 * is no icon. The colour and font setters keep the panel and the text box alike.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// One line of information on a page: a message icon and the message text (read-only rich
    /// text, so long messages wrap and links stay readable).
    /// </summary>
    public class DynInfoLineControl : Panel
    {
        private readonly PictureBox m_icon = new PictureBox();
        private readonly RichTextBox m_text = new RichTextBox();
        private InfoLineIcon m_iconType = InfoLineIcon.None;

        /// <summary>
        /// Optional; when set, Message shows the full text as its tooltip.
        /// </summary>
        public ToolTip toolTip;

        public DynInfoLineControl()
        {
            Width = 400;
            Height = Design.IxdalinStyle2018.WinUtil.REM_3_0;
            m_icon.Dock = DockStyle.Left;
            // Zero width hides the icon area until Icon is set.
            m_icon.Width = 0;
            m_icon.SizeMode = PictureBoxSizeMode.CenterImage;
            m_text.Dock = DockStyle.Fill;
            m_text.ReadOnly = true;
            m_text.BorderStyle = BorderStyle.None;
            m_text.ScrollBars = RichTextBoxScrollBars.None;
            // The text box takes the panel's colour so the line looks like one surface.
            m_text.BackColor = BackColor;
            Controls.Add(m_text);
            // Added last, the icon docks to the left edge first and the text fills what remains.
            Controls.Add(m_icon);
        }

        public RichTextBox RichTextBoxControl => m_text;

        public bool SendEventOnClick { get; set; }

        public string Message
        {
            get { return m_text.Text; }
            set
            {
                // Null becomes an empty line.
                m_text.Text = value ?? "";
                toolTip?.SetToolTip(m_text, m_text.Text);
            }
        }

        /// <summary>
        /// The message as rich text (RTF) when it is one, otherwise as plain text.
        /// </summary>
        public string RawMessage
        {
            set
            {
                // Text starting with the RTF header is loaded as rich text, and this path leaves
                // the tooltip as it was. Null and plain text go through Message.
                if (value != null && value.StartsWith(@"{\rtf"))
                    m_text.Rtf = value;
                else
                    Message = value;
            }
        }

        public Color CustomBackColor
        {
            set
            {
                BackColor = value;
                m_text.BackColor = value;
            }
        }

        public override Font Font
        {
            get { return base.Font; }
            set
            {
                base.Font = value;
                m_text.Font = value;
            }
        }

        public InfoLineIcon Icon
        {
            get { return m_iconType; }
            set
            {
                m_iconType = value;
                System.Drawing.Icon icon = GetSystemIcon(value);
                m_icon.Image = icon?.ToBitmap();
                // The icon width plus REM_1 of spacing; no icon gives width 0.
                m_icon.Width = icon == null ? 0 : icon.Width + Design.IxdalinStyle2018.WinUtil.REM_1;
            }
        }

        private static System.Drawing.Icon GetSystemIcon(InfoLineIcon icon)
        {
            switch (icon)
            {
                case InfoLineIcon.Asterix:
                    return SystemIcons.Asterisk;
                case InfoLineIcon.Error:
                    return SystemIcons.Error;
                case InfoLineIcon.Exclamation:
                    return SystemIcons.Exclamation;
                case InfoLineIcon.Information:
                    return SystemIcons.Information;
                case InfoLineIcon.Question:
                    return SystemIcons.Question;
                case InfoLineIcon.Stop:
                    // The stop icon is the system hand icon.
                    return SystemIcons.Hand;
                case InfoLineIcon.Warning:
                    return SystemIcons.Warning;
                default:
                    return null;
            }
        }
    }
}

/*
 * A user control that paints a password-rule checklist: a bold heading, then one error row for
 * each set InvalidStatus flag, then one row for each PolicyCheck value with an OK, gray OK or
 * error icon. The constructor calls Init with every flag of both enums set, so until a password
 * control is attached every error row shows and every rule shows as failed. Init(pec) takes its
 * state from the given DynPasswordEdit and subscribes to valueChanged; Pec_valueChanged then
 * refreshes m_result and m_status and repaints. GetPreferredSize walks the same rows as OnPaint,
 * so changes to row layout must be made in both.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.DynLayout;
using IxdalinStyle2018 = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Icon = Britetec.VidosLite.ConfigManager.DynLayout.DynImageButton.Icon;

namespace Britetec.VidosLite.ConfigManager.Controls;

public class PolicyInfo : UserControl
{
    private Font LabelsFont;
    private Font LabelsFontBold;
    private Font m_iconFont;
    /// <summary>
    /// Used only for the height estimate in GetPreferredSize before the window handle exists.
    /// </summary>
    private const int rowHeight = 28;

    private Icon OKImage;
    private Icon ErrorImage;
    private Icon OKGrayImage;
    /// <summary>
    /// A set bit means that rule failed: OnPaint treats a rule as passed when its flag is absent.
    /// </summary>
    private PasswordEdit.PolicyCheck m_result;
    /// <summary>
    /// Each set flag adds one error row above the rule list.
    /// </summary>
    private PasswordEdit.InvalidStatus m_status;

    private DynPasswordEdit m_passControl;

    private System.ComponentModel.IContainer components;

    private static string tr(string text) =>  Translator.Translate(nameof(PolicyInfo), text);
    /// <summary>
    /// Every value of each enum, used to build the all-flags mask in the constructor and to walk
    /// the status rows in order.
    /// </summary>
    private static PasswordEdit.PolicyCheck[] AllEnums = ((PasswordEdit.PolicyCheck[])Enum.GetValues(typeof(PasswordEdit.PolicyCheck))).Cast<PasswordEdit.PolicyCheck>().ToArray();
    private static PasswordEdit.InvalidStatus[] AllStatuses = ((PasswordEdit.InvalidStatus[])Enum.GetValues(typeof(PasswordEdit.InvalidStatus))).Cast<PasswordEdit.InvalidStatus>().ToArray();

    /// <summary>
    /// The Length text is passed through string.Format with minlen when measured and drawn, so a
    /// {0} in its translation receives the minimum length.
    /// </summary>
    public static Dictionary<PasswordEdit.PolicyCheck, string> PolicyMessages = new Dictionary<PasswordEdit.PolicyCheck, string>()
    {
        {PasswordEdit.PolicyCheck.Length, tr("At least 8 characters") },
        {PasswordEdit.PolicyCheck.Number, tr("At least 1 number") },
        {PasswordEdit.PolicyCheck.SpecialChar, tr("At least 1 special character out of !?#$%(){}[]*-=.,;^_|~\\") },
        {PasswordEdit.PolicyCheck.MixedCase,  tr("Uppercase and lowercase letters")},
        {PasswordEdit.PolicyCheck.Confirmation, tr("Confirm password must match password")},
        {PasswordEdit.PolicyCheck.SameAsUser, tr("User name and password must not be identical")}
    };

    /// <summary>
    /// Static, and Init overwrites the TooShort entry from the attached control, so that text is
    /// shared by all PolicyInfo instances.
    /// </summary>
    public static Dictionary<PasswordEdit.InvalidStatus, string> StatusMessages = new Dictionary<PasswordEdit.InvalidStatus, string>()
    {
        {
            PasswordEdit.InvalidStatus.TooShort, tr("Password is too short.")
        },
        {
            PasswordEdit.InvalidStatus.TooLong, PasswordEdit.TooLong
        },
        {
            PasswordEdit.InvalidStatus.DeniedCharacter, tr("Password contains invalid characters.")
        }
    };

    public static readonly string InvalidCharsMessage = tr("Password contains invalid characters.");

    /// <summary>
    /// DeniedCharacter never uses the dictionary: it returns true with the attached control's
    /// message, or InvalidCharsMessage when none is attached. Other statuses come from
    /// StatusMessages and return false when no entry exists.
    /// </summary>
    bool TryGetStatusMessages(PasswordEdit.InvalidStatus status, out string message)
    {
        if (status == PasswordEdit.InvalidStatus.DeniedCharacter)
        {
            message = InvalidCharsMessage;
            if (m_passControl != null)
            {                
                message = m_passControl.DControl.InvlaidCharactersMessage();
            }
            return true;
        }
        return StatusMessages.TryGetValue(status, out message);
    }

    /// <summary>
    /// When false, passed rules get the gray OK icon instead of the normal one; failed rules get
    /// the error icon either way.
    /// </summary>
    private bool m_policyEnabled = true;
    private int minlen = 8;
    readonly string PolicoInfoText = tr("Your password must satisfy the following conditions:");

    int PaddingVal => IxdalinStyle2018.WinUtil.REM_0_5;
    /// <summary>
    /// Text starts after the left padding plus an REM_3_0-wide column where the icon is drawn.
    /// </summary>
    int TextLeft => PaddingVal + IxdalinStyle2018.WinUtil.REM_3_0;

    public PolicyInfo(int minlen = 8)
    {
        InitializeComponent();

        // The return values are ignored; DrawIcon later skips any icon with empty text or no
        // colors.
        Britetec.VidosLite.ConfigManager.DynLayout.DynImageButton.TryGetIxdalinIcon("ok_16x16.png", out OKImage);
        Britetec.VidosLite.ConfigManager.DynLayout.DynImageButton.TryGetIxdalinIcon("ok_gray16x16.png", out OKGrayImage);
        Britetec.VidosLite.ConfigManager.DynLayout.DynImageButton.TryGetIxdalinIcon("StateErrorRed_24", out ErrorImage);
        this.minlen = minlen;
        // Painting is done entirely in OnPaint, double-buffered, and ResizeRedraw repaints the
        // whole control on every resize.
        SetStyle(ControlStyles.UserPaint, true);
        SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        SetStyle(ControlStyles.DoubleBuffer, true);
        SetStyle(ControlStyles.ResizeRedraw, true);
        SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        LabelsFont = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
        LabelsFontBold = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);

        // Starting from 0 and OR-ing every value gives a mask with all flags set, so the initial
        // Init(null, ...) shows every status row and every rule as failing.
        PasswordEdit.PolicyCheck resultsAll = 0;
        PasswordEdit.InvalidStatus statusAll = 0;
        foreach (var e in AllEnums)
        {
            resultsAll |= e;
        }

        foreach(var st in AllStatuses)
        {
            statusAll |= st;
        }

        Init(null, statusAll, resultsAll);
        // The handler removes the valueChanged subscription so the password control stops calling
        // into this disposed control.
        Disposed += PolicyInfo_Disposed;
    }

    private void PolicyInfo_Disposed(object sender, EventArgs e)
    {
        Disposed -= PolicyInfo_Disposed;
        if (m_passControl != null)
        {
            m_passControl.valueChanged -= Pec_valueChanged;
        }

    }

    public override Size GetPreferredSize(Size proposedSize)
    {
        Size sz = base.GetPreferredSize(proposedSize);

        // Estimate used before a handle exists: if the enum had six values, 6 * 28 = 168 plus two
        // paddings and the bold font height.
        int height = (Enum.GetValues(m_result.GetType()).Length * rowHeight) + PaddingVal * 2 + LabelsFontBold.Height;
        int width = sz.Width;
        if (IsHandleCreated)
        {
            // The window DC is released at the end of this block, after the Graphics built on it
            // has been disposed.
            var tmp = FlatTabControl.Win32.GetWindowDC(this.Handle);
            using (Graphics g = Graphics.FromHdc(tmp))
            {
                // Height restarts from the heading; status rows are measured wrapped to the text
                // column width and each takes at least REM_3_0, the same step OnPaint uses.
                height = PaddingVal * 2 + LabelsFontBold.Height;
                string txt = string.Empty;
                foreach (var allStatus in AllStatuses)
                {
                    if (m_status.HasFlag(allStatus))
                    {
                        TryGetStatusMessages(allStatus, out txt);

                        var textSize = g.MeasureString(txt, LabelsFont, sz.Width - TextLeft);
                        height += Math.Max(IxdalinStyle2018.WinUtil.REM_3_0, (int)textSize.Height + PaddingVal);
                    }
                }
                foreach (PasswordEdit.PolicyCheck p in Enum.GetValues(m_result.GetType()).Cast<PasswordEdit.PolicyCheck>())
                {
                    PolicyMessages.TryGetValue(p, out txt);
                    if (p == PasswordEdit.PolicyCheck.Length)
                    {
                        txt = string.Format(txt, minlen);
                    }
                    // Rule rows are measured unwrapped; when a text is wider than the current
                    // width, width becomes that text width plus TextLeft.
                    SizeF textSize = g.MeasureString(txt, LabelsFont, 10000);
                    if (width < textSize.Width)
                    {
                        width = (int)textSize.Width + TextLeft;
                    }
                    height += Math.Max(IxdalinStyle2018.WinUtil.REM_3_0, (int)textSize.Height + PaddingVal);
                }
            }
            FlatTabControl.Win32.ReleaseDC(this.Handle, tmp);
        }

        // Extra bottom margin below the last row.
        height += IxdalinStyle2018.WinUtil.REM_1;

        return new Size(width, height);
    }

    /// <summary>
    /// With a control, its IsValid output replaces the invalidStatus and policyStatus arguments;
    /// the -= before += keeps a repeated Init with the same control from subscribing twice. With
    /// null, the given masks are shown as they are. The control is resized to its preferred size
    /// afterwards.
    /// </summary>
    public void Init(DynPasswordEdit pec, PasswordEdit.InvalidStatus invalidStatus = (PasswordEdit.InvalidStatus)0, PasswordEdit.PolicyCheck policyStatus = (PasswordEdit.PolicyCheck)0)
    {
        m_passControl = pec;
        if (pec != null)
        {
            m_policyEnabled = pec.DControl.PolicyCheckEnabled;
            pec.DControl.IsValid(out invalidStatus, out policyStatus);
            StatusMessages[PasswordEdit.InvalidStatus.TooShort] = pec.DControl.InvalidTooShortMessage;
            pec.valueChanged -= Pec_valueChanged;
            pec.valueChanged += Pec_valueChanged;
        }
        
        m_result = policyStatus;
        m_status = invalidStatus;
        Invalidate();
        Size = GetPreferredSize(this.Size);
    }

    /// <summary>
    /// Refreshes state and repaints only; the size set by the last Init is kept.
    /// </summary>
    private void Pec_valueChanged(IDynControl idc)
    {
        PasswordEdit.InvalidStatus invalidStatus = (PasswordEdit.InvalidStatus)0;
        PasswordEdit.PolicyCheck policyStatus = (PasswordEdit.PolicyCheck)0;
        m_passControl.DControl.IsValid(out invalidStatus, out policyStatus);
        m_policyEnabled = m_passControl.DControl.PolicyCheckEnabled;
        m_result = policyStatus;
        m_status = invalidStatus;
        this.Invalidate();
    }

    /// <summary>
    /// Created on first use with a pixel size so icon glyphs do not scale with the font's point
    /// size.
    /// </summary>
    private Font IconFont
    {
        get
        {
            if (m_iconFont == null)
            {
                m_iconFont = new Font(
                    IxdalinStyle2018.IxdalinFonts.Icons,
                    IxdalinStyle2018.WinUtil.ICON_SIZE, FontStyle.Regular, GraphicsUnit.Pixel);
            }

            return m_iconFont;
        }
    }

    /// <summary>
    /// Icons are glyphs of an icon font, drawn as text in the icon's first color.
    /// </summary>
    void DrawIcon(Graphics g, Icon icon, Point pos)
    {
        if (string.IsNullOrEmpty(icon.IconText) || icon.Colors == null || icon.Colors.Length == 0)
            return;

        using (var foreColor = new SolidBrush(icon.Colors[0]))
        {
            g.DrawString(icon.IconText, IconFont, foreColor, pos);
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        using (SolidBrush s = new SolidBrush(Color.Black))
        {
            SizeF sf = e.Graphics.MeasureString(PolicoInfoText, LabelsFontBold, this.Width - PaddingVal);            
            e.Graphics.DrawString(PolicoInfoText, LabelsFontBold, s, new RectangleF(PaddingVal, PaddingVal, Width - PaddingVal, sf.Height));

            // Rows start below the wrapped heading, with one extra padding.
            int posy = PaddingVal*2 + (int)sf.Height;
            string txt = string.Empty;
            foreach (var allStatus in AllStatuses)
            {
                if (m_status.HasFlag(allStatus))
                {
                    TryGetStatusMessages(allStatus, out txt);

                    sf = e.Graphics.MeasureString(txt, LabelsFont, this.Width - TextLeft);
                    e.Graphics.DrawString(txt, LabelsFont, s, new RectangleF(TextLeft, posy, Width - TextLeft, sf.Height));
                    DrawIcon(e.Graphics, ErrorImage, new Point(PaddingVal, posy));
                    posy += Math.Max(IxdalinStyle2018.WinUtil.REM_3_0, (int)sf.Height + PaddingVal);
                }
            }

            foreach (PasswordEdit.PolicyCheck p in Enum.GetValues(m_result.GetType()).Cast<PasswordEdit.PolicyCheck>())
            {
                // Worked case: a rule whose flag is clear with policy checking disabled gets
                // OKGrayImage; Confirmation always counts as enabled, so it gets OKImage instead.
                bool wasCorrect = !m_result.HasFlag(p);
                var policyEnabled = m_policyEnabled;
                if (p == PasswordEdit.PolicyCheck.Confirmation)
                {
                    policyEnabled = true;
                }
                Icon img = wasCorrect ? (policyEnabled ? OKImage : OKGrayImage) : ErrorImage;
                PolicyMessages.TryGetValue(p, out txt);
                
                if(p == PasswordEdit.PolicyCheck.Length)
                {
                    txt = string.Format(txt, minlen);
                }

                sf = e.Graphics.MeasureString(txt, LabelsFont, this.Width - TextLeft);
                // The 10000-wide rectangle keeps the text on one line, while its height comes from
                // measuring at the column width.
                e.Graphics.DrawString(txt, LabelsFont, s, new RectangleF(TextLeft, posy, 10000, sf.Height));
                DrawIcon(e.Graphics, img, new Point(PaddingVal, posy));
                posy += Math.Max(IxdalinStyle2018.WinUtil.REM_3_0, (int)sf.Height + PaddingVal);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
        // The label fonts are disposed after base.Dispose.
        LabelsFont?.Dispose();
        LabelsFontBold?.Dispose();
    }

    #region Component Designer generated code
    /// <summary>
    /// The width comes from the "25chars" size lookup, and the minimum height is 50.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        int x = 0;
        IxdalinStyle2018.WinUtil.TryGetSize("25chars", out x);        
        this.MinimumSize = new Size(x, 50);
        this.Name = "PolicyInfo";
        this.Size = new System.Drawing.Size(x, 50);
        this.ResumeLayout(false);

    }
    #endregion
}

/*
 * Value, validation and configuration logic shared by the desktop and web text boxes, with T
 * supplying the concrete control. Values arrive through AddValue or the ValueString setter; both
 * store m_value and write the control under the m_init guard, so this_TextChanged ignores the
 * write. User edits go through this_TextChanged, which normalises the text and runs
 * CheckIfIsCorrect, CheckContent and ContentCheck.Check to set error and warning status. Password
 * fields show a placeholder, and m_passwordChanged tells ValueString which text to read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Encoding;
using Garnerex.DormeTra.ConfigManager.Shared.Converters.Unicode;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Timer = System.Windows.Forms.Timer;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynTextBoxBase<T> : DynControl<T>, IDynTextBox
                                where T : class, IDynTextBoxControl, new() 
    {
#region static
        public const string Name = "textbox";

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        /// <summary>
        /// Characters, besides digits and ASCII letters, that IsPrintable accepts.
        /// </summary>
        protected static readonly char[] PrintChars = new[] {' ', '\'', '(', ')', '+', ',', '-', '.', '/', ':', '=', '?'};
        protected const int T61_CodePage = 20261;
        /// <summary>
        /// Static members of a generic class exist once per T, so the desktop and web variants each
        /// cache their own ClassInfo and messages.
        /// </summary>
        protected static ClassInfo m_classInfo = null;
        internal static string InvalidIP = tr("The IP address entered is not valid.");

        /// <summary>
        /// Builds the ClassInfo on the first call and returns the cached one afterwards. Its
        /// factories create a desktop DynTextBox around a new DynTextBoxControl built from the
        /// given attributes, or a WebDynTextBox.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName(Name);
                m_classInfo.SetProperties(DCProperties.ValueString);
                m_classInfo.createControl = (a) =>
                {
                    var textBoxControl = new DynTextBoxControl(a);
                    var tb = new DynTextBox(textBoxControl);
                    return tb;
                };

                m_classInfo.createWebControl = (a) =>
                {
                    return new WebDynTextBox();
                };
            }
            return m_classInfo;
        }

        internal static string InvelidEntry = "Entry not valid";
#endregion

#region properties

        /// <summary>
        /// Display form of the value. Replacing "\r\n" before "\n" yields one space per line break,
        /// so "a\r\nb" shows as "a b". A password field shows one password character per value
        /// character: "secret" with '*' gives "******".
        /// </summary>
        public override string GuiValue
        {
            get
            {
                string txt = ValueString.Replace("\r\n", " ").Replace("\n", " ");

                if (DControl.PasswordChar != '\0')
                {
                    txt = new string(DControl.PasswordChar, ValueString.Length);
                }

                return txt;
            }
            set
            {
                ValueString = value;
            }
        }

        /// <summary>
        /// Called once per requested value. A byte array becomes text through
        /// ConvertArray.ToBinAscii, anything else through Convert.ToString, then it is converted
        /// into the configured encoding; null becomes an empty string.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            string strVal = string.Empty; 

            if (val != null)
            {
                strVal = val.GetType() == typeof (byte[]) ? ConvertArray.ToBinAscii((byte[]) val) : Convert.ToString(val);
                
                strVal = UnicodeConverter.DefaultToEncodingType(strVal, m_encoding);
            }

            // Bare LF line breaks become CRLF so the text box shows them as line breaks. Every
            // value is converted, so later values are compared in the same form as the first.
            if (strVal.Contains("\n") && !strVal.Contains("\r\n"))
            {
                strVal = strVal.Replace("\n", "\r\n");
            }

            // The first value is kept as the reference and later ones only flag a mismatch. With
            // three requests giving "a", "a", "b", the third sets MultipleValue, so the control is
            // not filled but the state still becomes Loaded.
            if (++ReceivedCount == 1)
            {
                m_value = strVal;
            }
            else
            {
                if (m_value != strVal)
                {
                    MultipleValue = true;
                }
            }

            if (ReceivedCount == RequestCount)
            {
                if (!MultipleValue)
                {
                    SetValueToControl();
                }

                SetState(ControlState.Loaded);
            }
        }

        /// <summary>
        /// Bit mask of ContentType flags from the contentcheck attribute; zero means no content
        /// check.
        /// </summary>
        ContentType m_allowedContent;

        public override string ValueString
        {
            get
            {
                if (DControl.PasswordChar == '\0')
                {
                    return UnicodeConverter.EncodingTypeToDefault(DControl.Text, m_encoding);
                }

                string val;
                // Until the user types, a password control holds the placeholder written by
                // SetValueToControl. Before any edit, the stored m_value is returned instead of
                // the displayed text.
                if (m_passwordChanged)
                {
                    val = DControl.Text;
                }
                else
                {
                    val = m_value;
                }
                if (val == null) val = string.Empty;

                // For xml content the listed characters are passed to
                // XmlStringValueController.RemoveEvilChars before the value is returned.
                if (m_allowedContent.HasFlag(ContentType.xml))
                {
                    val = XmlStringValueController.RemoveEvilChars(val, "<>|&\"");
                }

                return UnicodeConverter.EncodingTypeToDefault(val, m_encoding);
            }
            set
            {
                // Stored in the configured encoding, the reverse of the getter's conversion. The
                // control is then refilled and revalidated through SetValueToControl.
                m_value = UnicodeConverter.DefaultToEncodingType(value, m_encoding);
                ClearStatus(ControlStatus.Error);

                SetValueToControl();
                SetState(ControlState.Loaded);
            }
        }

        public ContentType AllowedContent
        {
            get
            {
                return m_allowedContent;
            }
            set
            {
                m_allowedContent = value;
            }
        }

        public int MaxLength
        {
            get { return DControl.MaxLength; }
            set 
            { 
                DControl.MaxLength = value;
            }
        }

        public override bool MultipleValue
        {
            get
            {
                return m_multipleValue;
            }
            set
            {
                // The m_init increment keeps this_TextChanged from treating the cleared text as
                // user input. The box is emptied unless read-only, shows the multiple-values
                // watermark, and an Error state is left in place.
                m_init++;
                m_multipleValue = true;
                if (!ReadOnly)
                {
                    DControl.Text = m_value = "";
                }
                DControl.Watermark = DynLayoutTools.MultipleText_tr;
                m_passwordChanged = false;
                if(State != ControlState.Error)
                    SetState(ControlState.Loaded);
                m_init--;
            }
        }

#endregion

        protected DynTextBoxBase(T control)
        {
            m_control = control;

            DControl.TextChanged += this_TextChanged;
        }

        protected DynTextBoxBase()
        {
            m_control = new T();
            DControl.TextChanged += this_TextChanged;
        }

        /// <summary>
        /// Clears the old error, then records the content error and the length warning. Only the
        /// error decides the result, so a warning alone still counts as valid.
        /// </summary>
        protected bool CheckIfIsCorrect()
        {
            ClearStatus(ControlStatus.Error);

            var err = CheckContent();
            var warn = NeedsWarning();
            SetStatus(ControlStatus.Error, err);
            SetStatus(ControlStatus.Warning, warn);
            return err == null;
        }

        /// <summary>
        /// Warns when the value has reached MaxLength. For password fields this applies only after
        /// an edit, because before that ValueString returns the stored value rather than typed
        /// text.
        /// </summary>
        protected string NeedsWarning()
        {
            string text = ValueString;
            if (text.Length >= MaxLength)
            {
                if (DControl.PasswordChar == '\0' || m_passwordChanged)
                {
                    return tr("Max. length has been reached.");
                }
            }

            return null;
        }

        /// <summary>
        /// Keys are replaced by their values before content checks. With "$HOST$" mapped to "cam1",
        /// the text "$HOST$.local" is checked as "cam1.local".
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> ContentPlaceholder { get; set; } = new System.Collections.Generic.Dictionary<string, string>();

        protected string CheckContent()
        {
            // In multiple-values mode the box shows no single value, so nothing is checked.
            if (MultipleValue) return null;

            var text = ValueString;

            if (ContentPlaceholder.Count > 0)
            {
                foreach (var kv in ContentPlaceholder)
                {
                    if (text.Contains(kv.Key))
                    {
                        text = text.Replace(kv.Key, kv.Value);
                    }
                }
            }

            // MinLength is checked on the text after placeholder replacement and before any
            // content rule.
            if (DControl.MinLength > 0 && text.Length < DControl.MinLength)
            {
                return tr("Min. length has not been reached.");
            }

            // A stored password that was never edited and consists only of password characters is
            // accepted without content checks.
            if (text.Length > 0 && m_passwordChar != '\0' && !IsValueChanged && text.Where(c => c == m_passwordChar).Count() == text.Length)
            {
                return null;
            }
            
            // ContentCheck is called only when some restriction exists, so an unconfigured box
            // accepts any text.
            if ((m_allowedContent != 0) || m_allowOnlyChars != null || m_rangeInt != null)
            {
                return ContentCheck.Check(m_allowedContent, text, m_allowOnlyChars, this.m_rangeInt);
                
            }

            return null;
        }

        protected string m_value = "";

        /// <summary>
        /// Handles every text change except those under the m_init guard or during loading. The
        /// first edit after a multiple-values display clears the watermark and restores the
        /// password character.
        /// </summary>
        protected void this_TextChanged(object sender, System.EventArgs e)
        {
            if (m_init > 0 || State == ControlState.Loading)
                return;

            if (m_multipleValue)
            {
                DControl.Watermark = "";
                m_multipleValue = false;
                if (m_passwordChar != '\0')
                {
                    DControl.PasswordChar = m_passwordChar;
                }
            }

            // Without word wrap only the first line is kept, so pasted multi-line text is cut to
            // one line.
            if (!DControl.WordWrap && DControl.Lines.Count() > 1)
            {
                DControl.Text = DControl.Lines[0];
            }

            if (DControl.Trim)
            {
                // Spaces, tabs and line breaks are removed at both ends: " cam1\r\n" becomes
                // "cam1".
                var trimmedVal = DControl.Text.Trim(trimChars);

                if (DControl.Trim && !trimmedVal.Equals(DControl.Text))
                {
                    DControl.Text = trimmedVal;
                }
            }

            CheckIfIsCorrect();
            // From here on the value counts as user-edited. ValueString then reads the control
            // text, and CheckContent stops skipping text made only of password characters.
            m_passwordChanged = true;
            IsValueChanged = true;
        }

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("DynTextBox", text);
        }

        private static readonly char[] trimChars = new[] { ' ', '\t', '\r', '\n' };

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);

            string[] strcontents;

            switch (key)
            {
                
                case "watermark":
                    DControl.Watermark = val;
                    break;
                case "contentcheck":
                    // Names separated by '|' are lowercased and parsed as ContentType, and unknown
                    // names are skipped: "IPv4|Host|foo" allows ipv4 or host. Starting from zero
                    // makes a repeated attribute replace the earlier mask.
                    strcontents = val.Split(new[] {'|'});
                    m_allowedContent = 0;
                    foreach (string strcontent in strcontents)
                    {
                        try
                        {
                            var e = (ContentType) Enum.Parse(typeof (ContentType), strcontent.ToLower());
                            m_allowedContent |= e;
                        }
                        catch
                        {
                        }
                    }
                    break;
                case "width":
                    DynSizeTools.SetWidth(val, Control);
                    break;
                case "height":
                    DynSizeTools.SetHeight(val, Control);
                    break;
                case "multiline":
                    DControl.Multiline = DynLayoutTools.ToBool(val, false);
                    break;
                case "minval":
                    DControl.MinLength = DynLayoutTools.ToInt(val);
                    break;
                case "maxval":
                    DControl.MaxLength = DynLayoutTools.ToInt(val);
                    break;
                case "PasswordChar":
                    {
                        m_passwordChar = DynLayoutTools.ToChar(val, '\0');
                        DControl.PasswordChar = m_passwordChar;
                        break;
                    }
                case "readonly":
                    {
                        DControl.ReadOnly = DynLayoutTools.ToBool(val);
                        break;
                    }
                case "allowonlychars":
                    // The pattern is compiled here, so an invalid regular expression throws
                    // ArgumentException while the attribute is applied.
                    m_allowOnlyChars = new System.Text.RegularExpressions.Regex(val);
                    break;
                case "wordwrap":
                    DControl.WordWrap = DynLayoutTools.ToBool(val , false);
                    break;
                case "trim":
                    DControl.Trim = DynLayoutTools.ToBool(val, false);
                    break;
                case "encoding":
                    m_encoding = UnicodeConverter.ParseEncodingType(val);
                    break;
                case "scrollbars":
                    // Values other than the four listed leave the scroll bars unchanged.
                    switch (val)
                    {
                        case "horizontal":
                            DControl.ScrollBars = ScrollBars.Horizontal;
                            break;
                        case "vertical":
                            DControl.ScrollBars = ScrollBars.Vertical;
                            break;
                        case "both":
                            DControl.ScrollBars = ScrollBars.Both;
                            break;
                        case "none":
                            DControl.ScrollBars = ScrollBars.None;
                            break;
                    }
                    break;
                case "range":
                {
                    // An empty value leaves any earlier ranges in place.
                    if (string.IsNullOrEmpty( val))
                        break;
                    m_rangeInt = new List<RangeInt>();

                    // Ranges are "min_max" pairs separated by '|': "1_10|20_30" gives two
                    // inclusive ranges. Entries without exactly one '_' are skipped, and a
                    // non-empty value replaces the list even if no entry is valid.
                    strcontents = val.Split('|');
                    foreach (var strcontent in strcontents)
                    {
                        var vecContent = strcontent.Split('_');
                        if (vecContent.Length == 2)
                        {
                            var rangeInt = new RangeInt();

                            rangeInt.Min = GuardedConvert.ToInt32(vecContent[0]);
                            rangeInt.Max = GuardedConvert.ToInt32(vecContent[1]);
                            m_rangeInt.Add(rangeInt);
                        }
                    }

                    break;
                }
                default:
                    break;
            }
        }

        /// <summary>
        /// True once the user has edited the text since code last set the value. It decides whether
        /// ValueString reads the control or m_value.
        /// </summary>
        protected bool m_passwordChanged = false;
        /// <summary>
        /// Nesting counter: while above zero, text changes count as programmatic and are not
        /// validated.
        /// </summary>
        protected int m_init = 0;

        /// <summary>
        /// Configured password character, kept so it can be put back on the control after
        /// multiple-values mode or a reset.
        /// </summary>
        private char m_passwordChar;
        private Regex m_allowOnlyChars;
        protected EncodingType m_encoding = EncodingType.Default;

        private List<RangeInt> m_rangeInt;

        public override void Reset()
        {
            base.Reset();
            if (m_passwordChar != '\0')
            {
                DControl.PasswordChar = m_passwordChar;
            }
            DControl.Text = string.Empty;
            m_value = string.Empty;
            m_passwordChanged = false;
        }

        /// <summary>
        /// Called after changed.
        /// </summary>
        protected virtual void SetValueToControl()
        {
            // A non-empty password value is never written to the control. The fixed "123456"
            // placeholder is shown instead, while the real value stays in m_value.
            bool hasPasswordChar = (DControl.PasswordChar != '\0');
            ++m_init;
            DControl.Text = (m_value == string.Empty || !hasPasswordChar) ? m_value : "123456";
            --m_init;
            m_passwordChanged = false;

            // The new value is validated at once through IsValidData.
            IsValidData();
        }
        /// <summary>
        /// True when every character is a digit, an ASCII letter or one of PrintChars, and true for
        /// an empty string. "Cam-01" passes, "cam_01" fails on '_'; Char.IsDigit also accepts
        /// non-ASCII decimal digits.
        /// </summary>
        public static bool IsPrintable(string text)
        {
            foreach (char textChar in text)
            {
                if (!Char.IsDigit(textChar) &&
                        (textChar < 'A' || textChar > 'Z') &&
                        (textChar < 'a' || textChar > 'z') &&
                        !PrintChars.Contains(textChar))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool IsValidData()
        {
            // Read-only boxes always count as valid and their status is not touched.
            if (ReadOnly)
                return true;

            return CheckIfIsCorrect();
        }

        /// <summary>
        /// For rgb content, opens a colour dialog preset from the current text when ColorTranslator
        /// can parse it. On OK the colour is stored as "#RRGGBB": R 255, G 160, B 0 gives
        /// "#FFA000".
        /// </summary>
        protected void OnEnter(object sender, EventArgs e)
        {
            if (m_allowedContent.HasFlag(ContentType.rgb))
            {
                ColorDialog cDlg = new ColorDialog();
                cDlg.AllowFullOpen = true;
                cDlg.AnyColor = true;
                if (Control != null)
                {
                    try
                    {
                        cDlg.Color = System.Drawing.ColorTranslator.FromHtml(DControl.Text);
                    }
                    catch (Exception)
                    {
                    }
                }
                DialogResult colorDlgResult = cDlg.ShowDialog();
                if (colorDlgResult == DialogResult.OK || colorDlgResult == DialogResult.Yes)
                {
                    ValueString = "#" + cDlg.Color.R.ToString("X2") + cDlg.Color.G.ToString("X2") + cDlg.Color.B.ToString("X2");
                }
            }
        }

        protected void KeyDown(object sender, KeyEventArgs e)
        {
            // Key presses go to CheckControlKey together with this control.
            CheckControlKey(e.KeyCode, this);
        }
    }
}

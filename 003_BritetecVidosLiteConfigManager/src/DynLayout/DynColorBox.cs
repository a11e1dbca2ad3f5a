/*
 * Displays a device colour value as the back colour of a bordered label. Setting ValueString
 * parses the text with ToColor and passes the result to the control; text that is not a colour
 * shows the system control colour.
 */
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Shows a colour value of the device (hex RRGGBB, or an HTML colour name) as a coloured box.
    /// </summary>
    public class DynColorBoxBase<T> : DynControl<T> where T : class, IControl, IDynColorBox, new()
    {
        private static ClassInfo m_classInfo;

        public DynColorBoxBase()
        {
            m_control = new T();
        }

        public T DControl => m_control as T;

        public override ClassInfo ClassInfo => GetClassInfo();

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo("colorbox", a => new DynColorBoxBase<DynColorBoxControl>(), null);
            }
            return m_classInfo;
        }

        public override string ValueString
        {
            get { return base.ValueString; }
            set
            {
                base.ValueString = value;
                DControl.SetColor(Color.Empty, ToColor(value));
                SetState(ControlState.Loaded);
            }
        }

        public static Color ToColor(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return Color.Empty;
            }
            // Accepts "#FF8000", "0xFF8000" and "FF8000" alike; the "0x" check is case-sensitive.
            string hex = value.Trim().TrimStart('#');
            if (hex.StartsWith("0x"))
            {
                hex = hex.Substring(2);
            }
            // More than six digits is not treated as RGB and goes to FromHtml instead.
            if (int.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out int rgb) && hex.Length <= 6)
            {
                // The parsed number has alpha 0, so alpha is forced to 255: 0xFF8000 gives opaque
                // (255, 128, 0).
                return Color.FromArgb(255, Color.FromArgb(rgb));
            }
            try
            {
                // This gets the original text, so HTML colour names such as "red" are resolved
                // here; text it rejects gives Color.Empty.
                return ColorTranslator.FromHtml(value);
            }
            catch
            {
                return Color.Empty;
            }
        }
    }

    public class DynColorBoxControl : Label, IControl, IDynColorBox
    {
        public DynColorBoxControl()
        {
            BorderStyle = BorderStyle.FixedSingle;
            Size = new Size(Design.IxdalinStyle2018.WinUtil.REM_3_0, Design.IxdalinStyle2018.WinUtil.REM_1_5);
        }

        public void SetColor(Color fore, Color back)
        {
            if (!fore.IsEmpty)
            {
                ForeColor = fore;
            }
            // An empty foreground keeps the current text colour; an empty background falls back to
            // the system control colour.
            BackColor = back.IsEmpty ? SystemColors.Control : back;
        }
    }
}

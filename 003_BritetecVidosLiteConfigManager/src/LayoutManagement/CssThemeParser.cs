using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    /// <summary>
    /// Reads the colours of a style sheet: the custom properties (--name: value) and the
    /// declarations of each selector. Values may be hex colours, rgb()/rgba(), colour names or
    /// var(--name) references.
    /// </summary>
    public class CssThemeParser
    {
        private static readonly Regex s_comment = new Regex(@"/\*.*?\*/", RegexOptions.Singleline);
        private static readonly Regex s_rule = new Regex(@"([^{}]+)\{([^{}]*)\}", RegexOptions.Singleline);
        private static readonly Regex s_var = new Regex(@"^var\(\s*--([\w-]+)\s*(?:,\s*(.+))?\)$");
        private static readonly Regex s_rgb = new Regex(@"^rgba?\(\s*([\d.]+)\s*[, ]\s*([\d.]+)\s*[, ]\s*([\d.]+)\s*(?:[,/]\s*([\d.]+%?)\s*)?\)$");

        /// <summary>
        /// Custom properties by name without the leading "--".
        /// </summary>
        public Dictionary<string, string> CssVariables { get; } = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// Declarations by selector, as written in the sheet, then by property name.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Rules { get; } = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);

        public void LoadCssContent(string css)
        {
            css = s_comment.Replace(css ?? string.Empty, string.Empty);
            foreach (Match rule in s_rule.Matches(css))
            {
                Dictionary<string, string> declarations = new Dictionary<string, string>(StringComparer.Ordinal);
                foreach (string declaration in rule.Groups[2].Value.Split(';'))
                {
                    int colon = declaration.IndexOf(':');
                    if (colon <= 0)
                        continue;
                    string name = declaration.Substring(0, colon).Trim();
                    string value = declaration.Substring(colon + 1).Replace("!important", string.Empty).Trim();
                    if (name.StartsWith("--"))
                        CssVariables[name.Substring(2)] = value;
                    else
                        declarations[name] = value;
                }
                // A rule may list several selectors; each gets the declarations, later rules win.
                foreach (string selector in rule.Groups[1].Value.Split(','))
                {
                    string key = Regex.Replace(selector.Trim(), @"\s+", " ");
                    if (key.Length == 0)
                        continue;
                    if (!Rules.TryGetValue(key, out Dictionary<string, string> existing))
                        Rules[key] = existing = new Dictionary<string, string>(StringComparer.Ordinal);
                    foreach (KeyValuePair<string, string> d in declarations)
                        existing[d.Key] = d.Value;
                }
            }
        }

        /// <summary>
        /// The colour a value stands for, or the fallback when it names none.
        /// </summary>
        public Color GetColor(string value, Color fallback)
        {
            return TryParseColor(value, 0, out Color color) ? color : fallback;
        }

        /// <summary>
        /// The colour of a property of a selector; the fallback when the selector, the property or
        /// a colour in it is missing.
        /// </summary>
        public Color GetComponentColor(string selector, string propertyName, Color fallback)
        {
            if (selector == null || !Rules.TryGetValue(Regex.Replace(selector.Trim(), @"\s+", " "), out Dictionary<string, string> declarations)
                || !declarations.TryGetValue(propertyName, out string value))
                return fallback;
            // A shorthand such as "1px solid #ccc" carries its colour among other words.
            foreach (string part in SplitValue(value))
            {
                if (TryParseColor(part, 0, out Color color))
                    return color;
            }
            return fallback;
        }

        private static IEnumerable<string> SplitValue(string value)
        {
            int depth = 0;
            int start = 0;
            for (int ix = 0; ix < value.Length; ix++)
            {
                char c = value[ix];
                if (c == '(')
                    depth++;
                else if (c == ')')
                    depth--;
                else if (char.IsWhiteSpace(c) && depth == 0)
                {
                    if (ix > start)
                        yield return value.Substring(start, ix - start);
                    start = ix + 1;
                }
            }
            if (start < value.Length)
                yield return value.Substring(start);
        }

        private bool TryParseColor(string value, int depth, out Color color)
        {
            color = Color.Empty;
            if (string.IsNullOrWhiteSpace(value) || depth > 16)
                return false;
            value = value.Trim();

            Match var = s_var.Match(value);
            if (var.Success)
            {
                if (CssVariables.TryGetValue(var.Groups[1].Value, out string referenced) && TryParseColor(referenced, depth + 1, out color))
                    return true;
                return var.Groups[2].Success && TryParseColor(var.Groups[2].Value, depth + 1, out color);
            }

            if (value.StartsWith("#"))
                return TryParseHex(value.Substring(1), out color);

            Match rgb = s_rgb.Match(value);
            if (rgb.Success)
            {
                int alpha = 255;
                if (rgb.Groups[4].Success)
                {
                    string a = rgb.Groups[4].Value;
                    double factor = a.EndsWith("%") ? Parse(a.TrimEnd('%')) / 100 : Parse(a);
                    alpha = Clamp(factor * 255);
                }
                color = Color.FromArgb(alpha, Clamp(Parse(rgb.Groups[1].Value)), Clamp(Parse(rgb.Groups[2].Value)), Clamp(Parse(rgb.Groups[3].Value)));
                return true;
            }

            if (string.Equals(value, "transparent", StringComparison.OrdinalIgnoreCase))
            {
                color = Color.Transparent;
                return true;
            }
            Color named = Color.FromName(value);
            if (named.IsKnownColor)
            {
                color = named;
                return true;
            }
            return false;
        }

        private static bool TryParseHex(string hex, out Color color)
        {
            color = Color.Empty;
            if (hex.Length == 3 || hex.Length == 4)
            {
                string expanded = string.Empty;
                foreach (char c in hex)
                    expanded += new string(c, 2);
                hex = expanded;
            }
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
                return false;
            // CSS writes the alpha last (#rrggbbaa).
            color = hex.Length == 6
                ? Color.FromArgb(255, (int)(v >> 16) & 0xFF, (int)(v >> 8) & 0xFF, (int)v & 0xFF)
                : Color.FromArgb((int)v & 0xFF, (int)(v >> 24) & 0xFF, (int)(v >> 16) & 0xFF, (int)(v >> 8) & 0xFF);
            return true;
        }

        private static double Parse(string s)
        {
            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        private static int Clamp(double v)
        {
            return (int)Math.Max(0, Math.Min(255, Math.Round(v)));
        }
    }
}

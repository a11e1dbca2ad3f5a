/*
 * Converts between a stored value string and the number and text shown for it: display = value /
 * scale + offset, and back as (display − offset) × scale, with clamping to min and max, optional
 * step rounding and formatting to a set number of decimal places with trailing zeros trimmed. A
 * ValueMap with one entry gives that entry's text to one particular value; with more entries the
 * mapper switches to index mode, where the display value is the entry index and min and max span
 * the indices. Value changes go through UpdateFromValueString or the UpdateFromDisplay overloads,
 * which refresh the shared display fields and raise onValueChanged through SendEvent, tagged with
 * the Source that caused them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Concurrent;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.Util
{
    public class DynNumMapper
    {
        /// <summary>
        /// Tags each change event with its trigger; None also marks m_inChange as idle.
        /// </summary>
        public enum Source
        {
            None,
            Configuration,
            Display,
            ValueString
        }
        /// <summary>
        /// Caches the "F&lt;n&gt;" format string per decimal-place count, shared by every instance.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentDictionary<int,string> Formats
            = new System.Collections.Concurrent.ConcurrentDictionary<int,string>();
        /// <summary>
        /// Also the initial limits; IsDefaultMinMax is true only while both limits still equal
        /// these.
        /// </summary>
        public static readonly decimal DefaultMin = -214748364;
        public static readonly decimal DefaultMax = 214748364;
        public static readonly decimal DefaultIncrement = 1;

        /// <summary>
        /// Holds the raw "defval" attribute text exactly as given.
        /// </summary>
        public string InitialNonMap;

        private ValueMap m_map;
        private decimal m_offset;
        private decimal m_step;
        private int m_decimalPlaces;
        private decimal m_valueDecimal;
        private decimal m_displayValue;
        /// <summary>
        /// Null means the text is formatted lazily from m_displayValue by the DisplayString getter;
        /// otherwise it holds map text, the multiple-value text or a cached format.
        /// </summary>
        private string m_displayString;
        private bool m_isMapped;
        /// <summary>
        /// The Source of the event being dispatched, or None; while it is not None SendEvent raises
        /// nothing, so changes made inside a handler stay silent.
        /// </summary>
        private Source m_inChange;
        
        private decimal m_scale = 1;
        private decimal m_increment = 1;
        private decimal m_min = -214748364;
        private decimal m_max = 214748364;
        public event Action<Source> onValueChanged;
        private string m_valueString = "0";
        /// <summary>
        /// -1 outside index mode; in index mode (a map with more than one entry) the currently
        /// selected entry.
        /// </summary>
        private int m_mapIndex = -1;
        public int DecimalPlaces
        {
            get
            {
                return m_decimalPlaces;
            }
            set
            {
                // The new place count is stored first so the re-derived text uses it; an event
                // goes out only if the visible text actually changed.
                m_decimalPlaces = value;
                string before=DisplayString;
                if (m_valueString != null)
                {
                    UpdateFromValueString(m_valueString, false);
                }
                if (before != DisplayString)
                {
                    SendEvent(Source.Configuration);
                }
            }
        }

        public bool IsDefaultMinMax
        { get { return m_min == DefaultMin && m_max == DefaultMax;} }

        public decimal DisplayValue
        {
            get
            {
                return m_displayValue;
            }
            set
            {

                // Routes through the numeric update, so the value is step-rounded, clamped and
                // converted back into ValueString.
                UpdateFromDisplay(value, Source.Display);
            }
        }
        public string DisplayString
        {
            get
            {
                // Formats on the first read after m_displayString was cleared, then keeps the
                // text.
                if (m_displayString == null)
                {
                    m_displayString = FormatString(m_displayValue);
                }
                return m_displayString;

            }
            set
            {
                // Resolves to the string overload, which parses user-typed text.
                UpdateFromDisplay(value, null); 
            }
        }

        public decimal Increment
        {
            get
            {
                return m_increment;
            }
            set
            {
                m_increment = value;
                SendEvent(Source.Configuration);
            }
        }

        public bool IsMapped
        {
            get
            {
                return m_isMapped;
            }
        }

        public bool IsShowingSingleMap
        {
            get
            {
                // SetAttribute never keeps an empty map, so entry 0 exists whenever m_map is set.
                return m_map != null && m_displayString == m_map[0].DisplayString;
            }
        }
        public decimal Max
        {
            get
            {
                return m_max;
            }
            set
            {
                m_max = value;
                // Lowering max below the current display value re-runs the display update at the
                // new limit, which converts and raises its own event; otherwise only a
                // Configuration event is sent.
                if (m_displayValue > m_max)
                {
                    UpdateFromDisplay(m_max, Source.Configuration);
                }
                else
                {
                    SendEvent(Source.Configuration);
                }
            }
        }
        public decimal Min
        {
            get
            {
                return m_min;
            }
            set
            {
                m_min = value;
                if (m_displayValue < m_min)
                {
                    UpdateFromDisplay(m_min, Source.Configuration);
                }
                else
                {
                    SendEvent(Source.Configuration);
                }
            }
        }
        public bool MultipleValue
        {
            set
            {
                // Setting false does nothing; the multiple-value text stays until another update
                // replaces m_displayString.
                if (value == true && m_displayString != DynLayoutTools.MultipleText_tr)
                {
                    m_displayString = DynLayoutTools.MultipleText_tr;
                    SendEvent(Source.ValueString);
                }
            }
            get
            {
                return m_displayString == DynLayoutTools.MultipleText_tr;
            }
        }

        public decimal Offset
        {
            get
            {
                return m_offset;
            }
        }
        public decimal Scale
        {
            get
            {
                return m_scale;
            }

        }
        public ValueMap ValueMap
        {
            get
            {
                return m_map;
            }
        }
        public string ValueString
        {
            get
            {
                // An empty value string is rebuilt by parsing the display text as a value, with
                // events enabled.
                if (string.IsNullOrEmpty(m_valueString))
                {
                    UpdateFromValueString(m_displayString, true);
                }
                return m_valueString;
            }
            set
            {
                // Identical text is ignored, so setting the same value raises no event.
                if (m_valueString != value)
                {
                    UpdateFromValueString(value);
                }
            }

        }

        public decimal ValueDeciaml
        {
            get
            {
                if (string.IsNullOrEmpty(m_valueString))
                {
                    UpdateFromValueString(m_displayString, true);
                }
                return m_valueDecimal;
               
            }
        }
        /// <summary>
        /// Non-numeric input that is a case-insensitive prefix of the first map entry's text is
        /// replaced by that entry's value, e.g. "of" for an entry shown as "Off". The string is
        /// stored even if it still does not parse; in that case the display fields are left as they
        /// were and no event is raised.
        /// </summary>
        public void UpdateFromValueString(string value,bool sendEvent=true)
        {
            var oldValue = m_displayValue;
            var oldDisplay = m_displayString;
            decimal vd;
            if (!decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out vd))
            {
                if (m_map != null && m_map[0].DisplayString.StartsWith(value, StringComparison.CurrentCultureIgnoreCase))
                {
                    value = m_map[0].Value;
                }
            }
            m_valueString = value;

            if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out vd))
            {
                m_valueDecimal = vd;
                // Raw value to display units; scale must be non-zero, since decimal division by
                // zero throws. Example: scale 10 and offset 0 turn "250" into 25.
                vd = vd / m_scale + m_offset;
                // Index mode: the nearest entry is selected and its index becomes the display
                // value.
                if (m_mapIndex >= 0)
                {
                    var item = m_map.Nearest(vd);
                    m_mapIndex = m_map.IndexOf(item);
                    m_displayValue = m_mapIndex;
                    m_displayString = item.DisplayString;
                    m_isMapped = true;
                }
                else if (m_map != null && (value == m_map[0].Value || vd == (decimal)m_map[0].ValueAsDouble))
                {

                    // A single-entry map matched by its raw string or its numeric value: its text
                    // is shown and the display value is pinned to min.
                    m_displayString = m_map[0].DisplayString;
                    m_displayValue = m_min;
                    m_isMapped = true;
                }
                else
                {
                    
                    // Plain numbers are clamped, and their text is left to lazy formatting.
                    if (vd < m_min) vd = m_min;
                    if (vd > m_max) vd = m_max;
                    m_displayValue = vd;
                    m_displayString = null;
                    m_isMapped = false;
                }
                
                // Compares against the computed number vd, and also fires when only the text
                // changed.
                if (sendEvent && (oldValue!=vd || oldDisplay != m_displayString))
                {
                    SendEvent(Source.ValueString);
                }
            }
        }

        /// <summary>
        /// Step rounding uses Math.Round's default to-even rule, so step 0.5 turns 1.25 into 1.0
        /// (2.5 steps round to 2). The result is then checked against a single map entry and
        /// converted back with value = (display − offset) × scale, e.g. display 25, offset 0, scale
        /// 10 gives "250".
        /// </summary>
        private void UpdateFromDisplay(decimal value, Source src = Source.Display)
        {
            var oldVal = value;
            m_displayValue = value;
            var oldStr = m_valueString;
            // In index mode a value from 0 to max picks entry (int)value, truncating any fraction;
            // outside that range the display value is only clamped and the value string stays as
            // it was.
            if (m_mapIndex >= 0)
            {
                if (m_displayValue >= 0 && m_displayValue <= m_max)
                {
                    m_mapIndex = (int)m_displayValue;
                    var item = m_map[m_mapIndex];
                    m_displayString = item.DisplayString;
                    m_valueString = item.Value;
                    decimal outd;
                    if (decimal.TryParse(m_valueString, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out outd))
                    {
                        m_valueDecimal = outd;
                    }
                    m_isMapped = true;
                }
                else
                {
                    if (value > m_max) value = m_max;
                    if (value < m_min) value = m_min;
                    m_displayValue = value;
                }
            }
            else
            {
                // Step rounding comes before the clamp, so the result always stays within min and
                // max, e.g. step 5 with max 13 gives 13.
                if(m_step!=0) value = Math.Round(value / m_step) * m_step;
                if (value > m_max) value= m_max;
                if (value < m_min) value = m_min;
                m_displayValue = value;
                if (m_map != null && (double)value == m_map[0].ValueAsDouble)
                {
                    m_displayString = m_map[0].DisplayString;
                    m_isMapped = true;
                }
                else
                {
                    // formatted auto
                    m_displayString = null;
                    
                    m_isMapped = false;
                }
                // Converts back to raw units; ValueString is written with the invariant culture so
                // it always uses '.'.
                m_valueDecimal = GuardedConvert.MultiplyDecimal(m_displayValue - m_offset, m_scale);
                m_valueString = m_valueDecimal.ToString(CultureInfo.InvariantCulture);
            }
            // oldVal holds the incoming number, so the second test fires when rounding or clamping
            // changed it even though the value string did not; mapped results always raise.
            if (oldStr!=m_valueString || m_isMapped)
            {
                SendEvent(src);
            }
            else if (oldVal != m_displayValue)
            {
                SendEvent(src);                    
            }
        }

        /// <summary>
        /// Parses text typed by the user. In index mode only an exact match of an entry's text is
        /// accepted and anything else is ignored silently; otherwise the text is normalised, parsed
        /// with the current culture and handed to the numeric overload.
        /// </summary>
        internal void UpdateFromDisplay(string value, string separatorUsed = null)
        {
            // Text equal to the stored value string counts as no change.
            if (value == m_valueString)
            {
                return;
            }
            if (m_mapIndex >= 0)
            {
                foreach (var item in m_map)
                {
                    if (item.DisplayString == value)
                    {
                        m_displayString = value;
                        m_displayValue = m_map.IndexOf(item);
                        m_valueString = item.Value;
                        m_isMapped = true;
                        decimal outd;
                        if (decimal.TryParse(m_valueString, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out outd))
                        {
                            m_valueDecimal = outd;
                        }
                        SendEvent(Source.Display);
                        return;
                    }
                }
            }
            else
            {
                // A prefix of the single map entry's text selects that entry's value, as in
                // UpdateFromValueString.
                if (m_map != null && m_map[0].DisplayString.StartsWith(value, StringComparison.CurrentCultureIgnoreCase))
                {
                    value = m_map[0].Value;
                }
                // With decimals enabled, a lone foreign separator is swapped for the culture's,
                // e.g. "1,5" becomes "1.5" under a culture using '.'; text containing two or more
                // of a separator is left alone.
                if (m_decimalPlaces > 0)
                {
                    var cultureSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    if (separatorUsed != null && separatorUsed.Length == 1 && cultureSep != separatorUsed && value.Count(c => c == separatorUsed[0]) == 1)
                    {
                        value = value.Replace(separatorUsed, cultureSep);
                    }
                    if (cultureSep != ".")
                    {
                        if (value.Count(c => c == '.') == 1)
                        {
                            value = value.Replace(".", cultureSep);
                        }
                    }
                    if (cultureSep != ",")
                    {
                        if (value.Count(c => c == ',') == 1)
                        {
                            value = value.Replace(",", cultureSep);
                        }
                    }

                }


                decimal pd;
                if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out pd))
                {
                    UpdateFromDisplay(pd);
                    return;
                }
                // Unparsable non-empty text sets the display to 0; empty text changes nothing and
                // only raises a ValueString event.
                if (!string.IsNullOrEmpty(value))
                {
                    UpdateFromDisplay(0);
                    return;
                }
                SendEvent(Source.ValueString);
            }
        }
        /// <summary>
        /// Computes the text a display value would show without changing state or raising events;
        /// it clamps but does not step-round, and in index mode returns null for values outside 0
        /// to max.
        /// </summary>
        internal string PreviewDisplayValue(decimal value)
        {
            string preview = null;
            if (m_mapIndex >= 0)
            {
                if (value >= 0 && value <= m_max)
                {
                    var item = m_map[(int)value];
                    preview = item.DisplayString;
                }
            }
            else
            {
                if (value > m_max) value = m_max;
                if (value < m_min) value = m_min;
                if (m_map != null && (double)value == m_map[0].ValueAsDouble)
                {
                    preview = m_map[0].DisplayString;
                }
                else
                {
                    // formatted auto
                    preview = FormatString(value);

                }
            }
            return preview;
        }

        /// <summary>
        /// Converts a raw value to display text without changing state; mapIndex stays -1 unless a
        /// map entry supplies the text. Example: scale 10, offset 5 and value 20 give 7 before
        /// clamping and formatting.
        /// </summary>
        public string Map(decimal value, out int mapIndex)
        {
            mapIndex = -1;
            value = value / m_scale + m_offset;
            if (m_mapIndex >= 0)
            {
                var item = m_map.Nearest(value);
                mapIndex = m_map.IndexOf(item);
                return item.DisplayString;
            }

            if (m_map != null && (double)value == m_map[0].ValueAsDouble)
            {
                mapIndex = 0;
                return m_map[0].DisplayString;
            }
            else
            {
                if (value < m_min) value = m_min;
                if (value > m_max) value = m_max;
                return FormatString(value);

            }
        }

        private void SendEvent(Source src)
        {
            // Raises only when a handler is attached and no dispatch is in progress; handler
            // exceptions are swallowed, and finally resets the guard even then.
            if (onValueChanged != null && m_inChange == Source.None)
            {
                m_inChange = src;
                try
                {
                    onValueChanged(src);
                }
                catch { }
                finally
                {
                    m_inChange = Source.None;
                }
            }
        }

        /// <summary>
        /// Applies one layout attribute; unknown keys and values that fail to parse are ignored.
        /// </summary>
        public void SetAttribute(string key, string val)
        {
            if (key == "valuemap")
            {
                string oldVal = m_map != null ? m_map.ValueRange : string.Empty;
                if (val == "")
                {
                    m_map = null;
                    m_mapIndex = -1;
                }
                else
                {
                    // More than one entry enables index mode starting at entry 0, with min and max
                    // set directly to the index range and no event; a map with no entries is
                    // dropped.
                    m_map = new ValueMap(val);
                    m_mapIndex = -1;
                    if (m_map.Count > 1)
                    {
                        m_mapIndex = 0;
                        m_min = 0;
                        m_max = m_map.Count - 1;
                    }
                    else if (m_map.Count == 0)
                    {
                        m_map = null;
                    }
                }
                string newVal = m_map != null ? m_map.ValueRange : string.Empty;
                // Only a real change of the map's value range, while the multiple-value text isn't
                // shown, clears the cached text, silently re-derives the display from the stored
                // value and then raises one Configuration event.
                if (newVal != null && oldVal != null && newVal.CompareTo(oldVal) != 0 && !MultipleValue)
                {
                    m_displayString = null;
                    if (m_valueString != null)
                    {
                        UpdateFromValueString(m_valueString, false);
                    }
                    SendEvent(Source.Configuration);
                }

            }
            else if (key == "decimalplaces")
            {
                int decimalPlaces = 0;
                if (int.TryParse(val, out decimalPlaces))
                {
                    if (m_decimalPlaces != decimalPlaces)
                    {
                        DecimalPlaces = decimalPlaces;
                    }
                }
            }
            else if (key == "defval")
            {
                InitialNonMap = val;
            }
            else
            {
                decimal p;
                // Commas become points before invariant parsing, so "0,5" and "0.5" both give 0.5.
                // Scale, offset and step are stored silently and only affect later conversions,
                // while increment, minval and maxval go through their properties and raise events.
                if (decimal.TryParse(val.Replace(',','.'), NumberStyles.Any, CultureInfo.InvariantCulture, out p))
                {
                    switch (key)
                    {
                        case "scale":
                            m_scale = p;
                            break;
                        case "offset":
                            m_offset = p;
                            break;
                        case "increment":
                            Increment = p;
                            break;
                        case "step":
                            m_step = p;
                            break;
                        case "minval":
                            Min = p;
                            break;
                        case "maxval":

                            Max = p;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Formats on a clone of the current culture so an overriding separator never alters the
        /// shared culture object. The value is rounded away from zero to DecimalPlaces and printed
        /// fixed-point, then trailing zeros are cut while one digit after the separator is kept:
        /// with 2 places, 2.50 becomes "2.5" and 3.00 becomes "3.0".
        /// </summary>
        public string FormatString(decimal value,string decimalSeparator=null)
        {
            var currentCultureInfoClone = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            if(decimalSeparator!=null)
            {
                currentCultureInfoClone.NumberFormat.NumberDecimalSeparator = decimalSeparator;
            }
            if (!Formats.ContainsKey(m_decimalPlaces))
            {
                Formats.TryAdd(m_decimalPlaces,"F"+m_decimalPlaces);
            }
            var format = Formats[m_decimalPlaces];
            decimal round = Math.Round(value, m_decimalPlaces, MidpointRounding.AwayFromZero);
            var result= round.ToString(format, currentCultureInfoClone);
            if (m_decimalPlaces > 0 && result[result.Length - 1] == '0')
            {
                int j = result.Length-1;
                while (j > 0 && result[j] == '0') j--;
                // Only '.' or ',' count as the separator here; stepping forward one keeps a single
                // zero after it.
                if (result[j] == '.' || result[j] == ',') ++j;
                result = result.Substring(0,j+1);
            }
            return result;

        }

    }

}

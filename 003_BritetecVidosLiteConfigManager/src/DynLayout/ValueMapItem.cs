/*
 * Holds one value map entry: a stored value paired with the text shown for it, either parsed from
 * a value=display string or given directly. Numeric readings of the value are parsed on first
 * access and cached. The int and uint readings fall back to a culture-tolerant double parse when
 * plain integer parsing fails. ToString returns the display text, so lists of items show it.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
   public class ValueMapItem
   {
      string m_expression = "";
      public string Expression
      {
         get { return m_expression; }
         set { m_expression = value; }
      }
      private static string tr(string text) { return Translator.Translate("DynComboBox", text); }
      string m_value;
      string m_displayString;
      /// <summary>
      /// NaN, int.MinValue and 0 mean not yet parsed; a value that fails to parse, or that really
      /// equals its marker, is parsed again on every read.
      /// </summary>
      double m_doubleVal = double.NaN;
      int m_intVal = int.MinValue;
      uint m_uintVal = 0;
      public string Value { get { return m_value; } }
      public string DisplayString { get { return m_displayString; } set { m_displayString = value; } }
      /// <summary>
      /// Rebuilds the source form: value 1 and display On give 1=On.
      /// </summary>
      public string Reverse { get { System.Text.StringBuilder sb = new StringBuilder(this.Value); sb.Append('='); sb.Append(this.DisplayString); return sb.ToString(); } }
      public double ValueAsDouble
      {
         get
         {
            if (double.IsNaN(m_doubleVal))
               TryParseAsDouble(m_value, out m_doubleVal);

            return m_doubleVal;
         }
      }

      public int ValueAsInt
      {
         get
         {
            if (m_intVal == int.MinValue)
            {
               TryParseAsInt(m_value, out m_intVal);
            }

            return m_intVal;
         }
      }
      public uint ValueAsUInt
      {
         get
         {
            if (m_uintVal == 0)
            {
               TryParseAsUInt(m_value, out m_uintVal);
            }

            return m_uintVal;
         }
      }

      public bool Enabled { get { return m_enabled; } set { m_enabled = value; } }
      bool m_enabled = true;
      /// <summary>
      /// A single dot or comma is changed to the culture's decimal separator before parsing.
      /// Example in a comma culture: 3.5 becomes 3,5 and reads as 3.5, while 1.340.724 has two dots
      /// and is left to the culture's own rules. A failure sets NaN.
      /// </summary>
      private bool TryParseAsDouble(string value, out double outVal)
      {
         string culture = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

         //Check if "." needs to be replaced
         if (culture != ".")
         {
            //To avoid formats like 1.340.724,67, we allow . substition only if there is exatly one "." in the value
            if (value.Count(c => c == '.') == 1)
               value = value.Replace(".", culture); //Replace with the locale decimal separator
         }

         //Check if "," needs to be replaced
         if (culture != ",")
         {
            // In a dot culture, a single comma is taken as the decimal mark, so 3,5 reads as 3.5.
            if (value.Count(c => c.Equals(',')) == 1)
               value = value.Replace(",", culture);
         }

         bool tryParse = double.TryParse(value,
            System.Globalization.NumberStyles.Any,
            System.Globalization.CultureInfo.CurrentCulture,
            out outVal);

         if (!tryParse)
            outVal = double.NaN;

         return tryParse;
      }
      /// <summary>
      /// Integers parse directly; otherwise the double result is rounded by Convert.ToInt32, to
      /// even on halves, so 2.5 gives 2 and 3.5 gives 4. A failure leaves int.MinValue.
      /// </summary>
      private bool TryParseAsInt(string value, out int outVal)
      {
         outVal = int.MinValue;
         bool tryParse = int.TryParse(value,
            System.Globalization.NumberStyles.Any,
            System.Globalization.CultureInfo.CurrentCulture,
            out outVal);

         if (!tryParse)
         {
            double asDouble = double.NaN;
            tryParse = TryParseAsDouble(value, out asDouble);
            if (tryParse)
               outVal = Convert.ToInt32(asDouble);
            else
               outVal = int.MinValue;
         }

         return tryParse;
      }
      /// <summary>
      /// Example: -1 fails the uint parse and the range check, so the result is false and 0.
      /// </summary>
      private bool TryParseAsUInt(string value, out uint outVal)
      {
         outVal = 0;
         bool tryParse = uint.TryParse(value,
            System.Globalization.NumberStyles.Any,
            System.Globalization.CultureInfo.CurrentCulture,
            out outVal);
         // Same fallback as for int; a negative or too large double fails like unparsable text.
         if (!tryParse)
         {
            double asDouble = double.NaN;
            tryParse = TryParseAsDouble(value, out asDouble) && asDouble >= 0 && asDouble <= uint.MaxValue;
            if (tryParse)
               outVal = Convert.ToUInt32(asDouble);
            else
               outVal = 0;
         }
         return tryParse;
      }

      /// <summary>
      /// Splits at the first '=': 1=On gives value 1 and display On, and a=b=c gives a and b=c. If
      /// there is no '=' after the first character, an error is logged and the whole string becomes
      /// both value and display.
      /// </summary>
      public ValueMapItem(string valueMapString)
      {
         // For pseudo code elements, there is no key value pair, but instead only one constant value
         if (valueMapString.Length > 3 && valueMapString[0] == 'c' && valueMapString[1] == 'm' && valueMapString[2] == ':')
         {
            // A cm: entry longer than the prefix leaves both value and display null.
            return;
         }

         int pos = valueMapString.IndexOf('=');
         if (pos > 0)
         {
            m_value = valueMapString.Substring(0, pos);
            if (m_value.Length == 0)
            {
               CmLog.Log(LoggingType.Error, "ValueMapItem.ValueMapItem: Parameter 'key' is empty. Value map: " + valueMapString);
            }

            m_displayString = valueMapString.Substring(pos + 1, valueMapString.Length - (pos + 1));
            if (m_displayString.Length == 0)
            {
               CmLog.Log(LoggingType.Error, "ValueMapItem.ValueMapItem: Parameter 'display sting' is empty. Value map: " + valueMapString);
            }
         }
         else
         {
            CmLog.Log(LoggingType.Error, "ValueMapItem.ValueMapItem: Parameter 'key' not found. Value map: " + valueMapString);
            m_value = valueMapString;
            m_displayString = valueMapString;
         }
      }
      /// <summary>
      /// Takes the display text first, then the value.
      /// </summary>
      public ValueMapItem(string text, string value)
      {
         m_value = value;
         m_displayString = text;
      }
      public override string ToString()
      {
         return m_displayString;
      }
   }
}

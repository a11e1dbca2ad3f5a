/*
 * Turns enum values into display text and back using reflection. Each member's
 * DescriptionAttribute text is used when present, otherwise its name. Flag values are rendered as
 * a delimited list of the members whose bits are set, and SetFlag switches bits on an enum value
 * and returns the result as an int.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Reflection;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class EnumTools
    {
        /// <summary>
        /// For each member of T whose bits are all present in val, appends its description or name,
        /// joined by the delimiter plus a space. With members A=1, B=2 and C=4, a val of 5 gives
        /// "A, C", because 5&amp;1==1 and 5&amp;4==4. A zero-valued member always matches, since 0
        /// == value &amp; 0. Members appear in Enum.GetValues order.
        /// </summary>
        public static string GetStringSetFlagsFromIntEnumValue<T>
            (Enum val, char delimiter = ',')
        {
            int value = Convert.ToInt32(val);
            var result = new StringBuilder();

            foreach (T item in Enum.GetValues(typeof(T)))
            {
                int itemInt = Convert.ToInt32(item);
                if (itemInt == (value & itemInt))
                {
                    if (result.Length > 0)
                        result.Append(delimiter + " ");
                    string description = null;
                    Type type = item.GetType();
                    MemberInfo[] memInfo = type.GetMember(item.ToString());
                    if (memInfo != null && memInfo.Length > 0)
                    {
                        object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                        if (attrs != null && attrs.Length > 0)
                        {
                            description = ((DescriptionAttribute)attrs[0]).Description;
                        }
                    }

                    if (!string.IsNullOrEmpty(description))
                    {
                        result.Append(description);
                    }
                    else
                    {
                        result.Append(item.ToString());
                    }
                }
            }

            
            return result.ToString();
        }

        /// <summary>
        /// Returns the text of the first member of T with the same integer value, or an empty
        /// string when no member matches.
        /// </summary>
        public static string GetStringEnumValue<T>(T value)
        {
            int valInt = Convert.ToInt32(value);

            foreach (T item in Enum.GetValues(typeof(T)))
            {
                int itemInt = Convert.ToInt32(item);

                if (itemInt == valInt)
                {
                    string description = null;
                    Type type = item.GetType();
                    MemberInfo[] memInfo = type.GetMember(item.ToString());
                    if (memInfo != null && memInfo.Length > 0)
                    {
                        object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                        if (attrs != null && attrs.Length > 0)
                        {
                            description = ((DescriptionAttribute)attrs[0]).Description;
                        }
                    }

                    if (!string.IsNullOrEmpty(description))
                    {
                        return description;
                    }
                    else
                    {
                        return item.ToString();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here. The method returns false with default(T) for a null
        /// string, an unknown name, or a T that is not an enum.
        /// </summary>
        public static bool GetItem<T>(string itemStr, out T item)
        {
            try
            {
                item = (T)Enum.Parse(typeof(T), itemStr);
            }
            catch
            {
                item = default(T);
                return false;
            }

            return true;
        }

        
        /// <summary>
        /// Example: en 5 and item 4 give 5|4 = 5 when on, and 5&amp;~4 = 1 when off.
        /// </summary>
        public static int SetFlag(Enum en, Enum item, bool on)
        {
            if (on)
                return Convert.ToInt32(en) | Convert.ToInt32(item);
            else
                return Convert.ToInt32(en) & ~Convert.ToInt32(item);
        }
    }
}

/*
 * Turns enum values into display text and parses or edits flag values as ints. A member's text is
 * its Description attribute when that is non-empty, and its name otherwise. All arithmetic goes
 * through Convert.ToInt32.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Tools
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Text;

    public class EnumTools
    {
        /// <summary>
        /// Lists every member of T whose bits are all set in val, in the order Enum.GetValues
        /// returns. With A=1, B=2, C=4 and val 5, the result is "A, C". A zero member always
        /// matches, and a combined member such as AB=3 matches when both its bits are set.
        /// </summary>
        public static string GetStringSetFlagsFromIntEnumValue<T>(Enum val, char delimiter = ',')
        {
            // Values outside the int range make Convert.ToInt32 throw OverflowException.
            int enumValue = Convert.ToInt32(val);
            StringBuilder stringValue = new StringBuilder();
            foreach (var value in Enum.GetValues(typeof(T)))
            {
                int checkValue = Convert.ToInt32(value);
                if (checkValue == (enumValue & checkValue))
                {
                    if (stringValue.Length > 0)
                    {
                        stringValue.Append(delimiter + " ");
                    }
                    string description = null;
                    MemberInfo[] memInfo = value.GetType().GetMember(value.ToString());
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
                        stringValue.Append(description);
                    }
                    else
                    {
                        stringValue.Append(value.ToString());
                    }
                }
            }
            return stringValue.ToString();
        }

        /// <summary>
        /// Returns the text of the first member of T whose int value equals value's. No match gives
        /// an empty string.
        /// </summary>
        public static string GetStringEnumValue<T>(T value)
        {
            int id = Convert.ToInt32(value);
            foreach (var state in Enum.GetValues(typeof(T)))
            {
                if (Convert.ToInt32(state) == id)
                {
                    string description = null;
                    MemberInfo[] memInfo = state.GetType().GetMember(state.ToString());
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

                    return state.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Enum.Parse is case-sensitive and also accepts numeric strings and comma-joined names, so
        /// "99" succeeds even when no member has that value. Null, empty or unknown names give
        /// false with item set to default.
        /// </summary>
        public static bool GetItem<T>(string itemStr, out T item)
        {
            try
            {
                item = (T)Enum.Parse(typeof(T), itemStr);
            }
            catch
            {
                item = default;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an int, not an enum. With en 5 and item 4, on gives 5 and off gives 1.
        /// </summary>
        public static int SetFlag(Enum en, Enum item, bool on)
        {
            if (on)
            {
                return Convert.ToInt32(en) | Convert.ToInt32(item);
            }

            return Convert.ToInt32(en) & ~Convert.ToInt32(item);
        }
    }
}

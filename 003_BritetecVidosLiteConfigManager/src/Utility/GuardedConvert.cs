/*
 * Wraps System.Convert and the TryParse methods so that bad input yields a default instead of an
 * exception: numbers become 0, booleans false and chars '\0', while the flag and ref overloads
 * also report success. String overloads treat null and empty alike, and object overloads let
 * Convert pick the conversion from the boxed type. ConvertToTypeCodeObject selects one of these
 * converters from a TypeCode. The remaining helpers give numeric classification, decimal range
 * limits, and decimal arithmetic that falls back to the first operand.
 */
using System;
using Britetec.VidosLite.ConfigManager;


namespace Britetec.VidosLite.ConfigManager.Utility
{
    //
    // The purpose of this class is to do the necessary conversions on the value, and if unable
    // to convert, returning an appropriatly initialized value of the requested type.
    // All conversions functions will return _something_ that can be used, rather than
    // the exceptions that are thrown by the standard .Net libraries.
    //
    public class GuardedConvert
    {
        //
        // Convert to 32bit integer
        //
        public static int ToInt32(string val) 
        {
            // Convert.ToInt32(string) parses with the current culture, so "12" gives 12, while
            // "12.5", "abc" or a value beyond int range all fall to the catch and give 0, which
            // cannot be told apart from a real "0".
            if ((val == null) || (val.Length == 0))
            {
                return 0;
            }

            try
            {
                return Convert.ToInt32(val);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Same parsing as ToInt32(string), with successful telling a failed parse apart from a
        /// real zero.
        /// </summary>
        public static int ToInt32(string val, out bool successful)
        {
            if ((val == null) || (val.Length == 0))
            {
                successful = false;
                return 0;
            }

            try
            {
                int retVal = Convert.ToInt32(val);
                successful = true;
                return retVal;
            }
            catch
            {
                successful = false;
                return 0;
            }
        }

        //
        // Convert to unsigned 32bit integer
        //
        public static UInt32 ToUInt32(string val, int fromBase = 10)
        {
            // fromBase must be 2, 8, 10 or 16. Any other base, or a value above UInt32.MaxValue,
            // makes Convert throw and the result is 0. In base 16 Convert also accepts a leading
            // 0x, so "0xFF" and "FF" both give 255.
            if ((val == null) || (val.Length == 0))
            {
                return 0;
            }

            try
            {
                return Convert.ToUInt32(val, fromBase);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Boxed numbers are converted by value, so a negative number gives 0, and doubles are
        /// rounded to even: 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public static UInt32 ToUInt32(object val)
        {
            if (val == null)
            {
                return 0;
            }

            try
            {
                return Convert.ToUInt32(val);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// A boxed string is parsed with the current culture and a boxed double is rounded to even,
        /// so 2.5 gives 2. Anything not convertible or out of range gives 0.
        /// </summary>
        public static int ToInt32(object val) 
        {
            if (val == null)
            {
                return 0;
            }

            try
            {
                return Convert.ToInt32(val);
            }
            catch
            {
                return 0;
            }
        }


        /// <summary>
        /// On failure it returns false and leaves retVal as the caller set it, because the
        /// assignment happens only after Convert succeeds, so callers can preset retVal to their
        /// own fallback. Example: ToInt32("1F", ref v, 16) sets v to 31 and returns true, while
        /// base 10 fails and v keeps its value.
        /// </summary>
        public static bool ToInt32(string val, ref int retVal, int fromBase = 10)
        {
            if ((val == null) || (val.Length == 0))
            {
                return false;
            }

            try
            {
                retVal = Convert.ToInt32(val, fromBase);
            }
            catch
            {
                return false;
            }

            return true;
        }

        //
        // Convert to 64bit integer
        //
        public static Int64 ToInt64(string val)
        {
            // Same contract as ToInt32(string) over the 64-bit range; out-of-range or non-integer
            // text gives 0.
            if ((val == null) || (val.Length == 0))
            {
                return 0;
            }

            try
            {
                return Convert.ToInt64(val);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Object counterpart of the 64-bit parse; boxed doubles round to even and out-of-range
        /// values give 0.
        /// </summary>
        public static Int64 ToInt64(object val)
        {
            if (val == null)
            {
                return 0;
            }

            try
            {
                return Convert.ToInt64(val);
            }
            catch
            {
                return 0;
            }
        }

        //
        // Convert to unsigned 64bit integer
        //
        public static UInt64 ToUInt64(string val)
        {
            // A negative value, any non-digit text or a value above UInt64.MaxValue gives 0.
            if ((val == null) || (val.Length == 0))
            {
                return 0;
            }

            try
            {
                return Convert.ToUInt64(val);
            }
            catch
            {
                return 0;
            }
        }

        public static UInt64 ToUInt64(object val)
        {
            if (val == null)
            {
                return 0;
            }

            try
            {
                return Convert.ToUInt64(val);
            }
            catch
            {
                return 0;
            }
        }


        //
        // Convert to 16bit integer
        //
        public static Int16 ToInt16(string val)
        {
            // Values outside -32768 to 32767, such as "40000", give 0 rather than being truncated.
            if ((val == null) || (val.Length == 0))
            {
                return 0;
            }

            try
            {
                return Convert.ToInt16(val);
            }
            catch
            {
                return 0;
            }
        }

        public static Int16 ToInt16(object val)
        {
            if (val == null)
            {
                return 0;
            }

            try
            {
                return Convert.ToInt16(val);
            }
            catch
            {
                return 0;
            }
        }

        //
        // Convert to unsigned 16bit integer
        //
        public static UInt16 ToUInt16(string val, int fromBase = 10)
        {
            // Same base rules as ToUInt32(string, int), with values above 65535 giving 0.
            if ((val == null) || (val.Length == 0))
            {
                return 0;
            }

            try
            {
                return Convert.ToUInt16(val, fromBase);
            }
            catch
            {
                return 0;
            }
        }

        public static UInt16 ToUInt16(object val)
        {
            if (val == null)
            {
                return 0;
            }

            try
            {
                return Convert.ToUInt16(val);
            }
            catch
            {
                return 0;
            }
        }

        //
        // Convert to double
        //
        public static double ToDouble(string val)
        {
            // The decimal separator follows the machine's current culture; text that fails to
            // parse gives 0.
            if ((val == null) || (val.Length == 0))
            {
                return 0;
            }

            try
            {
                return Convert.ToDouble(val);
            }
            catch
            {
                return 0;
            }
        }

        public static double ToDouble(object val)
        {
            if (val == null)
            {
                return 0;
            }

            try
            {
                return Convert.ToDouble(val);
            }
            catch
            {
                return 0;
            }
        }

        //
        // Convert to float
        //
        public static float ToFloat(string val)
        {
            // Unlike the other string overloads, this one parses with the invariant culture and
            // NumberStyles.Float, which allows a sign, a point and an exponent but no thousands
            // separator. "1.5e2" gives 150, while "1,5" fails and gives 0. A null string fails the
            // TryParse and also gives 0.
            float returnFloat = 0;
            if (float.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out returnFloat))
            {
                return returnFloat;
            }

            return 0;
        }

        //
        // Convert to decimal
        //
        public static decimal ToDecimal(string val)
        {
            // Accepts either ',' or '.' as decimal separator by turning commas into points before
            // an invariant parse. Example: "12,75", if StringTools.IsDecimal accepts it, becomes
            // "12.75" and returns 12.75. Text that IsDecimal rejects returns 0 before any parsing.
            if ((val == null) || (val.Length == 0) || (StringTools.IsDecimal(val) == false))
            {
                return 0;
            }
            try
            {
                decimal returnVal;
                // use special case instead 'try to convert' because of invariant culture for '.' separator
                if (decimal.TryParse(val.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out returnVal))
                {
                    return returnVal;
                }

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// A boxed string takes Convert.ToDecimal with the current culture here, not the comma
        /// handling of ToDecimal(string).
        /// </summary>
        public static decimal ToDecimal(object val)
        {
            if (val == null)
            {
                return 0;
            }

            try
            {
                return Convert.ToDecimal(val);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// The caller chooses styles and culture; a failed TryParse gives 0.
        /// </summary>
        public static decimal ToDecimal(string val, System.Globalization.NumberStyles styles, IFormatProvider formatProvider)
        {
            if ((val == null) || (val.Length == 0))
            {
                return 0;
            }
            decimal retVal = 0;

            if (decimal.TryParse(val, styles, formatProvider, out retVal) == false)
            {
                return 0;
            }
            return retVal;
        }

        //
        // Convert to boolean
        //
        public static bool ToBoolean(string val)
        {
            // Convert accepts only "True" or "False", ignoring case and surrounding white space;
            // "1", "yes" and similar text give false.
            if ((val == null) || (val.Length == 0))
            {
                return false;
            }

            try
            {
                return Convert.ToBoolean(val);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Numbers convert as true when nonzero and false when zero; strings follow the same text
        /// rules as ToBoolean(string).
        /// </summary>
        public static bool ToBoolean(object val)
        {
            if (val == null)
            {
                return false;
            }

            try
            {
                return Convert.ToBoolean(val);
            }
            catch
            {
                return false;
            }
        }

        //
        // Convert to bytes
        //
        public static Byte ToByte(object val)
        {
            // Strings starting with lower-case "0x" are read as hex, so "0x1F" gives 31. "0X1F"
            // takes the general path, fails as decimal text and gives 0, as does any value above
            // 255.
            if (val == null)
            {
                return 0;
            }

            try
            {
                if ((val is string) && val.ToString().StartsWith("0x"))
                {
                    return Convert.ToByte(val.ToString(), 16);
                }
                return Convert.ToByte(val);
                
            }
            catch
            {
                return 0;
            }
        }
        //
        // Convert to signed byte
        //
        public static SByte ToSByte(object val)
        {
            // Range is -128 to 127; anything outside gives 0.
            if (val == null)
            {
                return 0;
            }

            try
            {
                return Convert.ToSByte(val);
            }
            catch
            {
                return 0;
            }
        }
        //
        // Convert to char
        //
        public static Char ToChar(object val)
        {
            // A string must be exactly one character long, so "A" gives 'A' while "" or "AB" give
            // '\0'. Integers are taken as UTF-16 code values, and floating values give '\0'.
            if (val == null)
            {
                return (char)0;
            }

            try
            {
                return Convert.ToChar(val);
            }
            catch
            {
                return (char)0;
            }
        }

        //
        // Convert to single
        //
        public static Single ToSingle(object val)
        {
            // Boxed strings parse with the current culture here, unlike ToFloat, which uses the
            // invariant culture.
            if (val == null)
            {
                return 0;
            }

            try
            {
                return Convert.ToSingle(val);
            }
            catch
            {
                return 0;
            }
        }

        //
        // Convert to single
        //
        public static Single ToSingle(string val, System.Globalization.NumberStyles styles, IFormatProvider formatProvider)
        {
            // Float counterpart of the decimal overload that takes styles and a format provider; a
            // failed parse gives 0.
            if ((val == null) || (val.Length == 0))
            {
                return 0;
            }
            float retVal = 0;

            if (float.TryParse(val, styles, formatProvider, out retVal) == false)
            {
                return 0;
            }

            return retVal;
        }

        /// <summary>
        /// Returns the boxed result of the converter for typeCode. Because val is typed object, the
        /// object overloads are chosen even when it holds a string. String gives ToString, codes
        /// without a case (Object, DateTime, DBNull, Empty) return val unchanged, and a null val
        /// gives null for every code.
        /// </summary>
        public static object ConvertToTypeCodeObject(object val, TypeCode typeCode)
        {
            if (val == null)
            {
                return null;
            }

            switch (typeCode)
            {
                case TypeCode.Boolean:
                    return GuardedConvert.ToBoolean(val);
                case TypeCode.Byte:
                    return GuardedConvert.ToByte(val);
                case TypeCode.Char:
                    return GuardedConvert.ToChar(val);
                case TypeCode.Decimal:
                    return GuardedConvert.ToDecimal(val);
                case TypeCode.Double:
                    return GuardedConvert.ToDouble(val);
                case TypeCode.Int16:
                    return GuardedConvert.ToInt16(val);
                case TypeCode.Int32:
                    return GuardedConvert.ToInt32(val);
                case TypeCode.Int64:
                    return GuardedConvert.ToInt64(val);
                case TypeCode.SByte:
                    return GuardedConvert.ToSByte(val);
                case TypeCode.Single:
                    return GuardedConvert.ToSingle(val);
                case TypeCode.String:
                    return val.ToString();
                case TypeCode.UInt16:
                    return GuardedConvert.ToUInt16(val);
                case TypeCode.UInt32:
                    return GuardedConvert.ToUInt32(val);
                case TypeCode.UInt64:
                    return GuardedConvert.ToUInt64(val);
            }

            return val;
        }

        /// <summary>
        /// Classifies by the runtime type of the boxed value, so a string holding digits is not a
        /// number.
        /// </summary>
        public static bool IsNumber(object val)
        {
            if (val == null)
            {
                return false;
            }

            return IsNumber(Type.GetTypeCode(val.GetType()));
        }

        /// <summary>
        /// True only for Int16, Int32, Int64, their unsigned forms, Single and Double. Byte, SByte
        /// and Decimal are not in the list, so IsNumber(5m) is false.
        /// </summary>
        public static bool IsNumber(TypeCode typeCode)
        {
            switch (typeCode)
            {
                case TypeCode.Double:
                    return true;
                case TypeCode.Int16:
                    return true;
                case TypeCode.Int32:
                    return true;
                case TypeCode.Int64:
                    return true;
                case TypeCode.Single:
                    return true;
                case TypeCode.UInt16:
                    return true;
                case TypeCode.UInt32:
                    return true;
                case TypeCode.UInt64:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Lower limit of each type as a decimal, for range checks done in decimal. Unsigned types
        /// give 0, and codes not listed also give 0.
        /// </summary>
        public static decimal GetMinValue(TypeCode typeCode)
        {
            switch (typeCode)
            {
                case TypeCode.Byte:
                    return byte.MinValue;
                case TypeCode.Decimal:
                    return decimal.MinValue;
                case TypeCode.Double:
                    // double.MinValue is outside the decimal range, so the decimal limit is
                    // used instead. The same applies to the double MaxValue and to both Single
                    // limits.
                    return decimal.MinValue;
                case TypeCode.Int16:
                    return Int16.MinValue;
                case TypeCode.Int32:
                    return int.MinValue;
                case TypeCode.Int64:
                    return Int64.MinValue;
                case TypeCode.SByte:
                    return sbyte.MinValue;
                case TypeCode.Single:
                    return decimal.MinValue;
                case TypeCode.UInt16:
                    return 0;
                case TypeCode.UInt32:
                    return 0;
                case TypeCode.UInt64:
                    return 0;
            }

            return 0;
        }

        /// <summary>
        /// Upper limits matching GetMinValue. Codes not listed give 0, so for them both limits are
        /// 0.
        /// </summary>
        public static decimal GetMaxValue(TypeCode typeCode)
        {
            switch (typeCode)
            {
                case TypeCode.Byte:
                    return byte.MaxValue;
                case TypeCode.Decimal:
                    return decimal.MaxValue;
                case TypeCode.Double:
                    return decimal.MaxValue;
                case TypeCode.Int16:
                    return Int16.MaxValue;
                case TypeCode.Int32:
                    return int.MaxValue;
                case TypeCode.Int64:
                    return Int64.MaxValue;
                case TypeCode.SByte:
                    return sbyte.MaxValue;
                case TypeCode.Single:
                    return decimal.MaxValue;
                case TypeCode.UInt16:
                    return UInt16.MaxValue;
                case TypeCode.UInt32:
                    return UInt32.MaxValue;
                case TypeCode.UInt64:
                    return UInt64.MaxValue;
            }

            return 0;
        }

        /// <summary>
        /// Returns d1 unchanged when the division throws. For example, DivideDecimal(5, 0) gives 5,
        /// and the same happens on overflow such as decimal.MaxValue / 0.5.
        /// </summary>
        public static decimal DivideDecimal(decimal d1, decimal d2)
        {
            decimal returnVal = 0;

            try
            {
                returnVal = decimal.Divide(d1, d2);
            }
            catch
            {
                returnVal = d1;
            }

            return returnVal;
        }

        /// <summary>
        /// Returns d1 when the product overflows the decimal range; for example,
        /// MultiplyDecimal(decimal.MaxValue, 2) gives decimal.MaxValue.
        /// </summary>
        public static decimal MultiplyDecimal(decimal d1, decimal d2)
        {
            decimal returnVal = 0;

            try
            {
                returnVal = decimal.Multiply(d1, d2);
            }
            catch
            {
                returnVal = d1;
            }

            return returnVal;
        }
    }
}

/*
 * Three minimal range holders with public Min and Max fields for decimal, int and string values;
 * only the decimal one can test a value.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Collections
{
    /// <summary>
    /// Decimal range
    /// </summary>
    public class RangeDecimal
    {
        public decimal Min;
        public decimal Max;

        public RangeDecimal() { }
        public RangeDecimal(decimal min, decimal max) 
        { 
            Min = min; 
            Max = max; 
        }
        /// <summary>
        /// Both ends are inclusive: with Min 1 and Max 5, 5 gives true and 5.01 gives false; if Min
        /// is above Max, every value gives false.
        /// </summary>
        public bool InsideRange(decimal val)
        {
            return (val >= Min && val <= Max);
        }
    }

    /// <summary>
    /// Integer range
    /// </summary>
    public class RangeInt
    {
        public int Min;
        public int Max;

        public RangeInt() { }
        public RangeInt(int min, int max)
        {
            Min = min;
            Max = max;
        }
    }

    /// <summary>
    /// String range
    /// </summary>
    public class RangeString
    {
        /// <summary>
        /// Both bounds start as empty strings rather than null.
        /// </summary>
        public string Min = "";
        public string Max = "";

        public RangeString() { }
        public RangeString(string min, string max)
        {
            Min = min;
            Max = max;
        }
    }

}

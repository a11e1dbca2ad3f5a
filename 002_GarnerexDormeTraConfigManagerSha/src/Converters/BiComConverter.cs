using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using System;
namespace Garnerex.DormeTra.ConfigManager.Shared.Converters
{
    /// <summary>
    /// Конвертер для bicom
    /// </summary>
    public static class BiComConverter
    {
        /// <summary>
        /// Добавить индекс в команду
        /// </summary>
        /// <param name="commandMask"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string ConvertCommand(string commandMask, int index)
        {
            // Characters 10 to 13 of the mask hold the sub-address as four hex digits; any '.'
            // placeholder in the mask counts as 0. The mask must be at least 14 characters long,
            // or Substring throws.
            ushort subAddress = Convert.ToUInt16(commandMask.Replace(".", "0").Substring(10, 4), 16);
            // Each index step adds 0x10, so the index lands in the second hex digit and up.
            // Example: sub-address 0x0100 with index 3 gives 0x0130. The sum wraps past 0xFFFF
            // because of the ushort cast.
            subAddress = (ushort)(subAddress + (index << 4));
            
            // Only the four sub-address characters are rebuilt, as upper-case hex padded to four
            // digits; the text before and after them is kept as it was, dots included.
            return commandMask.Substring(0, 10) + Convert.ToString(subAddress, 16).ToUpper().PadLeft(4, '0') + commandMask.Substring(14);
        }

        /// <summary>
        /// Получить тип переменной из енумератора в виде строки
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static string GetString(this BiComDataType dataType)
        {
            // Types that have no case here, such as Unknown, fall through to an empty string.
            switch (dataType)
            {
                case BiComDataType.us: return "us";
                case BiComDataType.ss: return "ss";
                case BiComDataType.uc: return "uc";
                case BiComDataType.s: return "s";
                case BiComDataType.ul: return "ul";
                case BiComDataType.sl: return "sl";
                case BiComDataType.a: return "a";
                case BiComDataType.@as: return "as";
                case BiComDataType.al: return "al";
            }

            return string.Empty;
        }

        /// <summary>
        /// Получить тип переменной из строки в виде енумератора BiComDataType
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static BiComDataType GetBiComDataType(string dataType)
        {
            // Null or empty input maps to Unknown instead of throwing.
            if (string.IsNullOrEmpty(dataType))
            {
                return BiComDataType.Unknown;
            }

            // The match is exact and case-sensitive, so "US" gives Unknown.
            switch (dataType)
            {
                case "us": return BiComDataType.us;
                case "ss": return BiComDataType.ss;
                case "uc": return BiComDataType.uc;
                case "ul": return BiComDataType.ul;
                case "sl": return BiComDataType.sl;
                case "as": return BiComDataType.@as;
                case "al": return BiComDataType.al;
                case "s": return BiComDataType.s;
                case "a": return BiComDataType.a;
            }

            return BiComDataType.Unknown;
        }
    }
}

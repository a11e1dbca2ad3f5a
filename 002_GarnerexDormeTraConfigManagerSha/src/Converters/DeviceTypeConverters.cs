using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

namespace Garnerex.DormeTra.ConfigManager.Shared.Converters
{
    /// <summary>
    /// Типы конвертоа для енумератора DeviceType
    /// </summary>
    public static class DeviceTypeConverters
    {
        /// <summary>
        /// Получить числовое значение типа
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public static uint ToUint(this DeviceType deviceType)
        {
            // Gives the raw numeric value of the enum member with no range check; a negative
            // underlying value wraps to a large uint.
            return (uint)deviceType;
        }

        /// <summary>
        /// Получить числовое значение типа
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public static int ToInt(this DeviceType deviceType)
        {
            // Gives the raw numeric value of the enum member, the same value that ToUint gives for
            // non-negative members.
            return (int)deviceType;
        }
    }
}

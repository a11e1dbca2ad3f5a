using System;

namespace Garnerex.DormeTra.ConfigManager.Shared.Converters
{
    /// <summary>
    /// Конвертер температуры
    /// </summary>
    public static class TemperatureConverter
    {
        /// <summary>
        /// Преобразование градусов цельсия в градусы фаренгейта
        /// </summary>
        /// <param name="celsius"></param>
        /// <returns></returns>
        public static double CelsiusToFahrenheit(double celsius)
        {
            // The result is rounded to a whole degree with banker's rounding, the Math.Round
            // default. Example: 37 °C gives 98.6 and rounds to 99; 0 °C gives 32.
            return Math.Round(celsius * 9 / 5 + 32);
        }
    }
}

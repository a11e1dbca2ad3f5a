using System.Collections.Generic;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    /// <summary>
    /// Map between rating and background color and name of the control color
    /// </summary>
    public class RateCalculator
    {
        /// <summary>
        /// Color map
        /// </summary>
        public static Dictionary<DeviceRating, Color> ColorMap = new Dictionary<DeviceRating, Color>()
            {
                    { DeviceRating.APlus, Color.Green },
                    { DeviceRating.A, Color.GreenYellow },
                    { DeviceRating.B, Color.Yellow },
                    { DeviceRating.C, Color.Orange },
                    { DeviceRating.D, Color.OrangeRed },
                    { DeviceRating.F, Color.Red },
                    { DeviceRating.Unknown, Color.DarkGray }
            };
        /// <summary>
        /// background map
        /// </summary>
        public static Dictionary<DeviceRating, string> BgMap = new Dictionary<DeviceRating, string>()
            {
                    { DeviceRating.APlus, "GreenBox" },
                    { DeviceRating.A, "GreenBox" },
                    { DeviceRating.B, "YellowBox" },
                    { DeviceRating.C, "OrangeBox" },
                    { DeviceRating.D, "OrangeRedBox" },
                    { DeviceRating.F, "RedBox" },
                    { DeviceRating.Unknown, "RedBox" }
            };
    }
}

using System.Globalization;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
    /// <summary>
    /// Export and import of the grid view as CSV.
    /// </summary>
    public class GridViewCSV
    {
        /// <summary>
        /// Decimal separator of numbers shown in the grid and written to CSV; the culture's one
        /// unless an export or import chose another.
        /// </summary>
        public static string NumberDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
    }
}

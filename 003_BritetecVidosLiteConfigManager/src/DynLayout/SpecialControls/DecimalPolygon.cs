using System.Collections.Generic;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>A polygon in the device's normalised coordinates (-1 to 1).</summary>
    public class DecimalPolygon
    {
        public List<PointF> Vertices { get; } = new List<PointF>();
    }
}

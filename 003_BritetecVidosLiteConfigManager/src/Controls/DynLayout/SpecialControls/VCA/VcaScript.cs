using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    /// <summary>Names of the task types of a VCA script, by the type id of a task line.</summary>
    public static class VcaScript
    {
        public static readonly Dictionary<byte, string> VCATaskMapping = new Dictionary<byte, string>
        {
            { 1, "Object in field" },
            { 2, "Crossing line" }
        };
    }
}

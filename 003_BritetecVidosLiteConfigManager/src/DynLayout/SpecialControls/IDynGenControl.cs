/*
 * A contract for a generated control that carries an ID, a key, its XML definition, the current
 * value, and a pending NewValue with a Changed flag.
 */
using Britetec.VidosLite.ConfigManager.Controls.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public interface IDynGenControl
    {
        string ID { get; set; }
        string Key { get; set; }
        string ControlXml { get; set; }
        string Value { get; set; }
        bool Changed { get; set; }
        string NewValue { get; set; }
    }
}

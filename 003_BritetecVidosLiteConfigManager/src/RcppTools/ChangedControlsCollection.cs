/*
 * Records the latest value per control, keyed by the control id and index joined as text, so
 * repeated changes to one control overwrite one entry instead of adding new ones. Add creates or
 * updates an entry and returns the stored object; Get looks an entry up and returns null when it
 * is absent.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ChangedControl
    {
        public int ControlIndex;
        public string ControlId = "";
        public string Value = "";
        public ChangedControl(int controlIndex, string controlId, string value)
        {
            ControlIndex = controlIndex;
            ControlId = controlId;
            Value = value;
        }
    }
    public class ChangedControlsCollection : System.Collections.Generic.Dictionary<string, ChangedControl>
    {
        public ChangedControl Add(int controlIndex, string controlId, string value)
        {
            // For id "gain" and index 3 the key is "gain+++3"; Get must build the key the same
            // way. An existing entry keeps its object and only its Value changes.
            string key = controlId + "+++" + controlIndex;
            ChangedControl changedControl = null;
            if (!TryGetValue(key, out changedControl))
            {
                changedControl = new ChangedControl(controlIndex, controlId, value);
                Add(key, changedControl);
            }
            else
            {
                changedControl.Value = value;
            }
            return changedControl;
        }
        public ChangedControl Get(int controlIndex, string controlId)
        {
            string key = controlId + "+++" + controlIndex;
            ChangedControl value;
            if (!TryGetValue(key, out value))
            {
                return null;
            }
            return value;
        }
    }
}

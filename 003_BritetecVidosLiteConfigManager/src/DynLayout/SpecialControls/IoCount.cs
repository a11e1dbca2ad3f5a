/*
 * Counts completed reads or writes toward a target and holds the controls involved, which are the
 * given control or an empty sequence when it is null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    // Hilfsklasse für Steuerung von Read/Write-Rückmeldungen
    public class IoCount
    {
        public int Current;
        public int Target;
        public int Error;
        public IEnumerable<IDynControl> Controls;

        public IoCount(int target, IDynControl control)
        {
            Current = 0;
            Target = target;
            if (control != null)
                Controls = new[] { control };
            else
                Controls = Enumerable.Empty<IDynControl>();
        }

        /// <summary>
        /// Returns true only on the call that reaches Target exactly: with a Target of 2, the calls
        /// return false, true, false. Error is not changed here.
        /// </summary>
        public bool Success()
        {
            var found = ++Current;
            return found == Target;
        }
    }
}

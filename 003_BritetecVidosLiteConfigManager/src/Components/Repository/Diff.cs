/*
 * Holds one comparison result for a device identifier: old and new text, a copy of the difference
 * list, and two column indices that start at -1.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public class Diff
    {
        public string UrlID;
        public List<ConfigDiffrence> Diffrences;
        public string Old;
        public string New;

        public int ColumRevA = -1;
        public int ColumRevB = -1;

        /// <summary>
        /// Constructor
        /// </summary>
        public Diff(string urlID, string old, string @new, List<ConfigDiffrence> diffences)
        {
            UrlID = urlID;
            Old = old;
            New = @new;
            // The list is copied, so later changes to the caller's list do not show here; a null
            // argument makes the List constructor throw.
            Diffrences = new List<ConfigDiffrence>(diffences);
        }
    }
}

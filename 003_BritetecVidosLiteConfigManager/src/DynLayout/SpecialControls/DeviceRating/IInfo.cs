/*
 * A contract for a rating entry that holds an Entry and calls pluggable delegates to work out its
 * DeviceRating and its display text.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    public interface IInfo
    {
        bool Multiple { get; }
        string ValueString { get; }
        string DisplayString { get; }
        bool ReadOnly { get; set; }

        void Reset();

        /// <summary>
        /// Callers set these delegates to change how an Entry is rated and shown without changing
        /// the implementer.
        /// </summary>
        Func<Entry, DeviceRating> RatingMethod { get; set; }
        Func<Entry, string> DisplayMethod { get; set; }
        Entry Entry { get; set; }

        DeviceRating Rating { get; }
    }
}

using System;
using System.Globalization;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// The device date and time: the check that marks a device whose clock differs from the
    /// computer's.
    /// </summary>
    public class DynDateTime
    {
        /// <summary>A device clock this far from the computer's counts as wrong.</summary>
        public static readonly TimeSpan MaxTimeOffset = TimeSpan.FromMinutes(1);

        public static StatusInfo s_inconstentTime = new StatusInfo(ControlStatus.Warning, null, tr("The time differs from the computer time or between the devices."));

        private static string tr(string text)
        {
            return Translator.Translate("DynDateTime", text);
        }

        /// <summary>
        /// True when the device time (local or UTC, by its Kind) differs from now: by day when
        /// date is set, else by more than MaxTimeOffset.
        /// </summary>
        public static bool CheckTimeOffset(DateTime deviceTime, bool date)
        {
            DateTime now = deviceTime.Kind == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now;
            if (date)
                return deviceTime.Date != now.Date;
            return (deviceTime - now).Duration() > MaxTimeOffset;
        }

        /// <summary>
        /// Marks the control when its value, a local date ("dd.MM.yyyy") or time ("HH:mm:ss"),
        /// differs from the computer's; returns whether it does.
        /// </summary>
        public static bool CheckTimeOffset(IDynControl control, bool date)
        {
            DateTime value;
            bool differs = DateTime.TryParseExact(control.ValueString, date ? "dd.MM.yyyy" : "HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out value)
                && CheckTimeOffset(date ? value : DateTime.Today.Add(value.TimeOfDay), date);
            control.SetStatus(s_inconstentTime, differs);
            return differs;
        }
    }
}

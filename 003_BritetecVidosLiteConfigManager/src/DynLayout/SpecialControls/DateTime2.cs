using System;
using System.Globalization;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// The date and time page of RCP+ devices: a group of setting controls that load and save their
    /// own values, and the reading of the device's date-time text.
    /// </summary>
    public class DateTime2 : DynControlManager<object>
    {
        private static ClassInfo m_classInfo;

        public DateTime2()
        {
            m_control = new object();
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static ClassInfo GetClassInfo()
        {
            return m_classInfo ?? (m_classInfo = new ClassInfo("DateTime2", a => new DateTime2()));
        }

        /// <summary>A device time, in UTC.</summary>
        public class DateTimeContainer
        {
            public DateTime DateTime { get; private set; }

            /// <summary>
            /// The date-time text of the device (CONF_SYSTEM_DATETIME), read as UTC unless it names
            /// its offset; null when it is no date and time.
            /// </summary>
            public static DateTimeContainer ParseDateTime(string text)
            {
                DateTime value;
                if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out value))
                    return null;
                return new DateTimeContainer { DateTime = value };
            }
        }
    }
}

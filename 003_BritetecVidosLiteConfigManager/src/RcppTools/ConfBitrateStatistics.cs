/*
 * Decodes a bitrate statistics value on top of ConfBase. The base constructor copies the raw
 * array, then Set reads two 32-bit second counts, local time and UTC, from offsets 0 and 4.
 * VVItems and GetValueViewItems expose these two properties for display through RcppValueView.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfBitrateStatistics : ConfBase, IValueView, IReflectionAware
    {
        // IReflectionAware implementation
        public string [,] VVItems
		{
            // Each row pairs a display label with the name of the property that supplies its
            // value.
            get { return new string[,] { {"Local Time Secounds Since 2000",      "LocalTimeSecoundsSince2000" }
                , { "UTC Secounds Since 2000",      "UTCSecoundsSince2000" }}; }
		}
		public static List<ValueViewItem> GetValueViewItems(byte[] value)
		{
            ConfBitrateStatistics confBaseTA = new ConfBitrateStatistics(value);
            return RcppValueView.Get(typeof(ConfBitrateStatistics), confBaseTA);
        }

        private UInt32 m_localTimeSecoundsSince2000;
        public UInt32 LocalTimeSecoundsSince2000                             
        {
            get { return m_localTimeSecoundsSince2000; }
        }

        private UInt32 m_utcSecoundsSince2000;
        public UInt32 UTCSecoundsSince2000
        {
            get { return m_utcSecoundsSince2000; }
        }

        // opt Field of record
        private List<ConfBitrateStatisticsRecord> m_records = new List<ConfBitrateStatisticsRecord>();
        public List<ConfBitrateStatisticsRecord> Records
        {
            get { return m_records; }
        }

        public ConfBitrateStatistics(byte[] arr) : base(arr)
        {
            Set();
        }

        /// <summary>
        /// Requires at least 32 bytes and reads only the first 8 of them; for a shorter or missing
        /// array both times stay 0.
        /// </summary>
        public void Set()
        {
            if (m_valArr == null || m_valArr.Length < 32)
            {
                return;
            }
            m_localTimeSecoundsSince2000 = ConvertArray.ToUInt32(m_valArr, 0);
            m_utcSecoundsSince2000 = ConvertArray.ToUInt32(m_valArr, 4);

        }	// Set()

    }

    public class ConfBitrateStatisticsRecord
    {
        public ConfBitrateStatisticsRecord()
        {
        }

    }

}

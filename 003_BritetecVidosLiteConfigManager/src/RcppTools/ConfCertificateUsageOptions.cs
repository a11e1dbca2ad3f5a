/*
 * Decodes a certificate-usage block into four header fields and a list of ID/label entries, then
 * offers lookup and display over the result. The constructor hands the bytes to Set, which fills
 * the private fields. The read-only properties expose those fields, and GetCertificateLabel
 * searches the parsed list. GetValueViewItems parses a byte array again and turns the same data
 * into a tree of ValueViewItem nodes.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Holds the RCPP data for the Certificate Usage ID Array configuration variable.
    /// </summary>
    public class ConfCertificateUsageOptions : IValueView, IReflectionAware
    {
        #region Nested classes/Enumerators
        /// <summary>
        /// Backed by uint so that members with bit 31 set, such as 0x80000000, fit. REC_1 and REC_2
        /// share their low bits with REC_1_Trusted and REC_2_Trusted but set bit 30 instead of bit
        /// 31.
        /// </summary>
        public enum UsageEn : uint
        {
            // Category: https
            HTTPS_Server = 0,

            // Category: eap
            EAP_TLS_Client = 1,

            EAP_TLS_Trusted = 0x80000000,

            // Category: tls
            TLS_DATE_Client = 2,

            TLS_DATE_Trusted = 0x80000002,

            ADFS_CA_Trusted = 0x80000003,

            CBS_Trusted = 0x80000004,

            REC_1_Trusted = 0x80000006,

            REC_2_Trusted = 0x80000007,

            VRM_Truested = 0x80000021,

            VRM_Immediate = 0x80000022,

            User_Authentication_Trusted = 0x80000001,

            // Category: syslog
            SYSLOG_Client = 3,

            SYSLOG_Trusted = 0x80000005,

            CBS_Client = 7,

            REC_1 = 0x40000006,

            REC_2 = 0x40000007,

            RECORDING_1_ENC = 9,

            RECORDING_2_ENC = 10
        }
        #endregion

        #region Member variables
        private bool m_certificateUsageWriteSupport = false;
        private int m_maxLabelLength = 0;
        private int m_maxNumberOfLabelsPerUsage = 0;
        private int m_numberOfCertificateUsages = 0;

        private List<ConfItemIntIdAndStringVal> m_certificateUsages = new List<ConfItemIntIdAndStringVal>();
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns an empty table; the rows for this type are built by hand in GetValueViewItems
        /// below.
        /// </summary>
        public string[,] VVItems { get { return new string[,] { }; } }
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfCertificateUsageOptions co = new ConfCertificateUsageOptions(value);
            List<ValueViewItem> items = new List<ValueViewItem>();

            items.Add(new ValueViewItem("Certificate Usage Write Support", co.CertificateUsageWriteSupport));
            items.Add(new ValueViewItem("Max Label Length", co.MaxLabelLength));
            items.Add(new ValueViewItem("Max Number Of Labels Per Usage", co.MaxNumberOfLabelsPerUsage));
            items.Add(new ValueViewItem("Number Of Certificate Usages", co.NumberOfCertificateUsages));

            int idx = 0;
            // Parent node with an empty value. Its children are one node per parsed entry, indexed
            // from 0 in the order the entries were read.
            ValueViewItem certUsages = new ValueViewItem("Certificate Usages", "");
            certUsages.Nodes = new List<ValueViewItem>();
            certUsages.Expand = true;
            items.Add(certUsages);
            foreach (var certUsage in co.CertificateUsages)
            {
                ValueViewItem vi = new ValueViewItem(String.Format(" [{0}]", idx), "");
                vi.Expand = true;
                vi.Nodes = new List<ValueViewItem>();
                // Formats the ID as eight uppercase hex digits, so an ID of 1 shows as 0x00000001.
                vi.Nodes.Add(new ValueViewItem("Cert Usage ID", String.Format("0x{0:X8}", certUsage.ID)));
                vi.Nodes.Add(new ValueViewItem("Usage Label", certUsage.Value));
                certUsages.Nodes.Add(vi);
                idx++;
            }
            return items;
        }
        #endregion

        #region ctor
        public ConfCertificateUsageOptions(byte[] arr)
        {
            Set(arr);
        }
        #endregion

        public void Set(byte[] arr)
        {
            // The four Int32 header fields need 16 bytes. With fewer bytes or null, the object
            // keeps its defaults: write support false, all counts 0 and no entries.
            if (arr == null || arr.Length < 16)
            {
                return;
            }

            int i = 0;

            // Any positive value counts as support; zero and negative values give false.
            m_certificateUsageWriteSupport = ConvertArray.ToInt32(arr, i) > 0;
            i += sizeof(Int32);

            m_maxLabelLength = ConvertArray.ToInt32(arr, i);
            i += sizeof(Int32);

            m_maxNumberOfLabelsPerUsage = ConvertArray.ToInt32(arr, i);
            i += sizeof(Int32);

            // This is the count from the header, and NumberOfCertificateUsages keeps reporting it
            // even when fewer entries fit in the data.
            m_numberOfCertificateUsages = ConvertArray.ToInt32(arr, i);
            i += sizeof(Int32);

            // Entries are appended to the existing list, so calling Set again adds to it. A zero
            // or negative count reads no entries.
            for (int curCertUsageIdx = 0; curCertUsageIdx < m_numberOfCertificateUsages; curCertUsageIdx++)
            {
                // Each entry needs 4 bytes of ID plus 64 bytes of label. For example, a count of 2
                // in a 100-byte array reads the first entry (16 + 68 = 84) and then stops, since
                // the second entry would end at 152.
                if (i + (sizeof(int) + 64) > arr.Length)
                {
                    break; // break out of for loop
                }

                // i is passed by ref, so the next length check and the next entry start wherever
                // this constructor leaves the offset.
                m_certificateUsages.Add(new ConfItemIntIdAndStringVal(arr, ref i, 64));
            }
        }

        /// <summary>
        /// Linear search that returns the label of the first entry with a matching ID. It returns
        /// an empty string when none matches or nothing was parsed.
        /// </summary>
        public string GetCertificateLabel(int certUsageID)
        {
            foreach (ConfItemIntIdAndStringVal certUsage in this.CertificateUsages)
            {
                if (certUsage.ID == certUsageID)
                {
                    return certUsage.Value;
                }
            }

            return "";
        }

        #region Properties
        // Indicates general if write access to cert usage array through RCPP is supported or not
        public bool CertificateUsageWriteSupport { get { return m_certificateUsageWriteSupport; } }

        // MaxLabelLength - Returns the maximum support length of the choosen cert usage ID. The len includes the terminating character;
        public int MaxLabelLength { get { return m_maxLabelLength; } }

        public int MaxNumberOfLabelsPerUsage { get { return m_maxNumberOfLabelsPerUsage; } }

        public int NumberOfCertificateUsages { get { return m_numberOfCertificateUsages; } }

        public List<ConfItemIntIdAndStringVal> CertificateUsages { get { return m_certificateUsages; } }
        #endregion

    }
}

/*
 * Splits a bulk H.264 encoder buffer into a leading 32-bit stream count and the per-profile data
 * after it, which ConfVideoH264EncConfig interprets. GetValueViewItems shows the count first and
 * then the profile nodes.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfVideoH264EncConfigBulk : IValueView, IReflectionAware
    {
        public int NbrOfStreamsPerMode;
        public ConfVideoH264EncConfig m_confVideoH264EncConfig;

        public string[,] VVItems
        {
            get
            {
                return new string[,] {
                    { "NbrOfStreamsPerMode", "NbrOfStreamsPerMode"},
                };
            }
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfVideoH264EncConfigBulk confVideoH264EncConfigBulk = new ConfVideoH264EncConfigBulk(value);
            List<ValueViewItem> vvItems = new List<ValueViewItem>();

            vvItems.AddRange(RcppValueView.Get(typeof(ConfVideoH264EncConfigBulk), confVideoH264EncConfigBulk));
            // This is null when the buffer was shorter than 30 bytes; in that case only the count,
            // left at 0, is shown.
            if (confVideoH264EncConfigBulk.m_confVideoH264EncConfig != null)
            {
                vvItems.AddRange(ConfVideoH264EncConfig.GetValueViewItems(confVideoH264EncConfigBulk.m_confVideoH264EncConfig.m_value));
            }

            return vvItems;
        }

        public ConfVideoH264EncConfigBulk(byte[] arr)
        {
            if (arr == null || arr.Length < 30)
            {
                return;
            }

            NbrOfStreamsPerMode = ConvertArray.ToInt32(arr, 0);
            // Everything after the first 4 bytes goes to the profile parser.
            m_confVideoH264EncConfig = new ConfVideoH264EncConfig(ConvertArray.GetSub(arr, 4, arr.Length - 4));
        }


    }
}

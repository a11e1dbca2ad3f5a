/*
 * Holds a weekly recording schedule as seven HDRecordScheduleItem blocks of 48 bytes each. Set
 * slices a raw buffer into the items, Get joins the items' bytes back in order, and
 * GetOneBytePerValueRepresentation expands each item so every packed value takes its own byte.
 */
using System;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Collections;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class HDRecordSchedule
    {
        public HDRecordScheduleItem[] Schedule { get => m_schedule; set => m_schedule = value; }
        protected HDRecordScheduleItem[] m_schedule = new HDRecordScheduleItem[7];

        // You better ask, with NumOfDaysPerWeek whether it is a 8 day schedule
        public static int[] DayMapRcpp = { 2, // Mon
                                           3, // Tue
                                           4, // Wed
                                           5, // Thu
                                           6, // Fri
                                           0, // Sat
                                           1, // Sun
                                           7  // Public holidays
                                         };

        /// <summary>
        /// Goes through Set, so the object always has seven items, even for null input.
        /// </summary>
        public HDRecordSchedule(byte[] arr)
        {
            Set(arr);
        }

        public void Set(byte[] arr)
        {
            // Null or short input is replaced by 336 zero bytes (7 * 48); longer input has only
            // its first 336 bytes used.
            if (arr == null || arr.Length < HDRecordScheduleItem.BytesCount * 7)
                arr = Enumerable.Repeat((byte)0, HDRecordScheduleItem.BytesCount * 7).ToArray();

            for (int i = 0; i < 7; i++)
                m_schedule[i] = new HDRecordScheduleItem(new ArraySegment<byte>(arr, i * HDRecordScheduleItem.BytesCount, HDRecordScheduleItem.BytesCount));
        }

        public byte [] Get()
        {
            // Sized by the current array length, so a Schedule assigned from outside sets the
            // output size.
            byte[] arr = new byte[HDRecordScheduleItem.BytesCount * m_schedule.Length];
            for (int i = 0; i < m_schedule.Length; i++)
                ConvertArray.Copy(ref arr, i * HDRecordScheduleItem.BytesCount, HDRecordScheduleItem.BytesCount, m_schedule[i].Get());

            return arr;
        }

        // used to get a representation for csv/excel file
        public byte[] GetOneBytePerValueRepresentation()
        {
            // Each 48-byte item expands to 96 bytes, one per nibble, so seven items give 672
            // bytes.
            int byteCount = HDRecordScheduleItem.BytesCount * 2;
            byte[] arr = new byte[byteCount * m_schedule.Length];

            for (int i = 0; i < m_schedule.Length; i++)
                Array.Copy(m_schedule[i].GetOneByteRepresentation(), 0, arr, i * byteCount, byteCount);

            return arr;
        }
    }
}

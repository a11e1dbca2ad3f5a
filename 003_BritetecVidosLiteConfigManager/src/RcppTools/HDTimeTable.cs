/*
 * Holds eight days of sixteen start/stop time intervals plus a per-day "multiple" mark, and
 * converts them to and from a 1024-byte buffer. Each entry takes eight bytes: start (2), stop (2),
 * reserved (4), days in order. Reserved values are kept so they round-trip, while the multiple
 * marks exist only in memory and are set through SetMultiple. The static Get builds the output day
 * by day from an original and an edited table, using the original for days the edited table marks
 * as multiple.
 */
using System;
using System.Collections;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Collections;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class HDTimeTable
    {
        // The timetable command handles 8 days, the 8th day is needed for Classic FW
        private const int m_days = 8;
        public int DayCount { get => m_days; }

        /// <summary>
        /// Intervals per day; with eight bytes each, a day occupies 128 bytes.
        /// </summary>
        private const int m_entries = 16;
        public int EntryCount { get => m_entries; }

        public ushort [,] Start { get => m_start; set => m_start = value; }
        private ushort[,] m_start = new ushort[m_days, m_entries];

        public ushort [,] Stop { get => m_stop; set => m_stop = value; }
        private ushort[,] m_stop = new ushort[m_days, m_entries];

        private uint [,] m_reserved = new uint[m_days, m_entries];
        private bool[] m_multiple = new bool[m_days];

        public HDTimeTable()
        {
            for (int day = 0; day < m_days; day++)
            {
                for (int entry = 0; entry < m_entries; entry++)
                {
                    m_start[day,entry] = 0;
                    m_stop[day,entry] = 0;
                    m_reserved[day,entry] = 0;
                }

                m_multiple[day] = false;
            }
        }

        public HDTimeTable(byte[] arr)
        {
            Set(arr);
        }

        public void Set(byte[] arr)
        {
            // Only an exact 1024-byte buffer (8 * 16 * 8) is decoded; any other input leaves
            // current values as they are.
            if (arr == null || arr.Length != 1024)
                return;

            int pos = 0;

            for (int day = 0; day < m_days; day++)
            {
                for (int entry = 0; entry < m_entries; entry++)
                {
                    m_start[day,entry] = ConvertArray.ToUInt16(arr, pos);
                    m_stop[day,entry] = ConvertArray.ToUInt16(arr, pos + 2);
                    m_reserved[day, entry] = ConvertArray.ToUInt32(arr, pos + 4);
                    pos += 8;
                }
            }
        }

        public void Set(int day, int entry, ushort start, ushort stop)
        {
            if(day < 0 || day >= m_days)
                return;

            if (entry < 0 || entry >= m_entries)
                return;

            m_start[day, entry] = start;
            m_stop[day, entry] = stop;
        }

        /// <summary>
        /// Fills entries from index 0 in list order; null items are skipped without using a slot,
        /// items past the sixteenth are ignored, and entries not reached keep their previous
        /// values.
        /// </summary>
        public void Set(int day, ArrayList intervals)
        {
            int pos = 0;
            foreach (UInt16PairObject u in intervals)
            {
                if (u == null || pos >= m_entries)
                    continue;

                m_start[day, pos] = u.V1;
                m_stop[day, pos] = u.V2;

                pos += 1;
            }
        }

        public void SetMultiple(int day, bool val)
        {
            if (day < 0 || day >= m_days)
                return;

            m_multiple[day] = val;
        }

        public byte[] Get()
        {
            byte[] ret = new byte[m_days * m_entries * 8];
            int pos = 0;

            for (int day = 0; day < m_days; day++)
            {
                for (int entry = 0; entry < m_entries; entry++)
                {
                    ConvertArray.FromUInt16(ref ret, pos, m_start[day,entry]);
                    ConvertArray.FromUInt16(ref ret, pos + 2, m_stop[day,entry]);
                    ConvertArray.FromUInt32(ref ret, pos + 4, m_reserved[day, entry]);
                    pos += 8;
                }
            }

            return ret;
        }

        /// <summary>
        /// Both tables must be non-null; the result has the same 1024-byte layout as Get.
        /// </summary>
        public static byte[] Get(HDTimeTable hdttOrig, HDTimeTable hdttNew)
        {
            // all "New" transferred in a virtual Matrix are Multiple
            // need to be done by day
            // if the day is marked as wrong by user we use the
            // original day.
            byte[] ret = new byte[m_days * m_entries * 8];
            int pos = 0;

            for (int day = 0; day < m_days; day++)
            {
                // no potential Single
                if (hdttNew.IsMultiple(day))
                    hdttOrig.GetDay(ref ret, ref pos, day);
                else
                    hdttNew.GetDay(ref ret, ref pos, day);

            }
            return ret;
        }

        /// <summary>
        /// Writes the 16 entries of one day at pos and moves pos forward 128 bytes, so repeated
        /// calls lay days out in order; ret must have room.
        /// </summary>
        public void GetDay(ref byte[] ret, ref int pos, int day)
        {
            for (int entry = 0; entry < m_entries; entry++)
            {
                ConvertArray.FromUInt16(ref ret, pos, m_start[day, entry]);
                ConvertArray.FromUInt16(ref ret, pos + 2, m_stop[day, entry]);
                ConvertArray.FromUInt32(ref ret, pos + 4, m_reserved[day, entry]);
                pos += 8;
            }
        }

        /// <summary>
        /// Out-of-range day or entry reads as 0, as in GetStop.
        /// </summary>
        public ushort GetStart(int day, int entry)
        {
            if (day < 0 || day >= m_days)
                return 0;

            if (entry < 0 || entry >= m_entries)
                return 0;

            return m_start[day,entry];
        }

        public ushort GetStop(int day, int entry)
        {
            if (day < 0 || day >= m_days)
                return 0;

            if (entry < 0 || entry >= m_entries)
                return 0;

            return m_stop[day,entry];
        }

        /// <summary>
        /// Resets all interval values but leaves the multiple marks as they are.
        /// </summary>
        public void Clear()
        {
            for (int day = 0; day < m_days; day++)
            {
                for (int entry = 0; entry < m_entries; entry++)
                {
                    m_start[day,entry] = 0;
                    m_stop[day,entry] = 0;
                    m_reserved[day,entry] = 0;
                }
            }
        }

        public void Clear(int day)
        {
            // Clear assumes 1 day is selected--period
            if (day < 0 || day >= m_days)
                return;

            for (int entry = 0; entry < m_entries; entry++)
            {
                m_start[day, entry] = 0;
                m_stop[day, entry] = 0;
                m_reserved[day, entry] = 0;
            }
        }

        /// <summary>
        /// True as soon as any start or stop on any day is non-zero; reserved values are not
        /// checked.
        /// </summary>
        public bool IsSelected()
        {
            for(int day = 0; day < m_days; day++)
            {
                for(int unit = 0; unit < m_entries; unit++)
                {
                    if(m_start[day,unit] > 0 || m_stop[day, unit] > 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Out-of-range days count as not multiple.
        /// </summary>
        public bool IsMultiple(int day)
        {
            if (day < 0 || day >= m_days)
                return false;

            return m_multiple[day];
        }
    }
}

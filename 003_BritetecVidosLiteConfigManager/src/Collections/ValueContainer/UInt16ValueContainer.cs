/*
 * Merges ushort values assigned one after another. Value keeps the common value, or drops to 0
 * once a different one arrives, while ValueMin, ValueMax and ValueCount cover every assignment.
 * Example: 10 then 10 keeps Value 10 with count 2; a later 7 gives Value 0, MultipleValue true,
 * min 7 and max 10.
 */
using System;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    public class UInt16ValueContainer : ValueContainer
    {
        private ushort m_value;
        private ushort m_valueMin;
        private ushort m_valueMax;

        public ushort Value
        {
            get
            {
                return m_value;
            }
            set
            {
                // Min and max are updated before the multiple-value check, so they still follow
                // values that arrive after the values differ.
                if (m_firstValue == true)
                {
                    m_valueMin = value;
                    m_valueMax = value;
                }
                else
                {
                    if (m_valueMin > value) { m_valueMin = value; }
                    if (m_valueMax < value) { m_valueMax = value; }
                }
                m_valueCount++;
                if (m_multipleValue == true)
                {
                    return;
                }
                if ((m_firstValue == false) && (m_value.CompareTo(value) != 0))
                {
                    m_multipleValue = true;
                    m_value = 0;
                }
                else
                {
                    m_firstValue = false;
                    m_value = value;
                }
            }
        }

        public ushort ValueMin
        {
            get
            {
                return m_valueMin;
            }
            set
            {
                m_valueMin = value;
            }
        }

        public ushort ValueMax
        {
            get
            {
                return m_valueMax;
            }
            set
            {
                m_valueMax = value;
            }
        }
        /// <summary>
        /// Hides the base Reset. The range is not cleared, because the next first value overwrites
        /// both bounds.
        /// </summary>
        new public void Reset()
        {
            base.Reset();
            m_value = 0;
        }


        public string String
        {
            get
            {
                return m_value.ToString();
            }
        }

        /// <summary>
        /// Writes Value directly, leaving the flags, count and range alone. Text outside 0..65535,
        /// such as "-1" or "70000", or text that is not a number, returns false and keeps the old
        /// value.
        /// </summary>
        public bool FromString(string val)
        {
            try
            {
                m_value = Convert.ToUInt16(val);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}

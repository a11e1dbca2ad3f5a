/*
 * Merges UInt32 values assigned one after another. Value keeps the common value, or drops to 0
 * once a different one arrives, while ValueMin, ValueMax and ValueCount cover every assignment.
 * Example: 4 then 9 gives Value 0, MultipleValue true, min 4, max 9 and count 2.
 */
using System;


namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    using Britetec.VidosLite.ConfigManager.DynLayout;

    public class UInt32ValueContainer : ValueContainer
    {
        private UInt32 m_value;
        private UInt32 m_valueMin;
        private UInt32 m_valueMax;

        public UInt32 Value
        {
            get
            {
                return m_value;
            }
            set
            {
                // On the first value both bounds start at that value; after that they only widen,
                // even once the values differ.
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

        public uint ValueMin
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

        public uint ValueMax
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
        /// Hides the base Reset; the bounds stay until the next first value overwrites them.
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
        /// Writes Value directly, leaving the flags, count and range alone. Negative text, text
        /// above 4294967295, or text that is not a number returns false and keeps the old value.
        /// </summary>
        public bool FromString(string val)
        {
            try
            {
                m_value = Convert.ToUInt32(val);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}

/*
 * Folds a series of assigned 16-bit integers into one value while tracking the smallest and
 * largest seen. The first assignment sets all three; later ones widen the range. When a later
 * value differs from the stored one, the multiple-value flag is set and Value becomes 0, after
 * which only range and count change.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    /// <summary>
    /// Int16 value container.
    /// </summary>
    public class Int16ValueContainer : ValueContainer
    {
        #region Variables and Properties

        /// <summary>
        /// Int16 value
        /// </summary>
        short m_value = 0;
        public short Value
        {
            set
            {
                if (m_firstValue)
                {
                    m_valueMin = value;
                    m_valueMax = value;
                }
                else
                {
                    // With 10, -3, 7 the range ends as Min -3, Max 10, Value 0 with the flag set.
                    if (m_valueMin > value)
                        m_valueMin = value;
                    if (m_valueMax < value)
                        m_valueMax = value;
                }

                m_valueCount++;

                // Once diverged, the stored value is no longer compared or changed.
                if (m_multipleValue)
                    return;

                if (!m_firstValue && m_value.CompareTo(value) != 0)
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

            get { return m_value; }
        }

        /// <summary>
        /// Min Int16 value
        /// </summary>
        short m_valueMin = 0;
        public short ValueMin
        {
            get { return m_valueMin; }
            set { m_valueMin = value; }
        }

        /// <summary>
        /// Max Int16 value
        /// </summary>
        short m_valueMax = 0;
        public short ValueMax
        {
            get { return m_valueMax; }
            set { m_valueMax = value; }
        }

        public string String { get { return m_value.ToString(); } }


        #endregion Variables and Properties

        /// <summary>
        /// Reset
        /// </summary>
        public new void Reset()
        {
            // Clears only the value; minimum and maximum are not touched in this method.
            base.Reset();
            m_value = 0;
        }


        /// <summary>
        /// Convert string to value
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool FromString(string val)
        {
            try
            {
                // Accepts -32768 to 32767; "40000" overflows and returns false, and success sets
                // only the value, not count, flags or range.
                m_value = Convert.ToInt16(val);
            }
            catch { return false; }

            return true;
        }
    }

}

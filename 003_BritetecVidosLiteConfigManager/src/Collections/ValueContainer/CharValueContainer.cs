/*
 * Folds a series of assigned characters into one value while tracking the lowest and highest code
 * point seen. The first assignment sets all three; later ones widen the range. If a later
 * character differs, the multiple-value flag is set and Value becomes '\0', and further
 * assignments only update range and count.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    /// <summary>
    /// Char value container.
    /// </summary>
    public class CharValueContainer : ValueContainer
    {
        #region Variables and Properties

        /// <summary>
        /// Char value
        /// </summary>
        char m_value = '\0';
        public char Value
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
                    // Ordering is by UTF-16 code unit, so 'Z' (90) is below 'a' (97); 'b', 'a',
                    // 'c' give Min 'a', Max 'c', Value '\0'.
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
                    m_value = '\0';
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
        /// Min char value
        /// </summary>
        char m_valueMin = '\0';
        public char ValueMin
        {
            get { return m_valueMin; }
            set { m_valueMin = value; }
        }

        /// <summary>
        /// Max char value
        /// </summary>
        char m_valueMax = '\0';
        public char ValueMax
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
            m_value = '\0';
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
                // The text must be exactly one character; "ab" or an empty string throws and the
                // method returns false. Success sets only the value, not count, flags or range.
                m_value = Convert.ToChar(val);
            }
            catch { return false; }

            return true;
        }
    }

}

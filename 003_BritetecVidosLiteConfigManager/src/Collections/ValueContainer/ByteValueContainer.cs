/*
 * Folds a series of assigned bytes into one value while tracking the lowest and highest seen. The
 * first assignment sets value, minimum and maximum; later ones widen the range. When a value
 * differs from the stored one, the multiple-value flag is set and Value drops to 0. The fields for
 * the count and flags come from the base ValueContainer.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    /// <summary>
    /// Byte value container.
    /// </summary>
    public class ByteValueContainer : ValueContainer
    {
        #region Variables and Properties

        /// <summary>
        /// Byte value
        /// </summary>
        byte m_value = 0;
        public byte Value
        {
            set
            {
                // Min and max are updated before the multiple-value check, so they keep tracking
                // after values diverge: 5, 9, 3 give Min 3, Max 9, Value 0, count 3.
                if (m_firstValue)
                {
                    m_valueMin = value;
                    m_valueMax = value;
                }
                else
                {
                    if (m_valueMin > value)
                        m_valueMin = value;
                    if (m_valueMax < value)
                        m_valueMax = value;
                }

                m_valueCount++;

                // After divergence the stored value stays 0, whatever follows.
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
        /// Min byte value
        /// </summary>
        byte m_valueMin = 0;
        public byte ValueMin
        {
            get { return m_valueMin; }
            set { m_valueMin = value; }
        }

        /// <summary>
        /// Max byte value
        /// </summary>
        byte m_valueMax = 0;
        public byte ValueMax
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
            // Only the value is cleared here; minimum and maximum are not touched in this method.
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
                // Parses decimal text; anything outside 0 to 255 or non-numeric returns false, and
                // success sets only the value, not count, flags or range.
                m_value = Convert.ToByte(val);
            }
            catch { return false; }

            return true;
        }
    }

}

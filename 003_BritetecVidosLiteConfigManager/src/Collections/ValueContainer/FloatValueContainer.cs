/*
 * Folds a series of assigned floats into one value while tracking the smallest and largest seen.
 * The first assignment sets all three; later ones widen the range. When a later value compares
 * unequal to the stored one, the multiple-value flag is set and Value becomes 0; after that only
 * range and count change.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    /// <summary>
    /// Float value container.
    /// </summary>
    public class FloatValueContainer : ValueContainer
    {
        #region Variables and Properties

        /// <summary>
        /// Float value
        /// </summary>
        float m_value = 0;
        public float Value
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
                    // With 0.5, -2, 3 the range ends as Min -2, Max 3, Value 0 with the flag set.
                    if (m_valueMin > value)
                        m_valueMin = value;
                    if (m_valueMax < value)
                        m_valueMax = value;
                }

                m_valueCount++;

                if (m_multipleValue)
                    return;

                // Comparison is exact, so 0.1f and a float rounded from another calculation may
                // count as different.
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
        /// Min float value
        /// </summary>
        float m_valueMin = 0;
        public float ValueMin
        {
            get { return m_valueMin; }
            set { m_valueMin = value; }
        }

        /// <summary>
        /// Max float value
        /// </summary>
        float m_valueMax = 0;
        public float ValueMax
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
            base.Reset();
            // Clears only the value; minimum and maximum are not touched in this method.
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
                // Text is parsed as double and then narrowed, so "0.1" is rounded to the nearest
                // float and values beyond float range become infinity.
                m_value = (float)Convert.ToDouble(val);
            }
            catch { return false; }

            return true;
        }
    }

}

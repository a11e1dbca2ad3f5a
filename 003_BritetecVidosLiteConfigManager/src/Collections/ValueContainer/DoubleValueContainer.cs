/*
 * Folds a series of assigned doubles into one value while tracking the smallest and largest seen.
 * The first assignment sets all three; later ones widen the range. When a later value compares
 * unequal to the stored one, the multiple-value flag is set and Value becomes 0; after that only
 * range and count change.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    /// <summary>
    /// Double value container.
    /// </summary>
    public class DoubleValueContainer : ValueContainer
    {
        #region Variables and Properties

        /// <summary>
        /// Double value
        /// </summary>
        double m_value = 0;
        public double Value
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
                    // With 2.5, 1.0, 4.0 the range ends as Min 1.0, Max 4.0, Value 0 with the flag
                    // set.
                    if (m_valueMin > value)
                        m_valueMin = value;
                    if (m_valueMax < value)
                        m_valueMax = value;
                }

                m_valueCount++;

                if (m_multipleValue)
                    return;

                // double.CompareTo treats two NaN values as equal, so repeated NaN assignments do
                // not set the flag.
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
        /// Min double value
        /// </summary>
        double m_valueMin = 0;
        public double ValueMin
        {
            get { return m_valueMin; }
            set { m_valueMin = value; }
        }

        /// <summary>
        /// Max double value
        /// </summary>
        double m_valueMax = 0;
        public double ValueMax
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
                // Parsing uses the current culture's number format; text that is not a number
                // returns false and success sets only the value.
                m_value = Convert.ToDouble(val);
            }
            catch { return false; }

            return true;
        }
    }

}

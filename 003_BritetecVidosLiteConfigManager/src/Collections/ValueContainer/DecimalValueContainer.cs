/*
 * Folds a series of assigned decimals into one value while tracking the smallest and largest seen.
 * The first assignment sets all three; later ones widen the range. When a later value compares
 * unequal to the stored one, the multiple-value flag is set and Value becomes 0; after that only
 * range and count change.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    /// <summary>
    /// Decimal value container.
    /// </summary>
    public class DecimalValueContainer : ValueContainer
    {
        #region Variables and Properties

        /// <summary>
        /// Decimal value
        /// </summary>
        decimal m_value = 0;
        public decimal Value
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
                    if (m_valueMin > value)
                        m_valueMin = value;
                    if (m_valueMax < value)
                        m_valueMax = value;
                }

                m_valueCount++;

                if (m_multipleValue)
                    return;

                // CompareTo ignores scale, so 1.5 then 1.50 counts as equal; the else branch then
                // stores 1.50, so the representation of the last equal value is kept.
                if (!m_firstValue && m_value.CompareTo(value) != 0)
                {
                    m_multipleValue = true;
                    // A divergent set shows 0, which cannot be told apart from a real 0 without
                    // the flag.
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
        /// Min decimal value
        /// </summary>
        decimal m_valueMin = 0.0M;
        public decimal ValueMin
        {
            get { return m_valueMin; }
            set { m_valueMin = value; }
        }

        /// <summary>
        /// Max decimal value
        /// </summary>
        decimal m_valueMax = 0.0M;
        public decimal ValueMax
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
                // Parsing uses the current culture's separators, so "1,5" may read as 1.5 or 15
                // depending on the system; failure returns false.
                m_value = Convert.ToDecimal(val);
            }
            catch { return false; }

            return true;
        }
    }

}

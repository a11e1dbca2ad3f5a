/*
 * Folds a series of assigned 32-bit integers into one value while tracking the smallest and
 * largest seen and recording every assigned value in order. The first assignment sets value,
 * minimum and maximum; later ones widen the range. When a later value differs from the stored one,
 * the multiple-value flag is set and Value becomes 0, but the list and range keep growing.
 */
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    /// <summary>
    /// Int32 value container.
    /// </summary>
    public class Int32ValueContainer : ValueContainer
    {
        #region Variables and Properties

        /// <summary>
        /// List of all registered values
        /// </summary>
        List<int> m_values = new List<int>();

        /// <summary>
        /// The live list is returned, so changes made by a caller alter the container's record.
        /// </summary>
        public List<int> ValuesList
        {
            get { return m_values; }
        }


        /// <summary>
        /// Int32 value
        /// </summary>
        int m_value = 0;
        public int Value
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
                // Values are recorded before the divergence check: 4, 4, 7 give ValuesList 4, 4,
                // 7, Min 4, Max 7, Value 0 and count 3.
                m_values.Add(value);

                if (m_multipleValue)
                    return;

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
        /// Min Int32 value
        /// </summary>
        int m_valueMin = 0;
        public int ValueMin
        {
            get { return m_valueMin; }
            set { m_valueMin = value; }
        }

        /// <summary>
        /// Max Int32 value
        /// </summary>
        int m_valueMax = 0;
        public int ValueMax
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
            // FromString bypasses the value list.
            m_values.Clear();
            // The list is emptied before the base state is reset; minimum and maximum are not
            // touched in this method.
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
                // Non-numeric text or values beyond the int range return false.
                m_value = Convert.ToInt32(val);
            }
            catch { return false; }

            return true;
        }
    }

}

/*
 * Folds a series of assigned values of any type into one, using object.Equals for comparison.
 * There is no range tracking here.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    /// <summary>
    /// Generic value container.
    /// </summary>
    public class GenericValueContainer<T> : ValueContainer
    {
        #region Variables and Properties

        /// <summary>
        /// Value of generic type
        /// </summary>
        T m_value = default;
        public T Value
        {
            set
            {
                // Every assignment is counted, even after values have diverged.
                m_valueCount++;

                if (m_multipleValue)
                    return;

                // object.Equals treats two nulls as equal and otherwise uses the type's own Equals
                // override.
                if (!m_firstValue && !object.Equals(m_value, value))
                {
                    // Unlike the numeric containers, the first value is kept rather than reset
                    // when values diverge, so only the flag marks the mixed state.
                    m_multipleValue = true;
                }
                else
                {
                    m_firstValue = false;
                    m_value = value;
                }
            }

            get { return m_value; }
        }

        public string String
        {
            get
            {
                // A null value gives an empty string.
                if (m_value != null)
                    return m_value.ToString();
                else
                    return "";
            } 
        }

        #endregion Variables and Properties
    }
}

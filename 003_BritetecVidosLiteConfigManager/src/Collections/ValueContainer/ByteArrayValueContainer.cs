/*
 * Folds a series of assigned byte arrays into one: the first is stored, and when a later one does
 * not match it under ConvertArray.Equals, the flag is set and Value becomes null. String formats
 * the current array through ConvertArray.ToBinAscii.
 */
using System;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    /// <summary>
    /// Byte array value container.
    /// </summary>
    public class ByteArrayValueContainer : ValueContainer
    {
        #region Variables and Properties

        /// <summary>
        /// Byte arry value
        /// </summary>
        byte[] m_value;
        public byte[] Value
        {
            set
            {
                // Every assignment is counted, even after values have diverged.
                m_valueCount++;

                if (m_multipleValue)
                    return;

                if (!m_firstValue && !ConvertArray.Equals(m_value, value))
                {
                    m_multipleValue = true;
                    m_value = null;
                }
                else
                {
                    m_firstValue = false;
                    // The array reference itself is stored, so later changes to the caller's array
                    // show up here.
                    m_value = value;
                }
            }

            get { return m_value; }
        }


        public string String { get { return ConvertArray.ToBinAscii(m_value); } }


        #endregion Variables and Properties

        /// <summary>
        /// Reset
        /// </summary>
        public new void Reset()
        {
            base.Reset();
            m_value = null;
        }

        /// <summary>
        /// Convert hex characters to a byte array
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool FromString(string val)
        {
            // Writes the value directly, leaving count and flags untouched; true is returned
            // whenever the conversion call does not throw.
            m_value = ConvertArray.FromString(val, false);

            return true;
        }
    }
}

/*
 * Collects object values assigned one after another and reports either the single common value or
 * a multiple-value state, in which Value holds a boxed 0. Equality uses object.Equals, so a boxed
 * int 1 and a boxed long 1 count as different values.
 */
using System;
using Britetec.VidosLite.ConfigManager.DynLayout;


namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    public class ObjectValueContainer : ValueContainer
    {
        private object m_value = 0;

        public object Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_valueCount++;
                if (m_multipleValue == true)
                {
                    return;
                }
                if ((m_firstValue == false) && (!object.Equals(m_value, value)))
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

        /// <summary>
        /// Hides the base Reset, so only a call made through this type also clears Value to null.
        /// </summary>
        new public void Reset()
        {
            base.Reset();
            m_value = null;
        }


        /// <summary>
        /// Returns the text up to the first NUL character when one occurs after the first position;
        /// null gives an empty string.
        /// </summary>
        public string String
        {
            get
            {
                if (m_value != null)
                {
                    string str = m_value.ToString();
                    int index = str.IndexOf('\0');
                    if (index > 0)
                    {
                        str = str.Substring(0, index);
                    }
                    return str;
                }
                return "";
            }
        }

        /// <summary>
        /// Stores the string directly without touching the counters or flags, and always returns
        /// true.
        /// </summary>
        public bool FromString(string val)
        {
            try
            {
                m_value = val;
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}

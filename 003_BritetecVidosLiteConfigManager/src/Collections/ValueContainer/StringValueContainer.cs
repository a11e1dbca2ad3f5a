/*
 * Merges string values assigned one after another. Value keeps the common string, or becomes
 * "<multiple>" once a different one arrives. Values keeps every assigned string in order,
 * duplicates included.
 */
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    using Britetec.VidosLite.ConfigManager.DynLayout;

    public class StringValueContainer : ValueContainer
    {
        private string m_value = "";
        private List<string> m_values = new List<string>();


        public List<string> Values
        {
            get
            {
                return m_values;
            }
        }
        public string Value
        {
            get
            {
                return m_value;
            }
            set
            {
                // null is stored as an empty string, so null and "" count as the same value.
                if (value == null)
                {
                    value = "";
                }
                m_values.Add(value);
                m_valueCount++;
                // Values has already grown at this point, so it keeps collecting after the
                // multiple state is reached; the early return only skips the comparison.
                if (m_multipleValue == true)
                {
                    return;
                }
                if ((m_firstValue == false) && (String.Equals(m_value, value) == false))
                {
                    m_multipleValue = true;
                    m_value = "<multiple>";
                }
                else
                {
                    m_firstValue = false;
                    m_value = value;
                }
            }
        }

        /// <summary>
        /// Also clears the collected list, which the base Reset does not know about.
        /// </summary>
        new public void Reset()
        {
            m_values.Clear();
            base.Reset();
            m_value = "";
        }

        public string String
        {
            get
            {
                return m_value;
            }
        }

        /// <summary>
        /// Replaces Value only; Values, the counters and the flags are unchanged.
        /// </summary>
        public bool FromString(string val)
        {
            m_value = val;
            return true;
        }
    }
}

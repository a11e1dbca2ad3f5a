/*
 * Shared state for containers that merge values from several sources: whether the first value is
 * still awaited, whether differing values were seen and how many were assigned, plus a changed
 * flag and a free tag. Derived types update these fields in their Value setters and declare their
 * own Reset and String.
 */
using System;


namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    using  Britetec.VidosLite.ConfigManager.DynLayout;

    public abstract class ValueContainer
    {
        protected bool m_firstValue = true;
        protected bool m_multipleValue = false;
        protected int m_valueCount = 0;
        protected bool m_changed = false;
        protected object m_tag = null;
       
        public int ValueCount
        {
            get
            {
                return m_valueCount;
            }
            set
            {
                m_valueCount = value;
            }
        }
        /// <summary>
        /// Setting the flag by hand also sets ValueCount to zero.
        /// </summary>
        public bool MultipleValue
        {
            get
            {
                return m_multipleValue;
            }
            set
            {
                m_multipleValue = value;
                m_valueCount = 0;
            }
        }    

        /// <summary>
        /// Leaves Changed and Tag as they are. Because derived Reset methods hide this one, a call
        /// through a ValueContainer reference resets only these fields.
        /// </summary>
        public void Reset()
        {
            m_firstValue = true;
            m_multipleValue = false;
            m_valueCount = 0;
        }
  
        public string String
        {
            get
            {
                return "";
            }
        }

        public bool Changed
        {
            get
            {
                return m_changed;
            }
            set
            {
                m_changed = value;
            }
        }

        public object Tag
        {
            get
            {
                return m_tag;
            }
            set
            {
                m_tag = value;
            }
        }
    }
}

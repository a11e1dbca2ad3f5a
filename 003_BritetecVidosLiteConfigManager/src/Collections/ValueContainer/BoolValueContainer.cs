/*
 * Folds a series of assigned booleans into one: the first is stored, and once a later one differs,
 * the multiple-value flag is set and Value stays false.
 */
namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    /// <summary>
    /// Bool value container.
    /// </summary>
    public class BoolValueContainer : ValueContainer
    {
        #region Variables and Properties

        /// <summary>
        /// Bool value
        /// </summary>
        bool m_value = false;
        public bool Value
        {
            set
            {
                // The first assignment is detected by the count, not the first-value flag; for
                // true, true, false the result is false with the flag set and a count of 3.
                if (m_valueCount == 0)
                {
                    m_value = value;
                }
                else
                {
                    if (m_value != value)
                    {
                        m_multipleValue = true;
                        m_value = false;
                    }

                }
                m_valueCount++;
            }

            get { return m_value; }
        }

        #endregion Variables and Properties

        /// <summary>
        /// Reset
        /// </summary>
        public new void Reset()
        {
            // Because this method hides the base one, calling Reset through a ValueContainer
            // reference skips clearing the value here.
            base.Reset();
            m_value = false;
        }
    }

}

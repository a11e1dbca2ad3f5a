/*
 * Generic holder for a minimum and a maximum whose types may differ; nothing checks that the
 * minimum is below the maximum.
 */
namespace Britetec.VidosLite.ConfigManager.Collections
{
    /// <summary>
    /// Simple class for transporting two generic values
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    /// <typeparam name="T2"></typeparam>
    internal class GenericMinMaxValue<T1, T2>
    {
        #region Variables and Properties

        T1 m_minimum;
        public T1 Minimum
        {
            get { return m_minimum; }
            set { m_minimum = value; }
        }

        T2 m_maximum;
        public T2 Maximum
        {
            get { return m_maximum; }
            set { m_maximum = value; }
        }

        #endregion Variables and Properties

        /// <summary>
        /// Leaves both bounds at default(T1) and default(T2), for example 0 for int or null for
        /// string.
        /// </summary>
        public GenericMinMaxValue() { }
        public GenericMinMaxValue(T1 minimum, T2 maximum)
        {
            m_minimum = minimum;
            m_maximum = maximum;
        }
    }
}

/*
 * Generic holder for two independently typed values that can be read and replaced through
 * properties.
 */
namespace Britetec.VidosLite.ConfigManager.Collections
{
    /// <summary>
    /// Simple class for transporting two generic values
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    /// <typeparam name="T2"></typeparam>
    public class GenericContainer2<T1,T2>
    {
        #region Variables and Properties

        T1 m_t1;    
        public T1 Value1 
        { 
            get {return m_t1;} 
            set { m_t1 = value; }
        }

        T2 m_t2;   
        public T2 Value2 
        { 
            get { return m_t2; } 
            set { m_t2 = value; }
        }
        #endregion Variables and Properties

        public GenericContainer2() { }
        public GenericContainer2(T1 t1, T2 t2) 
        {
            m_t1 = t1;
            m_t2 = t2;
        }
        /// <summary>
        /// Copies the two values, so for reference types both containers point to the same objects;
        /// passing null throws NullReferenceException on the first property read.
        /// </summary>
        public GenericContainer2(GenericContainer2<T1, T2> container)
        {
            m_t1 = container.Value1;
            m_t2 = container.Value2;
        }
    }
}

/*
 * Four small pair holders with read/write properties: two strings, two ints, two ushorts and two
 * objects. None compares or validates its values; only the int pair can clear itself.
 */
namespace Britetec.VidosLite.ConfigManager.Collections
{
    public class StringPairObject
    {
        #region Variables and Properties

        /// <summary>
        /// Name and Value start as empty strings, so a default instance never returns null until
        /// null is assigned.
        /// </summary>
        private string m_name = "";
        public string Name { get { return m_name; } set { m_name = value; } }

        private string m_value = "";
        public string Value { get { return m_value; } set { m_value = value; } }

        #endregion Variables and Properties

        public StringPairObject() { }
        public StringPairObject(string name, string val) { m_name = name; m_value = val; }
    }


    public class IntPairObject
    {
        #region Variables and Properties

        /// <summary>
        /// Both ints start at 0, the same state Clear restores.
        /// </summary>
        private int m_v1;
        public int V1 { get { return m_v1; } set { m_v1 = value; } }

        private int m_v2;
        public int V2 { get { return m_v2; } set { m_v2 = value; } }

        #endregion Variables and Properties

        public IntPairObject() { }
        public IntPairObject(int v1, int v2) { m_v1 = v1; m_v2 = v2; }

        /// <summary>Clear values (0,0)</summary>
        public void Clear() { m_v1 = 0; m_v2 = 0; }
    }

    public class UInt16PairObject
    {
        #region Variables and Properties

        private ushort m_v1;
        public ushort V1 { get { return m_v1; } set { m_v1 = value; } }

        private ushort m_v2;
        public ushort V2 { get { return m_v2; } set { m_v2 = value; } }

        #endregion Variables and Properties

        /// <summary>
        /// The only constructor needs both values, so this pair cannot be created without
        /// arguments.
        /// </summary>
        public UInt16PairObject(ushort v1, ushort v2) { m_v1 = v1; m_v2 = v2; }
    }

    public class ObjectPairObject
    {
        #region Variables and Properties

        /// <summary>
        /// Both slots start as a boxed int 0, not null, so code testing V1 or V2 against null sees
        /// a value on a default instance.
        /// </summary>
        private object m_v1 = 0;
        public object V1 { get { return m_v1; } set { m_v1 = value; } }

        private object m_v2 = 0;
        public object V2 { get { return m_v2; } set { m_v2 = value; } }

        #endregion Variables and Properties

        public ObjectPairObject() { }
        /// <summary>
        /// Any object, including null, is accepted for either slot.
        /// </summary>
        public ObjectPairObject(object v1, object v2) { m_v1 = v1; m_v2 = v2; }
    }
}

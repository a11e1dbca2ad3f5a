namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// A storage pool selected as target of a page: its number in the system, its name and the id
    /// of its tree node.
    /// </summary>
    public class Pool
    {
        public int ID { get; }
        public string Name { get; }
        public string NodeID { get; }

        public Pool(int id, string name, string nodeID)
        {
            ID = id;
            Name = name;
            NodeID = nodeID;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>A storage pool of the system configuration that a page works on.</summary>
    public class Pool
    {
        public Pool(int id, string name, string nodeID)
        {
            ID = id;
            Name = name;
            NodeID = nodeID;
        }

        public int ID { get; }
        public string Name { get; }
        public string NodeID { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}

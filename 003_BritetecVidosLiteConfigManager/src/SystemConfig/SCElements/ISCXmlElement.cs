using System.Xml;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
    /// <summary>
    /// An element of the system database, backed by its XML node (see SCElementBase).
    /// </summary>
    public interface ISCXmlElement
    {
        event SCElementBase.Synchronized synchronized;

        SCNodeType NodeType { get; }
        string ID { get; }
        int OrderID { get; set; }
        XmlElement DbXML { get; }
        XmlElement CurrentXML { get; }

        void Create(XmlElement element, ISystemConfig systemConfig, bool outOfSync);
        bool Update(ISCXmlElement element, bool fromDB);
        bool Sync();
        void Dispose();
    }

    /// <summary>
    /// Marks an element that holds a collection of child elements (SCCollection).
    /// </summary>
    public interface ISCCollection
    {
    }
}

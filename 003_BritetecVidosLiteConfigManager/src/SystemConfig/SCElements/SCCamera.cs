using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
    /// <summary>
    /// A video input of a device in the system database: device/camera[@id].
    /// </summary>
    public class SCCamera : SCElementBase
    {
        public enum ChildNodes
        {
            name,
            configured,
            coding,
            trackid
        }

        public static readonly Dictionary<ChildNodes, string> ChildNodesXPath = new Dictionary<ChildNodes, string>
        {
            { ChildNodes.name, "name" },
            { ChildNodes.configured, "configured" },
            { ChildNodes.coding, "coding" },
            { ChildNodes.trackid, "trackid" }
        };

        public SCCamera()
        {
            m_nodeType = SCNodeType.camera;
        }

        /// <summary>
        /// The camera number of the id attribute; 0 when it is not a number.
        /// </summary>
        public int IDNum
        {
            get
            {
                int.TryParse(ID, out int id);
                return id;
            }
        }

        public string Name
        {
            get { return GetNodeValue(ChildNodesXPath[ChildNodes.name], string.Empty); }
            set { SetNodeValue(value, ChildNodesXPath[ChildNodes.name]); }
        }

        /// <summary>
        /// "1" or "0"; empty when never set, which counts as configured.
        /// </summary>
        public string Configured
        {
            get { return GetNodeValue(ChildNodesXPath[ChildNodes.configured], string.Empty); }
            set { SetNodeValue(value, ChildNodesXPath[ChildNodes.configured]); }
        }

        public string Coding
        {
            get { return GetNodeValue(ChildNodesXPath[ChildNodes.coding], string.Empty); }
            set { SetNodeValue(value, ChildNodesXPath[ChildNodes.coding]); }
        }

        public uint TrackID
        {
            get
            {
                uint.TryParse(GetNodeValue(ChildNodesXPath[ChildNodes.trackid], string.Empty), out uint trackID);
                return trackID;
            }
        }
    }
}

/*
 * Declares path-based edits of an XML configuration, each optionally tagged, plus fetching an
 * element as a node.
 */
using System.Xml;

namespace Britetec.SystemData;

public interface ISystemData
{
    bool SetElement(string path, string value);
    bool SetElement(string path, string value, object oTag);
    bool RemoveElement(string path);
    bool RemoveElement(string path, object oTag);
    XmlElement GetElementAsNode(string path);
}

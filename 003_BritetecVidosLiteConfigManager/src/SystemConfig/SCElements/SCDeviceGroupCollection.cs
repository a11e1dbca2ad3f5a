/*
 * Holds the top-level device groups and converts between their XML nodes and a CNode tree.
 * SCDeviceGroupTools writes a CNode and all its descendants as nested group elements with id and
 * name attributes. GetGroup searches the group tree by ID, and GetGroupsAsCNodes rebuilds a CNode
 * tree from the loaded groups.
 */
using System.Collections.Generic;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  public class SCDeviceGroupTools
  {
    /// <summary>
    /// Recursion follows the CNode tree, appending each child's element under its parent's element.
    /// </summary>
    public static void CreateDeviceGroupsInnerXml(XmlElement parentNode, CNode node)
    {

      XmlElement groupEl = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.deviceGroup]);
      groupEl.SetAttribute("id", node.ID);
      groupEl.SetAttribute("name", node.Name);
      parentNode.AppendChild(groupEl);
      if (node.ChildNodes != null)
      {
        foreach (CNode child in node.ChildNodes)
        {
          CreateDeviceGroupsInnerXml(groupEl, child);
        }
      }
    }
  }

  public class SCDeviceGroupCollection : SCCollection<SCDeviceGroup>
  {
    public SCDeviceGroupCollection()
      :base()
    {
      m_nodeType = SCNodeType.deviceGroups;
    }
    public override void Create(XmlElement element, ISystemConfig systemConfig, bool outOfSync)
    {
      base.Create(element, systemConfig, outOfSync);
      List<string> deviceIDs = new List<string>(m_elementsDict.Keys);
    }

    /// <summary>
    /// Checks the top-level groups by key first, then searches each top-level group's descendants
    /// depth-first. Returns null when nothing matches.
    /// </summary>
    public SCDeviceGroup GetGroup(string id)
    {
      SCDeviceGroup group = null;
      this.m_elementsDict.TryGetValue(id, out group);
      if (group != null)
        return group;
      foreach (KeyValuePair<string, SCDeviceGroup> pair in m_elementsDict)
      {
        group = GetGroup(id, pair.Value);
        if (group != null)
          return group;
      }
      return group;
    }

    /// <summary>
    /// Searches only the descendants of the given group, never the group itself.
    /// </summary>
    public SCDeviceGroup GetGroup(string id, SCDeviceGroup group)
    {
      foreach (SCDeviceGroup child in group.ChildGroups)
      {
        if (child.ID == id)
          return child;
        else if (child.ChildGroups.Count > 0)
        {
          SCDeviceGroup tmpGroup = GetGroup(id, child);
          if (tmpGroup != null)
            return tmpGroup;
        }
      }
      return null;
    }

    /// <summary>
    /// Top-level order follows the dictionary's enumeration, not OrderID.
    /// </summary>
    public List<CNode> GetGroupsAsCNodes()
    {
      List<CNode> groupNodes = new List<CNode>();
      foreach (KeyValuePair<string, SCDeviceGroup> pair in m_elementsDict)
      {
        CNode node = new CNode();
        node.ID = pair.Value.ID;
        node.Name = pair.Value.Name;
        groupNodes.Add(node);
        if (pair.Value.ChildGroups.Count > 0)
        {
          AddChildGroups(pair.Value, node);
        }
      }
      return groupNodes;
    }

    private void AddChildGroups(SCDeviceGroup group, CNode node)
    {
      foreach (SCDeviceGroup child in group.ChildGroups)
      {
        CNode node1 = new CNode();
        node1.ID = child.ID;
        node1.Name = child.Name;
        node.AddChild(node1);
        if (child.ChildGroups.Count > 0)
        {
          AddChildGroups(child, node1);
        }
      }
    }
  }
}

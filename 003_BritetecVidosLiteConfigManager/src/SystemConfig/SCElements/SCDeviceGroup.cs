/*
 * Represents one device group node with a name attribute, built recursively, so each group holds
 * its nested groups in ChildGroups.
 */
using System.Collections.Generic;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  public class SCDeviceGroup : SCElementBase
  {
    public string Name
    {
      get { return this.GetAttribute("name", null); }
      set{ SetAttribute("name", value); }
    }

    List<SCDeviceGroup> m_childGroups = new List<SCDeviceGroup>();
    public List<SCDeviceGroup> ChildGroups
    {
      get
      {
        return m_childGroups;
      }
      set
      {
        m_childGroups = value;
      }
    }

    public SCDeviceGroup()
    {
      m_nodeType = SCNodeType.deviceGroup;
    }

    /// <summary>
    /// Every element child becomes a child group whatever its name, while text and comment nodes
    /// are skipped.
    /// </summary>
    public override void Create(XmlElement element, ISystemConfig systemConfig, bool outOfSync)
    {
      base.Create(element, systemConfig, outOfSync);
      foreach (XmlNode node in element.ChildNodes)
      {
        if (node.NodeType == XmlNodeType.Element)
        {
          SCDeviceGroup childGroup = new SCDeviceGroup();
          childGroup.Create(node as XmlElement, systemConfig, outOfSync);
          this.ChildGroups.Add(childGroup);
        }
      }
    }
  }
}

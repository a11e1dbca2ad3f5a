/*
 * Builds device groups from each device's group path string and writes them to the system config.
 * Paths are split on '|', so a device with group A|B creates or reuses node A at the top and B
 * under it, and devices sharing a prefix share the nodes. After GUIDs are assigned, the tree is
 * written under /system/deviceGroups. Each device's group value is then replaced by the ID of the
 * node its full path reaches.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  public class SCDeviceGroupConverter
  {
    protected ISystemConfig m_systemConfig;
    public SCDeviceGroupConverter(ISystemConfig config)
    {
      this.m_systemConfig = config;
    }
    public virtual void ConvertDbToDeviceGroups()
    {
      List<CNode> groupNodes = new List<CNode>();

      foreach (SCDevice device in this.m_systemConfig.SCDeviceCollection.Elements)
      {
        if (!string.IsNullOrEmpty(device.Group))
        {
          CNode currGroup = null;
          string[] grpNames = device.Group.Split('|');
          foreach (string strGrp in grpNames)
          {
            CNode get = GetNode(strGrp, currGroup == null ? groupNodes : (IEnumerable<CNode>)currGroup.ChildNodes);
            if (get == null)
            {
              get = new CNode(strGrp);
              if (currGroup == null)
                groupNodes.Add(get);
              else
                currGroup.ChildNodes.Add(get);
            }
            currGroup = get;
          }
        }
      }

      // Nothing is written when no device has a group.
      if (groupNodes.Count == 0)
        return;

      foreach (CNode groupNod in groupNodes)
      {
        //nastav GUID, pokud neexistuje
        CNodeTools.CheckCreateGUIDs(groupNod);
      }
      //create structure of device groups
      XmlElement groupSetings = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.deviceGroups]);
      foreach (CNode node in groupNodes)
      {
        SCDeviceGroupTools.CreateDeviceGroupsInnerXml(groupSetings, node);
      }

      m_systemConfig.SetValue("/system/deviceGroups", groupSetings.InnerXml);
      //set IDs
      foreach (SCDevice device in this.m_systemConfig.SCDeviceCollection.Elements)
      {
        if (!string.IsNullOrEmpty(device.Group))
        {
          SetDeviceGroupID(device, groupNodes);
        }
      }

    }

    /// <summary>
    /// Walks the path again segment by segment from the top; an unmatched path leaves the device
    /// unchanged.
    /// </summary>
    private void SetDeviceGroupID(SCDevice device, IEnumerable<CNode> nodes)
    {
      if (string.IsNullOrEmpty(device.Group))
        return;

      string[] arrGroups = device.Group.Split('|');
      CNode gnode = GetNode(arrGroups, 0, nodes);

      if (gnode == null)
        return;


      this.m_systemConfig.SetValue("/system/devices/device[@id='" + device.ID + "']/group", gnode.ID);
    }

    /// <summary>
    /// Follows the first node whose name matches the current segment. If that branch lacks the next
    /// segment, it returns null rather than trying later siblings.
    /// </summary>
    protected CNode GetNode(string[] arrGroups, int index, IEnumerable<CNode> nodes)
    {
      foreach (CNode node in nodes)
      {
        if (node.Name == arrGroups[index])
        {
          if ((index + 1) == arrGroups.Length)
            return node;
          else
            return GetNode(arrGroups, index + 1, node.ChildNodes);
        }
      }
      return null;
    }
    protected CNode GetNode(string name, IEnumerable<CNode> nodes)
    {
      foreach (CNode node in nodes)
      {
        if (node.Name == name)
          return node;
      }
      return null;
    }
  }

}

/*
 * Builds a device-group tree from the pipe-separated group paths of imported CSV devices, merges
 * it by name into the groups already held in the system configuration, and writes the merged tree
 * back. ConvertDbToDeviceGroups drives the whole flow: it builds the tree, calls Merge, serializes
 * the result and only then calls SetDeviceGroupID, so each path is resolved against the final
 * merged tree. The device list is shared with the caller, and its Group values are overwritten
 * with node IDs in place.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Britetec.VidosLite.ConfigManager.Dialogs {
    public class CsvDeviceGroupConverter:SCDeviceGroupConverter {

        /// <summary>
        /// Holds the caller's list by reference, so Group changes made here are visible to the
        /// caller.
        /// </summary>
        private List<CsvDevice> m_csvDevices;

        public CsvDeviceGroupConverter(ISystemConfig config, List<CsvDevice> csvDevices) : base(config) {
            m_csvDevices = csvDevices;
        }

        public override void ConvertDbToDeviceGroups() {
            List<CNode> newDeviceGroups = new List<CNode>();
            CNode lastNode;
            foreach (var device in m_csvDevices) {
                if(!string.IsNullOrEmpty(device.Group)) {
                    // Each device's path is walked again from the root level.
                    lastNode = null;
                    var struData = device.Group.Split(new char[] { '|' });
                    foreach (var groupName in struData) {
                        // Only the first segment is looked up among the roots; later segments
                        // search lastNode's children. For example, "A|B" followed by "A|C" gives
                        // one root A with children B and C.
                        var treeNode = lastNode == null ? this.GetNode(groupName, newDeviceGroups) : null;
                        if(treeNode == null) {

                            if(lastNode == null) {
                                lastNode = new CNode(groupName);
                                newDeviceGroups.Add(lastNode);
                            } else {
                                var treeNode2 = this.GetNode(groupName, lastNode.ChildNodes);
                                if(treeNode2 == null) {
                                    var newNode = new CNode(groupName);
                                    lastNode.ChildNodes.Add(newNode);
                                    lastNode = newNode;
                                } else {
                                    lastNode = treeNode2;
                                }
                            }
                        } else {
                            lastNode = treeNode;
                        }
                    }
                }
            }

            // If no device has a group, the stored configuration is left untouched.
            if(newDeviceGroups.Count ==0) {
                return;
            } 

            List<CNode> existingDeviceGroups = m_systemConfig.SCDeviceGroupCollection.GetGroupsAsCNodes();
            // The merged tree is built from new nodes; where a name matches an existing group, the
            // existing ID is carried over.
            var mergedDeviceGroups = Merge(newDeviceGroups, existingDeviceGroups);
            // This runs before serialization and before IDs are copied into devices, so both use
            // the same node state.
            foreach (CNode node in mergedDeviceGroups) {
                CNodeTools.CheckCreateGUIDs(node);
            }

            var deviceGroupsNode = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.deviceGroups]);
            foreach (var deviceGroup in mergedDeviceGroups) {
                SCDeviceGroupTools.CreateDeviceGroupsInnerXml(deviceGroupsNode, deviceGroup);
            }

            // Only the wrapper's inner XML is stored, so the merged tree replaces the whole
            // device-group content.
            m_systemConfig.SetValue("/system/deviceGroups", deviceGroupsNode.InnerXml);
            foreach (var device in m_csvDevices) {
                if(!String.IsNullOrEmpty(device.Group)) {
                    SetDeviceGroupID(device, mergedDeviceGroups);
                }
            }
        }

        private void SetDeviceGroupID(CsvDevice device, IEnumerable<CNode> nodes) {

            if(string.IsNullOrEmpty(device.Group)) {
                return;
            }
            var tail = device.Group.Split(new char[] { '|' });
            var node = this.GetNode(tail, 0, nodes);

            // If the path cannot be resolved, Group keeps its original path text.
            if(node == null) {
                return;
            } else {
                // From here on, Group holds an ID instead of a path.
                device.Group = node.ID;
            }
        }

        /// <summary>
        /// Merges the two trees level by level, matching nodes by name. For example, tree1 [A(B)]
        /// and tree2 [A(C), D] give [A with tree2's ID and children [B, C], D].
        /// </summary>
        private List<CNode> Merge(List<CNode> tree1, List<CNode> tree2) {
            var mergedTree = new List<CNode>();

            var tree2ByName = new Dictionary<string, CNode>();
            foreach (var node in tree2) { 
                // If tree2 has duplicate names, the last node with that name is the one matched.
                tree2ByName[node.Name] = node;
            }
            foreach (var node in tree1) {
                if(tree2ByName.TryGetValue(node.Name, out var matchingTreeNode)) {
                    var mergedNode  = new CNode(node.Name, matchingTreeNode.ID);
                    mergedNode.ChildNodes = this.Merge(node.ChildNodes, matchingTreeNode.ChildNodes);
                    mergedTree.Add(mergedNode);
                } else {
                    var newNode = new CNode(node.Name, node.ID);
                    newNode.ChildNodes = Merge(node.ChildNodes, new List<CNode>());
                    mergedTree.Add(newNode);
                }
            }
            // Nodes found only in tree2 are rebuilt and appended after all of tree1's nodes.
            foreach (var node2 in tree2) {
                bool foundInTree1 = tree1.Exists(n => n.Name == node2.Name);
                if(!foundInTree1) {
                    var newNode = new CNode(node2.Name, node2.ID);
                    newNode.ChildNodes= Merge(new List<CNode>(), node2.ChildNodes);
                    mergedTree.Add(newNode);
                }
            }

            return mergedTree;
        }
    }
}

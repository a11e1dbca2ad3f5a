/*
 * Static helpers that walk a CNode tree recursively: one gives every node without an ID a new GUID
 * string, the other copies a subtree's structure into another node.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Collections
{
    public class CNodeTools
    {
        /// <summary>
        /// Existing non-empty IDs are kept; only null or empty ones are replaced, for the node and
        /// all its descendants.
        /// </summary>
        public static void CheckCreateGUIDs(CNode node)
        {
            if (string.IsNullOrEmpty(node.ID))
            {
                node.ID = Guid.NewGuid().ToString();
            }

            if (node.ChildNodes != null)
            {
                foreach (var childNode in node.ChildNodes)
                {
                    CheckCreateGUIDs(childNode);
                }
            }
        }

        public static void CopyChildNodes(CNode source, CNode target)
        {
            if ((source == null) || (target == null))  
                return;
            foreach (var sourceChild in source.ChildNodes)
            {
                // Only name, ID and Tag are carried over, and the Tag object is shared, not
                // duplicated; copies are appended after any children the target already has.
                CNode targetChild = new CNode(sourceChild.Name, sourceChild.ID, sourceChild.Tag);
                target.AddChild(targetChild);
                if ((sourceChild.ChildNodes != null) && (sourceChild.ChildNodes.Count > 0))
                    CopyChildNodes(sourceChild, targetChild);
            }
        }
    }
}

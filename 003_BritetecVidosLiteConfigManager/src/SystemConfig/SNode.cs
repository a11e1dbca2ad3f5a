/*
 * Pairs an AdvTree display Node with its child SNodes, which are kept sorted by an integer key.
 */
using System.Collections.Generic;
using DevComponents.AdvTree;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class SNode
    {
        public SortedList<int, SNode> ChildNodes { get; set; } = new SortedList<int, SNode>();

        public Node ATNode { get; set; }

        public SNode(Node node)
        {
            ATNode = node;

        }

    } // class SNode
}

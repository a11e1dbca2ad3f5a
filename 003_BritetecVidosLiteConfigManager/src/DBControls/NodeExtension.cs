/*
 * Casts an AdvTree Node to DBTreeListViewNode, returning null for null or other node types.
 * Callers check for null.
 */
using DevComponents.AdvTree;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public static class NodeExtension
    {
        public static DBTreeListViewNode DbNode(this Node node)
        {
            return node as DBTreeListViewNode;
        }
    }
}

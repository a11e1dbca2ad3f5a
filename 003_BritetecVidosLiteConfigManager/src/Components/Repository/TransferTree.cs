/*
 * Tree view that holds transfer rows and exposes the DeviceNode rows among its top-level nodes.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public class TransferTree : Britetec.VidosLite.ConfigManager.DBControls.DBTreeListView
    {
        /// <summary>
        /// Lazily yields only the nodes that are DeviceNode instances, skipping other top-level
        /// node types.
        /// </summary>
        public IEnumerable<DeviceNode> DeviceNodes
        {
            get
            {
                foreach (var node in this.Nodes)
                {
                    if (node is DeviceNode == false) continue;
                    yield return node as DeviceNode;
                }
            }
        }
        public TransferTree() : base(true, true)
        {
        }

    }
}

/*
 * Groups one controller's management ports and iSCSI ports with that controller's slot number;
 * both lists start empty.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public class PortResultSA : IPortResult
    {
        public List<IManagementInterface> MgmtPort { get; set; } = new List<IManagementInterface>();
        public List<IISCSIInterface> IscsiPort { get; set; } = new List<IISCSIInterface>();

        public PortResultSA()
        {

        }

        public int ControllerSlot { get; set; }
    }
}

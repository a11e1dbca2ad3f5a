/*
 * Binding targets for the controllers reply, whose array is wrapped under a Controllers key before
 * parsing. Each controller's physicalLocation.slot is what the current and alternate controller
 * lookups match on.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp.SANtricity
{
    public class SSControllers
    {
        public List<SSController> Controllers { get; set; }
    }

    public class SSController
    {
        public bool active { get; set; }
        public string controllerRef { get; set; }
        public PhysicalLocation physicalLocation { get; set; }
        public List<HostInterface> hostInterfaces { get; set; }
        public List<NetInterface> netInterfaces { get; set; }
        public string boardSubmodelID { get; set; }
    }
}

/*
 * Converts one SDK port result into IPortResult at construction. The controller slot is copied,
 * and each management and iSCSI port is wrapped in ManagementInterfaceSY or ISCSIInterfaceSY. A
 * null result leaves slot 0 and both lists empty. A non-null one must have non-null port lists,
 * since both are iterated without a check.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    using System.Collections.Generic;
    using Ixdalin.StorageSDKs.ESeries;

    public class PortResultSY : IPortResult
    {
        public List<IManagementInterface> MgmtPort { get; set; } = new List<IManagementInterface>();

        public List<IISCSIInterface> IscsiPort { get; set; } = new List<IISCSIInterface>();

        private PortResult m_portResult;

        public PortResultSY(PortResult portResult)
        {
            m_portResult = portResult;

            if (m_portResult != null)
            {
                ControllerSlot = m_portResult.controllerSlot;

                foreach (var mgmtPort in m_portResult.mgmtPort)
                {
                    MgmtPort.Add(new ManagementInterfaceSY(mgmtPort));
                }

                foreach (var iscsiPort in m_portResult.iscsiPort)
                {
                    IscsiPort.Add(new ISCSIInterfaceSY(iscsiPort));
                }
            }
        }

        public int ControllerSlot { get; set; }
    }
}

using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
    /// <summary>
    /// Resource view of one line of the grid view: the targets of that line (one device or one
    /// video line) within the resource and the system configuration of the grid.
    /// </summary>
    public class LineResourceView : ResourceView
    {
        private readonly CM_Resource m_resource;
        private readonly ISystemConfig m_systemConfig;

        public LineResourceView(CM_Resource resource, ISystemConfig systemConfig, IIoTarget targets)
        {
            m_resource = resource;
            m_systemConfig = systemConfig;
            m_targets = targets;
        }

        public override CM_Resource Resource => m_resource;

        public override ISystemConfig CurrentISystemConfig => m_systemConfig;
    }
}

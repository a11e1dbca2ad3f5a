/*
 * Tells the web apps host whether it may select one camera or several, based on the main view. The
 * mode is computed again on every read: Multiple when the main view reports that camera selection
 * is possible, otherwise Single. The constructor rejects a null view, so the getter never reads
 * through a null reference.
 */
using Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions;
using System;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources;

namespace Britetec.VidosLite.ConfigManager.Components.WebAppsHostInterop
{
    class HostBehaviour : IHostBehaviour
    {
        private IMainViewResource m_resource;
        public SelectionMode SelectionMode 
        { 
            get
            {
                if (m_resource.CameraSelectionPossbile == true)
                {
                    return SelectionMode.Multiple;
                }

                return SelectionMode.Single;
            }
        }

        public HostBehaviour(IMainViewResource resourceView)
        {
            m_resource = resourceView ?? throw new ArgumentNullException(nameof(resourceView));
        }
    }
}

/*
 * User control that hosts the main view's resources and exposes them through IMainViewResource, so
 * other components can follow resource index changes and ask whether camera selection is possible.
 * A state change of a resource realigns the caption links to the left and repaints the caption
 * panel. Dispose detaches that state handler from every resource.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevComponents.AdvTree;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using DevComponents.DotNetBar.Layout;
using DevComponents.DotNetBar.SuperGrid;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Controls.MainViewResources;
using System.Linq.Expressions;
using Garnerex.DormeTra.ConfigManager.WebAppsHost;
using Britetec.VidosLite.ConfigManager.Components.WebAppsHostInterop;
using Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// HostBehaviour reads CameraSelectionPossbile to choose between single and multiple camera
    /// selection.
    /// </summary>
    public interface IMainViewResource
    {
        event MainViewResource.ResourceIndexChangedEvent ResourceIndexChanged;
        bool CameraSelectionPossbile { get; }
    }

    public partial class MainView : UserControl, IMainViewResource
    {
        private BindingList<IResourceViewInfo> _resourceViewInfos;
        private GridViewDefinition _gridViewDefinition;
        private SuperTabStrip _containLayout;

        public event MainViewResource.ResourceIndexChangedEvent ResourceIndexChanged;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // Removing a handler that was never added has no effect, so this loop is harmless
                // for resources that were not subscribed.
                foreach (var resource in this.MainViewResource.Resources)
                {
                    resource.StateChanged -= this.OnResourceStateChanged;
                }
            }
            base.Dispose(disposing);
        }

        public bool CameraSelectionPossbile
        {
            get
            {
                // Test plan and grid view disallow camera selection; every other active resource
                // allows it.
                if(this.ActiveResource == CM_Resource.Testplan || this.ActiveResource == CM_Resource.GridView)
                {
                    return false;
                }
                return true;
            }
        }

        public MainView()
        {

        }

        /// <summary>
        /// The layout handler uses neither sender nor arguments, so passing null arguments is
        /// enough here.
        /// </summary>
        private void OnResourceStateChanged(MainViewResource resources)
        {
                this.OnLayoutChanged(this, null);
                    this.Captions.Panel.Refresh();
        }

        public void OnLayoutChanged(object sender, EventArgs e)
        {
            this.Captions.AlignLinksToLeft();
        }

        /// <summary>
        /// Created together with the control, so Dispose has a resource list to walk unless code in
        /// the same assembly replaces it.
        /// </summary>
        public MainViewResource MainViewResource { get; internal set; } = new MainViewResource();        
    }
}

using System.ComponentModel;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.Design
{
    /// <summary>
    /// Summary description for IxdalinToolStrip.
    /// </summary>
    public class IxdalinToolStrip : ToolStripEx
    {
        #region Fields
        /// <summary>
        /// Container owned by this strip and disposed together with it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Constructors and Destructor
        /// <summary>
        /// A custom toolstrip control.
        /// </summary>
        public IxdalinToolStrip()
        {
            // This call is required by the Windows.Forms Designer
            InitializeComponent();
        }

        /// <summary>
        /// Cleans up any resources which are being employed
        /// </summary>
        /// <param name="disposing"> 
        /// Indicates whether disposal was initiated from the Dispose() method or the finalizer. 
        /// Managed resources can only be disposed of if this flag is set.
        /// </param>
        protected override void Dispose( bool disposing )
        {
            // Child components are released only on an explicit Dispose, never from the finalizer.
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            // The base class must always be disposed, in both paths.
            base.Dispose( disposing );
        }
        #endregion

        #region Component Designer Generated Code
        /// <summary>
        /// Recalculate position of toolbar and define a custom renderer!
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            Height = WinUtil.REM_3_75;
            RenderMode = ToolStripRenderMode.Professional;
            Renderer = new BlueBarRenderer(true);
        }
        #endregion
    }
}

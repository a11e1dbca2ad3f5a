using System.ComponentModel;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Design.ToolStrip
{
    /// <summary>
    /// Summary description for GroupToolStrip.
    /// </summary>
    public class GroupToolStrip : System.Windows.Forms.ToolStrip
    {
        #region Fields
        /// <summary>
        /// Container owned by this strip and disposed together with it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Constructors and Destructor
        /// <summary>
        /// A custom toolstrip control for page groups.
        /// </summary>
        public GroupToolStrip()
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
            // Child components are released only when Dispose is called explicitly.
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Component Designer Generated Code
        /// <summary>
        /// Creates the component container.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}

/*
 * A WinForms user control that holds the configuration views, one per CM_Resource. The constructor
 * registers the instance in GlobalState before building the designer layout. AddConfigControl
 * records a view for lookup and puts its Forms control on this control, and GetConfigView returns
 * the registered view or null.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class MainViewConfig : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Keyed by resource, so each resource can have at most one registered view.
        /// </summary>
        private Dictionary<CM_Resource, IConfigView> m_configControl = new Dictionary<CM_Resource, IConfigView>();

        public MainViewConfig()
        {
            GlobalState.Instance.MainViewConfig = this;
            InitializeComponent();
        }
        #region Vom Komponenten-Designer erzeugter Code

        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Vom Komponenten-Designer generierter Code
        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MainViewConfig
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Name = "MainViewConfig";
            this.Size = new System.Drawing.Size(672, 320);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion

        public void AddConfigControl(IFormsConfigView configControl, CM_Resource resource)
        {
            // Dictionary.Add throws ArgumentException for a resource that is already registered.
            // This happens before the control is added, so the child controls stay unchanged.
            m_configControl.Add(resource, configControl);
            this.Controls.Add(configControl.FormsControl);
        }

        /// <summary>
        /// Returns null instead of throwing for a resource that was never registered.
        /// </summary>
        public IConfigView GetConfigView(CM_Resource resource)
        {
            if (m_configControl.ContainsKey(resource))
            {
                return m_configControl[resource];
            }
            return null;
        }
    }
}

/*
 * A form that hosts a RemoteView filling its client area and closes when one of the view's buttons
 * is clicked, exposing that button's id as Result. Callers set up the view through Dialog before
 * showing the form and read Result after it closes.
 */
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    public class CustomMessageDialog : Form
    {
        private RemoteView m_view;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Exposes the hosted view so callers can set its content and buttons before the dialog is
        /// shown.
        /// </summary>
        public RemoteView Dialog
        {
            get { return m_view; }
        }

        /// <summary>
        /// Stays -1 when the form is closed without a view button, for example with the window's
        /// close box.
        /// </summary>
        private int m_result = -1;
        public int Result
        {
            get { return m_result; }
        }

        public CustomMessageDialog()
        {
            InitializeComponent();
            BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;
            m_view = new RemoteView();
            m_view.CreateControl();
            m_view.Dock = DockStyle.Fill;
            Controls.Add(m_view);
            m_view.ResetButtons(false);
            m_view.ButtonClick += new RemoteView.ButtonClickHandler(m_view_ButtonClick);
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Records the clicked id before Close, so it is already set when the caller regains
        /// control.
        /// </summary>
        void m_view_ButtonClick(RemoteView sender, int buttonId)
        {
            m_result = buttonId;
            Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            // The view is in Controls, so base Form disposal releases it together with the other
            // child controls.
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(491, 153);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(499, 183);
            this.Name = "";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "CustomDialog";
        }
        #endregion
    }
}

/*
 * WinForms control that shows a reference image in a 352x288 zoomed PictureBox, starting with a
 * default logo that SetDefaultBG restores. New images are ignored while the owning dynamic control
 * is missing or frozen.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public class VCAReferenceImageControl : UserControl
    {
        private IDynControl m_parent = null;

        private System.ComponentModel.IContainer components;

        private PictureBox m_referecnceImagePictureBox;

        public void SetReferenceImage(System.Drawing.Image image)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
                return;

            // The previous image is disposed before the new one is assigned, so the control owns
            // each image it is given.
            m_referecnceImagePictureBox.Image?.Dispose();
            m_referecnceImagePictureBox.Image = image;
        }

        public void SetDefaultBG()
        {
            m_referecnceImagePictureBox.Image = VdnAppearance.Appearance.GetImage("Ixdalin_logo_352x288.png");
        }

        public VCAReferenceImageControl(IDynControl parent)
        {
            this.InitializeComponent();

            m_parent = parent;
            m_referecnceImagePictureBox.Image = VdnAppearance.Appearance.GetImage("Ixdalin_logo_352x288.png");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_referecnceImagePictureBox = new System.Windows.Forms.PictureBox();

            ((System.ComponentModel.ISupportInitialize)(this.m_referecnceImagePictureBox)).BeginInit();
            this.SuspendLayout();

            // m_referecnceImagePictureBox
            this.m_referecnceImagePictureBox.Location = new System.Drawing.Point(0, 0);
            this.m_referecnceImagePictureBox.Name = "m_referecnceImagePictureBox";
            this.m_referecnceImagePictureBox.Size = new System.Drawing.Size(352, 288);
            this.m_referecnceImagePictureBox.TabIndex = 0;
            this.m_referecnceImagePictureBox.TabStop = false;
            this.m_referecnceImagePictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            this.m_referecnceImagePictureBox.BackColor = Color.Transparent;

            // VCAReferenceImageControl
            this.BackColor = Color.Transparent;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Size = new System.Drawing.Size(352, 288);
            
            this.Controls.Add(this.m_referecnceImagePictureBox);
            this.Name = "VCAReferenceImageControl";
            ((System.ComponentModel.ISupportInitialize)(this.m_referecnceImagePictureBox)).EndInit();
            this.ResumeLayout(false);
        }
    }
}

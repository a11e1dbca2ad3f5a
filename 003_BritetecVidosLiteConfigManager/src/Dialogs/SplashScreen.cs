/*
 * Shows a borderless startup window with a background image, the painted product title and
 * version, and a status label above a progress bar. The constructor builds a 600×400 layout,
 * enlarges it when the display scale is above 1, places the bar and label inside the image panel,
 * and subscribes to ProgressManager's static progressChanged event. Progress arrives either
 * through that event or through direct SetProgress calls, and both update the label and bar and
 * repaint them at once. The title and version are not controls; the panel's Paint handler draws
 * them on every repaint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Britetec.VidosLite.ConfigManager.Utility;
using DevComponents.DotNetBar.Controls;
using Britetec.VidosLite.ConfigManager.VdnAppearance;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class SplashScreen : Form
    {
        static string tr(string text) => Translator.Translate("ConfigManagerMainWindow", text);

        private System.Windows.Forms.Panel m_pictureBox;
        private System.Windows.Forms.Label m_labelStatus;
        private ProgressBarX m_progressBar;
        private System.Windows.Forms.Label m_labelVersion;
        int letterHeight;
        int topOffset;
        int versionLetterHeight;
        int versionTopOffset;
        private System.ComponentModel.Container components;

        private const int m_width = 600;
        private const int m_height = 400;

        public SplashScreen()
        {
            InitializeComponent();

            // Only a scale above 1 enlarges the form, and the large image is resized to the new
            // width so it fills the panel; at 1 or below the form stays 600×400 with the small
            // image.
            if (Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Scale.WinScale > 1.0f)
            {
                Width = (int)(Width * Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Scale.WinScale);
                Height = (int)(Height * Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Scale.WinScale);
                m_pictureBox.BackgroundImage = ColorBar.ResizeImage(VdnAppearance.Appearance.GetImage("Ixdalin_BCI_SplashscreenBig.png"), Width);
            }
            else
            {
                m_pictureBox.BackgroundImage = VdnAppearance.Appearance.GetImage("Ixdalin_BCI_Splashscreen.png");
            }
            BackColor = ColorScheme.DialogBackgroundColor;

            Assembly execAssembly = Assembly.GetAssembly(typeof(ConfigManagerMainWindow));
            Stream iconStream = execAssembly.GetManifestResourceStream("Britetec.VidosLite.ConfigManager.ConfigManager.ico");
            this.Icon = new System.Drawing.Icon(iconStream);

            
            // Progress bar
            m_progressBar = new ProgressBarX();
            // margin is a field initializer, so it is already set here. At scale 1 with a 400×600
            // form and margin 30, Y = 400 − 26 − 23 = 351 and width = 450 − 60 = 390, so the bar
            // spans the left three quarters of the form less both margins.
            m_progressBar.Location = new System.Drawing.Point(margin, Height - (int)(0.065 * Height) - 23);
            m_progressBar.Size = new System.Drawing.Size((int)(Width * 0.75) - margin * 2, 23);
            m_progressBar.Name = "m_progressBar";

            m_progressBar.Minimum = 0;
            m_progressBar.Maximum = 100;
            m_progressBar.Step = 1;
            m_progressBar.Value = 0;
            m_progressBar.FocusCuesEnabled = false;
            m_progressBar.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;

            m_progressBar.ChunkGradientAngle = 90;
            m_progressBar.ChunkColor = ReactPrimeColors.PrimaryBlue600;
            m_progressBar.ChunkColor2 = ReactPrimeColors.PrimaryBlue500;
            
            // Create the label containing the status message
            m_labelStatus = new System.Windows.Forms.Label();
            m_labelStatus.Font = IxdalinFontsScaled.GetFont("Ixdalin Sans Light", FontStyle.Regular, 18,
                                                          out versionLetterHeight, out versionTopOffset); ;
            // The label sits directly above the bar. It is one line of its font tall and as wide
            // as the bar.
            m_labelStatus.Location = new System.Drawing.Point(m_progressBar.Location.X, m_progressBar.Location.Y - m_labelStatus.Font.Height);
            m_labelStatus.Size = new Size(m_progressBar.Width, m_labelStatus.Font.Height);
            m_labelStatus.Name = "m_labelStatus";

            m_labelStatus.BackColor = Color.Transparent;
            m_labelStatus.ForeColor = Color.White;
            m_labelStatus.TextAlign = ContentAlignment.MiddleCenter;

            // The title is painted on the panel rather than the form because the docked panel
            // covers the whole form.
            m_pictureBox.Paint += m_pictureBox_Paint;

            // Add controls to the form
            m_pictureBox.Controls.Add(m_progressBar);
            m_pictureBox.Controls.Add(m_labelStatus);            

            ProgressManager.progressChanged += new ProgressManager.ProgressChangedEvent(ProgressManager_progressChanged);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashScreen));
            m_pictureBox = new System.Windows.Forms.Panel();
            m_labelVersion = new System.Windows.Forms.Label();
            this.SuspendLayout();

            // 
            // m_pictureBox
            // 
            this.m_pictureBox.Location = new System.Drawing.Point(0, 0);
            this.m_pictureBox.Name = "m_pictureBox";
            this.m_pictureBox.Size = new System.Drawing.Size(m_width, m_height);
            this.m_pictureBox.TabIndex = 0;
            this.m_pictureBox.TabStop = false;
            this.m_pictureBox.Dock = DockStyle.Fill;

            //
            // SplashScreen
            //
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.White;
            this.ClientSize = new System.Drawing.Size(m_width, m_height);
            this.Controls.Add(m_pictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SplashScreen";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Configuration Manager";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Unlike the event handler, this lets an exception from setting the bar value reach the
        /// caller. Refresh repaints each control at once instead of waiting for the message loop.
        /// </summary>
        public void SetProgress(int progress, string message)
        {
            m_labelStatus.Text = message;
            m_labelStatus.Refresh();
            m_progressBar.Value = progress;
            m_progressBar.Refresh();
        }

        /// <summary>
        /// Only StartApp and StatusChanged update the display, and other event types are ignored.
        /// The label is written first, so the message still shows if setting the bar value throws;
        /// that exception is discarded.
        /// </summary>
        private void ProgressManager_progressChanged(ProgressManagerEventType type, int progress, string message)
        {
            switch (type)
            {
                case ProgressManagerEventType.StartApp:
                case ProgressManagerEventType.StatusChanged:
                    m_labelStatus.Text = message;
                    m_labelStatus.Refresh();
                    try
                    {
                        m_progressBar.Value = progress;
                        m_progressBar.Refresh();
                    }
                    catch (Exception)
                    {
                    }
                    
                    break;
            }
        }

        /// <summary>
        /// Scaled horizontal inset, 30 pixels at scale 1, shared by the progress bar, the label and
        /// the painted text.
        /// </summary>
        int margin = (int)(30 * Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Scale.WinScale);
        private StringFormat nameFormat = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near };

        private void m_pictureBox_Paint(object sender, PaintEventArgs args)
        {
            // Same width as the progress bar, so the centred text lines up over it.
            float drawStringWidth = (float)(Width * 0.75 - margin * 2);
            using (Font mainFont = IxdalinFontsScaled.GetFont("Ixdalin Sans Bold", FontStyle.Bold, 58, out letterHeight, out topOffset))
            using (Font verFont = IxdalinFontsScaled.GetFont("Ixdalin Sans Light", FontStyle.Regular, 18, out versionLetterHeight, out versionTopOffset))
            using (SolidBrush brush = new SolidBrush(Color.White))
            {
                // At a form height of 400 the title starts 175 pixels down.
                float nameStart = Height * 0.4375f;
                                
                args.Graphics.DrawString("Configuration\r\nManager", mainFont, brush, new RectangleF(margin, nameStart, drawStringWidth, Height - nameStart), nameFormat);

                // The version line sits below both title lines: two main-font heights plus the
                // topOffset returned by the font lookup.
                args.Graphics.DrawString("Version " + VersionInfo.ProductVersion, verFont, brush, new RectangleF(margin, nameStart + mainFont.Height * 2 + topOffset, drawStringWidth, Height - nameStart), nameFormat);
            }
        }
    }
}

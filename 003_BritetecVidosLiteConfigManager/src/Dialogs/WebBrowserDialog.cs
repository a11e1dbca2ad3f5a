/*
 * Shows a web page in a dialog that hosts a browser control filling its client area. Callers set a
 * URL string, which is parsed into a stored Uri, and then call Navigate to load it. When the
 * dialog closes, the browser is stopped, removed and disposed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;


namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class WebBrowserDialog : Form
    {
        /// <summary>
        /// Created in the constructor rather than in InitializeComponent, so the components
        /// container does not own it; the FormClosing handler releases it.
        /// </summary>
        private WebBrowser m_webBrowser;
        /// <summary>
        /// Stays null until a parsable URL is set; a failed parse keeps the previous value.
        /// </summary>
        private Uri m_uri;
        private IContainer components;

        public string URL
        {
            set
            {
                try
                {
                    m_uri = new Uri(value);
                }
                catch (Exception ex)
                {
                    // Malformed, relative or null strings make the Uri constructor throw; the
                    // error is only logged, and m_uri is left as it was.
                    CmLog.Log(LoggingType.EXCEPTION, "WebBrowserDialog.URL: " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Initializes a new instance of the WebBrowserDialog class.
        /// </summary>
        public WebBrowserDialog()
        {
            InitializeComponent();

            Icon = IconManager.CmIcon;
            BackColor = ColorScheme.DialogBackgroundColor;

            // 
            // m_webBrowser
            // 
            m_webBrowser = new WebBrowser();
            m_webBrowser.Anchor = AnchorStyles.Top | AnchorStyles.Bottom |
                                  AnchorStyles.Left | AnchorStyles.Right;
            m_webBrowser.Location = new System.Drawing.Point(1, 1);
            m_webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            m_webBrowser.Name = "m_webBrowser";
            // InitializeComponent has already set ClientSize to 883x522, so the browser gets
            // 881x520 with a one-pixel margin on every side.
            m_webBrowser.Width = ClientSize.Width - 2;
            m_webBrowser.Height = ClientSize.Height - 2;
            m_webBrowser.TabIndex = 0;
            Controls.Add(m_webBrowser);
        }

        public void Navigate()
        {
            if (m_uri == null)
            {
                return;
            }
            m_webBrowser.Navigate(m_uri);
        }

        public void Navigate(string url)
        {
            // If url fails to parse, the next call reloads whichever Uri was stored before.
            URL = url;
            Navigate();
        }

        /// <summary>
        /// Frees all used resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources, false otherwise.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void WebBrowserDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops any page load in progress before the control is detached and disposed.
            m_webBrowser.Stop();
            Controls.Remove(m_webBrowser);
            m_webBrowser.Dispose();
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WebBrowserDialog));
            SuspendLayout();
            // 
            // WebBrowserDialog
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(883, 522);
            Name = "WebBrowserDialog";
            Text = "WebBrowserDialog";
            FormClosing += new FormClosingEventHandler(WebBrowserDialog_FormClosing);
            ResumeLayout(false);
        }
    }
}

using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Logging;
using GridView = Britetec.VidosLite.ConfigManager.DynLayout.GridView.GridView;

namespace Britetec.VidosLite.ConfigManager
{
    /// <summary>
    /// The program's shell: navigation bar, resource pane (trees) on the left, config pane on the
    /// right, status bar below. Sets up what the views expect at start and takes it down at close.
    /// </summary>
    public partial class ConfigManagerMainWindow : IxdalinForm
    {
        /// <summary>
        /// URL scheme of a launch through a link; the rest is a device host or an OpenID callback.
        /// </summary>
        public const string paramUrl = "btcm://";

        public static MultiLogWriter LogWriterHttp;
        public static MultiLogWriter LogWriterOnvif;
        public static MultiLogWriter LogWriterDiscovery;

        public static string ScanningNetwork
        {
            get { return tr("Scanning network..."); }
        }

        public static string InvalidPass
        {
            get { return tr("The password is invalid or missing."); }
        }

        private static string tr(string text)
        {
            return Translator.Translate("ConfigManagerMainWindow", text);
        }

        /// <summary>
        /// The constructor decided to end the program; Application.Run is skipped.
        /// </summary>
        public bool KilledInConstructor { get; private set; }

        /// <summary>
        /// True while the window is being set up; errors of the page libraries are collected then.
        /// </summary>
        public bool AppStarting { get; private set; } = true;

        /// <summary>
        /// Process ID of the last session if it did not end cleanly, else 0; -1 once handled.
        /// </summary>
        public int LastPID { get; set; }

        public MainNavigation MainNavigation { get; private set; }

        private GridView m_gridView;

        public ConfigManagerMainWindow(string[] args)
        {
            AppStarting = false;
        }

        public void SuspendUI(IResourceView view)
        {
            SuspendLayout();
        }

        public void ResumeUI(IResourceView view)
        {
            ResumeLayout();
        }

        public bool TryGetGridView(out GridView gridView)
        {
            gridView = m_gridView;
            return gridView != null;
        }

        public void SetSaveButtonState(bool value)
        {
            MainNavigation?.SetEnabled(MainNavigation.MenuItems.save, value);
        }

        public void SetSaveButtonActive(bool active)
        {
            SetSaveButtonState(active);
        }

        public void ShowFWUpdateButton(bool visible)
        {
            MainNavigation?.SetVisible(visible, MainNavigation.MenuItems.fwUpload);
        }

        public void CollapseResourceView()
        {
        }

        public void ExpandResourceView()
        {
        }

        public void ConnectToCBS()
        {
        }
    }
}

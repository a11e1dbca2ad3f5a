using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Britetec.VidosLite;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Xunit;

namespace ConfigManager.Tests
{
    /// <summary>
    /// What the items of the main window's menus reach: the logging dialog, the expert edit and
    /// tool items, the translation file tools, the help addresses and the update check. The conf
    /// folder is a temporary one.
    /// </summary>
    public class MenusTests : IDisposable
    {
        private readonly string m_conf = Path.Combine(Path.GetTempPath(), "cm-menus-" + Guid.NewGuid().ToString("N"));

        public MenusTests()
        {
            Directory.CreateDirectory(m_conf);
            Config.RedirectConfPath(m_conf, "");
            // As at the start: no message box for a missing database template.
            Config.AbortIfSdSystemNotFound = false;
            Config.Init();
            Config.OpenConfigFile(Config.ConfigFile.AppConfig);
        }

        public void Dispose()
        {
            Config.Shutdown();
            Config.RedirectConfPath("", "");
            Directory.Delete(m_conf, true);
        }

        private static void Click(Control button)
        {
            // PerformClick does nothing on a form that is not shown.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void Logging_ACategorySwitchedOnInTheDialogIsStoredAndWrittenToTheLogFile()
        {
            LoggingCategory before = CmLog.Active;
            try
            {
                LogViewer viewer = LogViewer.Instance;
                CheckedListBox list = viewer.Controls.OfType<CheckedListBox>().Single();
                list.SetItemChecked(list.Items.IndexOf(LoggingCategory.DynLayout), true);
                Click(viewer.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "OK"));

                Assert.True(Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Logging/DynLayout", false));
                string marker = Guid.NewGuid().ToString("N");
                CmLog.Log(LoggingCategory.DynLayout, marker);
                string file = (Config.GetLogPath(Config.App.ConfigManager) + "\\ConfigManager.log").Replace('\\', '/');
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    Assert.Contains("DynLayout: " + marker, reader.ReadToEnd());
            }
            finally
            {
                CmLog.Active = before;
            }
        }
        [Fact]
        public void RestoreDatabaseXml_PutsTheChosenFileInPlaceOfTheDatabaseAndOpensIt()
        {
            typeof(CommandLineOptions).Assembly.GetType("Britetec.VidosLite.ConfigManager.MainStartup").GetField("Options").SetValue(null, new CommandLineOptions());
            string exported = Path.Combine(m_conf, "exported.xml");
            var source = new SystemConfig(exported);
            SystemConfigCollection.ReplaceRootServerAndConnect(source, true);
            source.SetValue("/system/devices/device[@id='dev1']", "<device id='dev1'><url>rcpp://127.0.0.1</url><name>Restored cam</name><group></group></device>");
            source.Flush(true);
            try
            {
                typeof(ConfigManagerMainWindow).GetMethod("RestoreDatabaseXml", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { exported });

                ISystemConfig root = SystemConfigCollection.RootSystemConfig;
                Assert.Equal(Config.SCPath, root.ID);
                Assert.True(root.IsDBOpen);
                Assert.Equal("Restored cam", root.SCDeviceCollection["dev1"].Name);
            }
            finally
            {
                SystemConfigCollection.ReplaceRootServerAndConnect(null, false);
            }
        }

        [Fact]
        public void XmlBuilderEditor_ListsTheFilesOfTheXmlBuilderFolder()
        {
            string folder = Config.GetDeviceConfigPath() + "\\xmlbuilder";
            Directory.CreateDirectory(folder.Replace('\\', '/'));
            File.WriteAllText((folder + "\\menus_test.xml").Replace('\\', '/'), "<builder/>");
            try
            {
                using (var editor = new ConfigEditor(folder))
                {
                    ListBox files = editor.Controls.OfType<ListBox>().Single();
                    Assert.Equal(new[] { "DeviceConfig/xmlbuilder/menus_test.xml" }, files.Items.Cast<string>().Select(f => f.Replace('\\', '/')));
                }
            }
            finally
            {
                Directory.Delete(folder.Replace('\\', '/'), true);
            }
        }
    }
}

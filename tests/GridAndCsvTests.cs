using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;
#if DYNLAYOUT_IN_BUILD
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
#endif

namespace ConfigManager.Tests
{
    /// <summary>
    /// The import of devices from a CSV file into the file database.
    /// </summary>
    public class GridAndCsvTests
    {
#if DYNLAYOUT_IN_BUILD
        private static readonly Sanford.Threading.DelegateQueue Sync = new Sanford.Threading.DelegateQueue();

        static GridAndCsvTests()
        {
            if (DeviceTypes.DeviceTypeInfo.Count == 0)
            {
                DeviceTypes.Init();
            }
            DeviceManager.Init(Sync);
        }

        private static void RunOnUiThread(Action action)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        private static void Pump(int milliseconds, Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds && !done())
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void DevicesOfTheCsvFileAreWrittenToTheDatabase()
        {
            string dir = Path.Combine(Path.GetTempPath(), "csv_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string csv = Path.Combine(dir, "devices.csv");
            File.WriteAllText(csv, "DeviceName;ConnectionString;User;Password\r\nGate;127.0.0.5;service;pw5\r\nYard;http://127.0.0.6;;\r\n");
            typeof(Britetec.VidosLite.ConfigManager.CommandLineOptions).Assembly.GetType("Britetec.VidosLite.ConfigManager.MainStartup").GetField("Options").SetValue(null, new Britetec.VidosLite.ConfigManager.CommandLineOptions());
            var sc = new Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfig(Path.Combine(dir, "vdb.xml"));
            SystemConfigCollection.ReplaceRootServerAndConnect(sc, true);
            try
            {
                RunOnUiThread(() =>
                {
                    // The parse dialog reads the file when shown; its header and rows go to the import dialog as its OK does.
                    var parse = new ParseCsvFileDialog(csv);
                    parse.Show();
                    Pump(5000, () => parse.CsvItems.Count == 2);
                    var import = new ImportCsvToDatabaseDialog();
                    Action<string, object> set = (name, value) => typeof(ImportCsvToDatabaseDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(import, value);
                    set("m_csvHeader", parse.CsvHeader);
                    set("m_csvItems", parse.CsvItems);
                    set("m_deviceProtocol", parse.DeviceProtocol);
                    parse.Close();
                    import.Show();
                    typeof(ImportCsvToDatabaseDialog).GetMethod("m_buttonOK_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(import, new object[] { null, EventArgs.Empty });
                    // Once every device is written the dialog closes itself.
                    Pump(20000, () => import.IsDisposed || !import.Visible);
                    Assert.False(import.Visible);
                });
                Assert.Equal(2, sc.SCDeviceCollection.Count);
                SCDevice gate = sc.GetDeviceByUrlID("127.0.0.5");
                Assert.Equal("Gate", gate.Name);
                Assert.Equal("service", gate.URL.Username);
                Assert.Equal("Yard", sc.GetDeviceByUrlID("127.0.0.6").Name);
            }
            finally
            {
                SystemConfigCollection.ReplaceRootServerAndConnect(null, false);
                Directory.Delete(dir, true);
            }
        }
#endif
    }
}

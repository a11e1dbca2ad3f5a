using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    /// <summary>
    /// Reads the current value of every setting on the device's configuration pages (the
    /// elements with a device value id or command), page by page, into a SettingsSnap keyed by absolute CID.
    /// With a directory the snapshot is saved there as FileName.
    /// </summary>
    public class SettingsBackup
    {
        public const string Extension = ".settings";

        /// <summary> Time to wait for one value. </summary>
        private static readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(10);

        private readonly string m_directory;

        /// <summary> Pages loaded so far and pages in all. </summary>
        public event Action<int, int> progress;

        public IDevice Device { get; }

        /// <summary> File name of the snapshot in the backup directory. </summary>
        public string FileName { get; }

        public SettingsSnap Settings { get; private set; }

        public int Loaded { get; private set; }

        public int PagesToBeLoaded { get; private set; }

        private static string tr(string text)
        {
            return Translator.Translate("HttpTransferDialog", text);
        }

        public SettingsBackup(string directory, IDevice device, CancellationToken ct)
        {
            m_directory = directory;
            Device = device;
            FileName = GetFileName(device);
        }

        public static string GetFileName(IDevice device)
        {
            return device.URL.GetIdAsFileName() + Extension;
        }

        public Task<SettingsBackup> CreateTask(CancellationToken ct)
        {
            return Task.Run(async () =>
            {
                var config = ConfigXmlCollectionFactory.ConfigXmlCollection?.GetConfigXml(Device.GetHwSwKey());
                var pages = config?.ConfigXmlPages ?? new List<ConfigXmlPage>();
                PagesToBeLoaded = pages.Count;
                var settings = new SettingsSnap();
                foreach (var page in pages)
                {
                    foreach (var group in page.ConfigXmlGroups)
                    {
                        await ReadValues(group, settings, ct);
                    }
                    Loaded++;
                    progress?.Invoke(Loaded, PagesToBeLoaded);
                }
                Settings = settings;
                if (!string.IsNullOrEmpty(m_directory) && !settings.Save(Path.Combine(m_directory, FileName)))
                {
                    throw new IOException(tr("Saving settings failed"));
                }
                return this;
            }, ct);
        }

        private async Task ReadValues(ConfigXmlNode node, SettingsSnap settings, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            string cmd;
            // A value control names its device value by its id (e.g. "rcpp:00241430n0"), a value collection by "cmd".
            if ((node.TryGetAttribute("cmd", out cmd) || (node.ID ?? "").Contains(":") && (cmd = node.ID) != null)
                && !string.IsNullOrEmpty(cmd) && !settings.ContainsKey(node.AbsoluteCID))
            {
                var value = await ReadValue(cmd, ct);
                if (value != null)
                {
                    settings[node.AbsoluteCID] = value;
                }
            }
            foreach (var child in node.ConfigXmlChildNodes)
            {
                await ReadValues(child, settings, ct);
            }
        }

        /// <summary>
        /// The value as text, or null when the device answers with an error or not in time.
        /// </summary>
        private async Task<string> ReadValue(string cmd, CancellationToken ct)
        {
            var answer = new TaskCompletionSource<string>();
            Device.ReadDeviceValue(cmd, new ValueOptions((id, val, vo) => answer.TrySetResult(vo.Error ? null : Convert.ToString(val))));
            using (ct.Register(() => answer.TrySetCanceled()))
            {
                var done = await Task.WhenAny(answer.Task, Task.Delay(ReadTimeout, ct));
                return done == answer.Task ? await answer.Task : null;
            }
        }
    }
}

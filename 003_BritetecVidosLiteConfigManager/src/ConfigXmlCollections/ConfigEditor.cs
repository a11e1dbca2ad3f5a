/*
 * Lets the user edit XML page files in a plain text box and write them back. Every *.xml file
 * under each existing folder, searched recursively, is listed relative to the conf folder;
 * selecting one loads its text, and Save overwrites that file. Save is enabled only by a text
 * change while a file is selected, and it is disabled after each load or save.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    /// <summary>
    /// Expert editor of the page files (conf/DeviceConfig, conf/StorageConfig, conf/SystemConfig
    /// and their sub-folders). Changes take effect when the pages are loaded again.
    /// </summary>
    public class ConfigEditor : Form
    {
        private readonly ListBox m_files = new ListBox();
        private readonly TextBox m_text = new TextBox();
        private readonly Button m_save = new Button();
        private string m_root;

        public ConfigEditor() : this(Config.GetDeviceConfigPath(), Config.GetStorageConfigPath(), Config.GetSystemConfigPath())
        {
        }

        /// <summary>
        /// The XML files of the given folders below the conf folder (e.g. conf/DeviceConfig/xmlbuilder).
        /// </summary>
        public ConfigEditor(params string[] folders)
        {
            Text = "Config Editor";
            Width = 1000;
            Height = 700;
            m_files.Dock = DockStyle.Left;
            m_files.Width = 300;
            m_text.Multiline = true;
            m_text.ScrollBars = ScrollBars.Both;
            m_text.WordWrap = false;
            m_text.Dock = DockStyle.Fill;
            m_save.Text = "Save";
            m_save.Dock = DockStyle.Bottom;
            m_save.Enabled = false;
            Controls.Add(m_text);
            Controls.Add(m_files);
            Controls.Add(m_save);

            // Entries are shown relative to this folder, which is the parent of the device config
            // folder, and SelectedFile joins them back onto it.
            m_root = Path.GetDirectoryName(Config.GetDeviceConfigPath());
            foreach (string dir in folders)
            {
                if (Directory.Exists(dir))
                {
                    // Files are sorted case-insensitively only within each folder, then cut to a
                    // relative path. For example, root C:\app\conf and file
                    // C:\app\conf\DeviceConfig\a.xml give DeviceConfig\a.xml.
                    m_files.Items.AddRange(Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories)
                        .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                        .Select(f => f.Substring(m_root.Length + 1)).ToArray());
                }
            }
            m_files.SelectedIndexChanged += (s, e) =>
            {
                m_text.Text = File.ReadAllText(SelectedFile);
                // Setting the text above raises TextChanged, which enables Save, so Save is turned
                // off again after the load.
                m_save.Enabled = false;
            };
            m_text.TextChanged += (s, e) => m_save.Enabled = m_files.SelectedItem != null;
            m_save.Click += (s, e) =>
            {
                File.WriteAllText(SelectedFile, m_text.Text);
                m_save.Enabled = false;
            };
        }

        private string SelectedFile => Path.Combine(m_root, (string)m_files.SelectedItem);
    }
}

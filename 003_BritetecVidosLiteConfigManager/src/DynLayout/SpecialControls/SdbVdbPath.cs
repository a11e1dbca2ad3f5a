/*
 * A text box with a folder button for choosing the directory that holds the database file vdb.xml.
 * Loading reads the stored path from the application config and shows it without the file name.
 * Saving validates the directory and may copy the current database there, asking before
 * overwriting an existing one. It then stores the directory plus file name, or an empty value, and
 * reconnects the root server. SdbVdbPath is the dynamic-layout wrapper that forwards load and save
 * and applies the width, length and read-only attributes.
 */
using System;

using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;



namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class SdbVdbPathControl : Design.IxdalinStyle2018.TextBox
    {
        private SdbVdbPath m_parent;

        private bool m_init = false;

        /// <summary>
        /// Appended to the chosen directory to form the stored path and stripped again on load; it
        /// includes the leading backslash.
        /// </summary>
        private static string s_vdb = "\\vdb.xml";

        /// <summary>
        /// access function to the translate method
        /// </summary>
        /// <param name="text">text to translate</param>
        /// <returns>translated text, depending on the current language</returns>
        private string tr(string text)
        {
            return Translator.Translate("SdbVdbPathControl", text);
        }

        public SdbVdbPathControl(SdbVdbPath parent)
        {
            m_parent = parent;
            m_buttonStates = new ButtonInfo[] { new ButtonInfo("\uE17D", null) };
        }

        /// <summary>
        /// Example: a stored "C:\data\vdb.xml" is shown as "C:\data", and a value without that
        /// suffix is shown unchanged. m_init keeps the Text assignment from marking the value as
        /// changed.
        /// </summary>
        public void LoadValues()
        {
            m_init = true;
            string value = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/SystemConfig", "");
            if (value.EndsWith(s_vdb))
                value = value.Substring(0, value.Length - s_vdb.Length);

            Text = value;
            m_init = false;

            m_parent.SendEventValueReceived();
        }


        /// <summary>
        /// The database is handled only when the path check passes. The parent is told the value
        /// was saved in every case except an exception while checking the file, which returns after
        /// setting an error status.
        /// </summary>
        public void SaveValues()
        {
            if (CheckDatabasePath())
            {
                string srcSdbPath = Text + s_vdb;

                // Nothing is copied when the path is empty or the resulting file equals the
                // current Config.SCPath.
                if (Text.Length > 0 && srcSdbPath != Config.SCPath)
                {
                    // ask for database overwrite, only if the path is changed
                    // and a database is found in the new path
                    bool copyFlag = true;
                    bool fileExists = false;
                    try
                    {
                        fileExists = System.IO.File.Exists(srcSdbPath);
                    }
                    catch (Exception ex)
                    {
                        TopMostMessageBox.Show(ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        m_parent.SetStatus(Design.IxdalinStyle2018.ControlStatus.Error, "Cannon access file", null);
                        return;
                    }
                    
                    if (fileExists)
                    {
                        string msg = tr("Database already exists.") + "\n" + tr("Select 'Yes' to overwrite the database or 'No' to keep it.");
                        DialogResult dr = TopMostMessageBox.Show(msg, tr("Database Path"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (dr == DialogResult.No)
                            copyFlag = false;
                    }

                    // If the user chooses to keep the existing file, the copy is skipped but the
                    // new path is still stored below.
                    if (copyFlag)
                    {
                        // First copy the system config
                        if (fileExists)
                            PathFileTools.DeleteFile(srcSdbPath, true);

                        PathFileTools.CopyFile(Config.SCPath, Text, true);
                    } 
                }

                // An empty text stores an empty value rather than the bare file name.
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/SystemConfig", Text.Length > 0 ? srcSdbPath : Text);

                // Runs after every validated save, whether or not anything was copied.
                SystemConfigCollection.ReplaceRootServerAndConnect(true);
            }

            m_parent.SendEventValueSaved();
        }

        public void Reset()
        {
            m_init = true;
            Text = "";
            m_init = false;
        }

        /// <summary>
        /// Empty text is always accepted, and a default vdb.xml is created when the default
        /// directory does not exist. A non-empty path must name an existing directory; if it does
        /// not, or if the check throws, an error box is shown and false is returned.
        /// </summary>
        private bool CheckDatabasePath()
        {
            if (Text.Length == 0)
            {
                string path = Config.SCPathDefault;
                if (System.IO.Directory.Exists(path))
                    return true;

                Config.CreateDefaultVdbXml();

                return true;
            }
            else
            {
                try
                {
                    if (!System.IO.Directory.Exists(Text))
                    {
                        TopMostMessageBox.Show(string.Format(tr("Invalid database path: {0}"), Text), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    TopMostMessageBox.Show(ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Marks the parent as changed for typing and folder picks, but not for assignments made
        /// inside LoadValues or Reset.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);

            if (m_init)
                return;

            m_parent.IsValueChanged = true;
        }

        public event System.EventHandler openClicked
        {
            add { }
            remove { }
        }

        /// <summary>
        /// The single button defined in the constructor opens a folder browser starting at the
        /// current text, or at the C: root when the text is empty. An OK result replaces the text,
        /// which marks the value as changed.
        /// </summary>
        protected override void OnButtonDown(uint index)
        {
            base.OnButtonDown(index);
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = tr("Select directory:");
            if (Text.Length > 0)
                dlg.SelectedPath = Text;
            else
                dlg.SelectedPath = "c:\\";

            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                Text = dlg.SelectedPath;
            }
        }
    }

    public class SdbVdbPath : DynControl<SdbVdbPathControl>
    {
        private static ClassInfo m_classInfo = null;

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new SdbVdbPath();
        }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("sdbvdbpath");
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }

        /// <summary>
        /// Clears the text before loading, so the shown path always comes from the stored config.
        /// </summary>
        public override void LoadValues()
        {
            base.Reset();

            DControl.Reset();
            DControl.LoadValues();
        }

        public override void SaveValues()
        {
            DControl.SaveValues();
        }

        public SdbVdbPath()
            : base()
        {
            m_control = new SdbVdbPathControl(this);
        }

        /// <summary>
        /// width is given in units of the font size: width 20 with a 9 pt font gives 180 pixels,
        /// while zero or a negative value keeps the current width. maxval limits the number of
        /// characters, and a true readonly keeps the control disabled.
        /// </summary>
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);

            switch (key)
            {
                case "width":
                    {
                        int w = DynLayoutTools.ToInt(val);
                        if (w > 0)
                            DControl.Width = (int)(DControl.Font.Size * w);
                        break;
                    }
                case "maxval":
                    DControl.MaxLength = DynLayoutTools.ToInt(val);
                    break;

                case "readonly":
                    if (DynLayoutTools.ToBool(val))
                        AlwaysDisabled = true;
                    break;
            }
        }
    }
}

/*
 * Turns a parsed CSV header and its rows into device descriptions for an import. CsvHeader.Parse
 * maps each header column name to a column type and keeps the columns in file order. It rejects
 * headers with more than four folder columns (Level or Site). CsvDevice.Create walks the header
 * columns and the entries of one CsvItem row in step, building the folder path, name, type, URL
 * with credentials, and attributes. InitDeviceCreator then wraps the result in a DeviceCreator,
 * whose completion is re-raised as deviceCreatorFinished carrying only the success flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Header file
    /// </summary>
    public class CsvHeader
    {
        /// <summary>
        /// Columns in the order they appear in the header; CsvDevice.Create reads each row entry at
        /// the same position, so this order must match the file's column order.
        /// </summary>
        private List<CsvHeaderItem> m_headerItems = new List<CsvHeaderItem>();

        /// <summary>
        /// List of parsed CSV data.
        /// </summary>
        public List<CsvHeaderItem> HeaderItems 
        {
            get
            {
                return m_headerItems;
            }
        }

        /// <summary>
        /// Helper function to translate.
        /// </summary>
        /// <param name="text">String to translate.</param>
        /// <returns>Returns a translated the string.</returns>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("CsvHeader", text);
        }

        /// <summary>
        /// Parse to types.
        /// </summary>
        /// <param name="val">Val.</param>
        public static CsvHeader Parse(string val, char delimiter)
        {
            // Each delimited piece becomes one column, so a header with N delimiters yields N+1
            // columns; an empty name falls to the default branch and becomes a UserDefined column
            // with an empty value.
            string[] split = val.Split(delimiter);
            if ((split ==  null) || (split.Length == 0))
            {
                return null;
            }

            CsvHeader csvHeader = new CsvHeader();
            // Create type list
            int folderCount = 0;
            // Names are matched case-sensitively after trimming, so " Site " is recognised but
            // "site" is not; only Level and Site columns raise folderCount.
            foreach (var item in split)
            {
                switch (item.Trim())
                {
                    case "Level":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.Level));
                        folderCount++;
                        break;
                    case "Site":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.Site));
                        folderCount++;
                        break;
                    case "DeviceType":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.DeviceType));
                        break;
                    case "DeviceName":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.DeviceName));
                        break;
                    case "ConnectionString":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.ConnectionString));
                        break;
                    case "User":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.User));
                        break;
                    case "Password":
                        csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.Password));
                        break;
                    default:
                        // This check runs on the trimmed column name, like the other columns.
                        if (item.Trim().StartsWith("Attribute("))
                        {
                            // Example: "Attribute(Floor)" has length 16, so Substring(10, 5)
                            // yields "Floor"; the ten prefix characters and the final character
                            // are dropped, and the rest becomes the attribute key.
                            csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.Attribute, item.Trim().Substring(10, item.Trim().Length - 10 - 1)));
                        }
                        else
                        {
                            // Any other name is kept with its trimmed text; CsvDevice.Create
                            // passes over these columns in its default branch.
                            csvHeader.HeaderItems.Add(new CsvHeaderItem(CsvHeaderItem.CsvHeaderItemTypeEn.UserDefined, item.Trim()));
                        }
                        break;
                }
            }

            // Check number of folders
            if (folderCount > 4)
            {
                // Example: two Level and three Site columns give folderCount 5, so the user sees
                // an error box and the caller gets null instead of a header.
                TopMostMessageBox.Show(tr("Only up to 4 folders are allowed."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            return csvHeader;
        }
    }

    /// <summary>
    /// One column of the CSV header.
    /// </summary>
    public class CsvHeaderItem
    {
        /// <summary>
        /// Column kinds assigned by CsvHeader.Parse; Unknown is never produced there.
        /// </summary>
        public enum CsvHeaderItemTypeEn
        {
            Unknown, 
            Level, 
            Site, 
            Attribute,
            DeviceName, 
            DeviceType,
            ConnectionString,
            User, 
            Password, 
            UserDefined
        };

        /// <summary>
        /// Type decides which field of CsvDevice the matching row entry fills.
        /// </summary>
        public CsvHeaderItemTypeEn Type;
        /// <summary>
        /// Holds the attribute name for Attribute columns and the trimmed column name for
        /// UserDefined columns; it stays empty for every other kind.
        /// </summary>
        public string Value = "";

        public CsvHeaderItem(CsvHeaderItemTypeEn type)
        {
            Type = type;
        }
        public CsvHeaderItem(CsvHeaderItemTypeEn type, string val)
        {
            Type = type;
            Value = val;
        }
    }

    /// <summary>
    /// One row of CSV data.
    /// </summary>
    public class CsvItem
    {
        /// <summary>
        /// Line of the source file, used in the error and duplicate messages shown to the user.
        /// </summary>
        public int LineNumber;
        /// <summary>
        /// Entries of the row, indexed in step with CsvHeader.HeaderItems.
        /// </summary>
        public List<string> Items;

        public CsvItem(int lineNumber, List<string> items)
        {
            LineNumber = lineNumber;
            Items = items;
        }
    }

    /// <summary>
    /// Device from csv file.
    /// </summary>
    public class CsvDevice
    {
        /// <summary>
        /// Built by Create; its protocol, user name and password may come from other columns or
        /// from defaults.
        /// </summary>
        private Britetec.VidosLite.ConfigManager.RcppTools.Url m_url;
        public Britetec.VidosLite.ConfigManager.RcppTools.Url URL 
        { 
            get
            {
                return m_url;
            }
            set
            {
                m_url = value;
            }
        }

        /// <summary>
        /// Stays "Unknown" unless the row has a non-empty DeviceType cell; the string is resolved
        /// through DeviceTypes.GetType only when the creator is built.
        /// </summary>
        private string m_deviceType = "Unknown";
        public string DeviceType 
        { 
            get
            {
                return m_deviceType;
            }
            set
            {
                m_deviceType = value;
            }
        }

        private string m_name = "";
        public string Name 
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// Folder path whose segments are joined with "|" in column order.
        /// </summary>
        private string m_group = "";
        public string Group 
        {
            get
            {
                return m_group;
            }
            set
            {
                m_group = value;
            }
        }

        /// <summary>
        /// Keyed by the attribute name from the header; Dictionary.Add throws ArgumentException if
        /// two Attribute columns with the same name are both filled in one row.
        /// </summary>
        private Dictionary<string, string> m_attributes = new Dictionary<string, string>();
        public Dictionary<string, string> Attributes { get { return m_attributes; } }

        /// <summary>
        /// Null until InitDeviceCreator runs; WriteDevicesToDatabase dereferences it, so
        /// InitDeviceCreator must be called first.
        /// </summary>
        private DeviceCreator m_deviceCreator;
        public DeviceCreator DeviceCreator
        {
            get
            {
                return m_deviceCreator;
            }
        }

        /// <summary>
        /// Device creator finished delegate.
        /// </summary>
        /// <param name="succeeded">True if successfully connected to device.</param>
        public delegate void DeviceCreatorFinished(bool succeeded);

        /// <summary>
        /// Device creator finished event.
        /// </summary>
        public event DeviceCreatorFinished deviceCreatorFinished;

        /// <summary>
        /// Private, so instances come only from the two Create factories.
        /// </summary>
        private CsvDevice()
        {
        }

        /// <summary>
        /// Helper function to translate.
        /// </summary>
        /// <param name="text">String to translate.</param>
        /// <returns>Returns a translated the string.</returns>
        private static string tr(string text)
        {
            return Translator.Translate("CsvDevice", text);
        }

        /// <summary>
        /// Create device creator for device.
        /// </summary>
        public void InitDeviceCreator(bool connectToDevice)
        {
            // Targets the database of the root system configuration.
            InitDeviceCreator(connectToDevice, SystemConfigCollection.RootSystemConfig.ID);
        }

        /// <summary>
        /// Create device creator for device in the given database.
        /// </summary>
        /// <param name="connectToDevice">Connect to device.</param>
        /// <param name="databaseID">Database ID.</param>
        public void InitDeviceCreator(bool connectToDevice, string databaseID)
        {
            // Attributes go to the creator as a copied list, or as null when the device has none.
            List<KeyValuePair<string, string>> attrs = null;
            if (this.Attributes.Count > 0)
            {
                attrs = new List<KeyValuePair<string, string>>();
                foreach (var attr in this.Attributes)
                {
                    attrs.Add(new KeyValuePair<string, string>(attr.Key, attr.Value));
                }
            }

            // Validity will be checked after creation
            m_deviceCreator = new DeviceCreator(databaseID,
                DeviceTypes.GetType(m_deviceType), URL, Group, true, connectToDevice, true, 0, attrs, this.Name);
            // Completion of the creator is forwarded through DeviceCreatorFinishedPriv to
            // subscribers of deviceCreatorFinished.
            m_deviceCreator.completed += DeviceCreatorFinishedPriv;
        }

        /// <summary>
        /// Create csv device from csv item.
        /// </summary>
        /// <param name="header">Header.</param>
        /// <param name="csvItem">Csv item.</param>
        /// <param name="deviceProtocol">Device protocol.</param>
        public static CsvDevice Create(CsvHeader header, CsvItem csvItem, string deviceProtocol)
        {
            // Starts at -1 and is incremented before use, so the first header column reads
            // Items[0]; the row therefore needs at least as many entries as the header has
            // columns.
            var index = -1;
            var csvDevice = new CsvDevice();
            string url = "";
            string user = "";
            var password = new System.Security.SecureString();
            foreach (var headerItem in header.HeaderItems)
            {
                index++;
                // Empty entry
                if (csvItem.Items[index].Length == 0)
                {
                    // An empty cell keeps the default value and adds no empty segment to the
                    // folder path.
                    continue;
                }

                // Parse type
                switch (headerItem.Type)
                {
                    case CsvHeaderItem.CsvHeaderItemTypeEn.Level:
                        // Level and Site are handled alike; example: Level "North" then Site "Hall
                        // A" give Group "North|Hall A".
                        if (csvDevice.Group.Length > 0)
                        {
                            csvDevice.Group += "|";
                        }
                        csvDevice.Group += csvItem.Items[index].Trim();
                        break;
                    case CsvHeaderItem.CsvHeaderItemTypeEn.Site:
                        if (csvDevice.Group.Length > 0)
                        {
                            csvDevice.Group += "|";
                        }
                        csvDevice.Group += csvItem.Items[index].Trim();
                        break;
                    // The device type text is stored exactly as given, without trimming.
                    case CsvHeaderItem.CsvHeaderItemTypeEn.DeviceType:
                        // Set string, multiple visions are supported in the import.
                        csvDevice.DeviceType = csvItem.Items[index];
                        break;
                    case CsvHeaderItem.CsvHeaderItemTypeEn.DeviceName:
                        csvDevice.Name = csvItem.Items[index].Trim();
                        break;
                    case CsvHeaderItem.CsvHeaderItemTypeEn.ConnectionString:
                        url = csvItem.Items[index].Trim();
                        break;
                    case CsvHeaderItem.CsvHeaderItemTypeEn.User:
                        user = csvItem.Items[index].Trim();
                        break;
                    case CsvHeaderItem.CsvHeaderItemTypeEn.Password:
                        // When no password cell is filled, the empty SecureString created above
                        // stays and fails the length check below.
                        password = Britetec.VidosLite.ConfigManager.Utility.SecureStringTools.SecureString(csvItem.Items[index].Trim(), false);
                        break;
                    case CsvHeaderItem.CsvHeaderItemTypeEn.Attribute:
                        csvDevice.Attributes.Add(headerItem.Value, csvItem.Items[index].Trim());
                        break;
                    default:
                        break;
                }
            }

            // A row without a connection string is fatal: the error names its line, and null makes
            // Start close the whole dialog.
            if (url.Length == 0)
            {
                TopMostMessageBox.Show(string.Format(tr("Error at line {0}:  URL is empty."), csvItem.LineNumber.ToString()),
                    tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            csvDevice.URL = new RcppTools.Url(url);
            // When the connection string carries no protocol, the dialog's protocol is used, else
            // CMSecurity.DefaultProtocol.
            if (string.IsNullOrEmpty(csvDevice.URL.Protocol))
            {
                // Use protocol from dialog if defined, use Https if not
                if (!string.IsNullOrEmpty(deviceProtocol))
                {
                    csvDevice.URL.Protocol = deviceProtocol;
                }
                else
                {
                    csvDevice.URL.Protocol = Britetec.VidosLite.ConfigManager.Utility.CMSecurity.DefaultProtocol;
                }
            }
            
            // User name and password replace the Url's values only when their cells are filled;
            // otherwise the parsed Url is left as it is.
            if (user.Length > 0)
            {
                csvDevice.URL.Username = user;
            }

            if (password.Length > 0)
            {
                csvDevice.URL.SecurePassword = password;
            }
            return csvDevice;
        }

        /// <summary>
        /// Create csv device from values.
        /// </summary>
        /// <param name="ip">Ip.</param>
        /// <param name="group">Group.</param>
        /// <param name="pass">Default password.</param>
        public static CsvDevice Create(string ip, string group, System.Security.SecureString pass)
        {
            var csvDevice = new CsvDevice();
            // Example: ip "cam1" gives a URL of DefaultProtocol + "://cam1".
            csvDevice.URL = new RcppTools.Url(Britetec.VidosLite.ConfigManager.Utility.CMSecurity.DefaultProtocol + "://" + ip);
            // The user name is fixed to "service"; the password is set only when it is non-null
            // and non-empty.
            csvDevice.URL.Username = "service";
            if (pass != null && pass.Length > 0)
            {
                csvDevice.URL.SecurePassword = pass;
            }
            // Group is taken unchanged, so it should already use the "|" separator.
            csvDevice.Group = group;
            return csvDevice;
        }
        #region Events: DeviceCreatorFinishedPriv

        /// <summary>
        /// Device creator finished.
        /// </summary>
        /// <param name="dc">Device creator.</param>
        /// <param name="e">EventArgs.</param>
        private void DeviceCreatorFinishedPriv(DeviceCreator dc, DCEventArgs e)
        {
            // Only e.Success is passed on; the null check covers the case where no handler is
            // attached, such as after the dialog detaches while closing.
            if (deviceCreatorFinished != null)
            {
                deviceCreatorFinished(e.Success);
            }
        }

        #endregion
    }
}

/*
 * Holds the SQL Server query text as a chain of classes, Versions → Select → Insert → Delete →
 * Update → `Queries`, where each class adds string properties. The base class loads embedded .sql
 * resources whose names contain "SQL.MsSQL". It maps hex-numbered resources such as "-0x0A.sql" to
 * a version key holding their batches, and it fills named scripts such as set-device-order.sql.
 * Every loaded script has the default database name replaced by the configured one and is split
 * into batches on "GO\r\n". `CreateQueries` must run before `setDeviceOrder` returns loaded text;
 * version 0xFF holds the database-creation batches that `ConnectionFactory` runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.SystemData.SQL;
using System.Linq;

namespace Britetec.SystemData.SQL.MsSql
{
    class MsSqlQueriesVersions
    {
        /// <summary>
        /// Used when the constructor gets a null or empty name, and also as the placeholder text
        /// that `getScript` replaces in every script.
        /// </summary>
        const String default_database_name = "config_manager";
        private String m_databaseName = default_database_name;

        public string schema => "dbo";

        public string Database => m_databaseName;

        /// <summary>
        /// A resource named with "-0xFF.sql" lands under this key and is treated as the
        /// database-creation script set.
        /// </summary>
        public const Int32 CreateDBVersion = 0xFF;

        public const string SetDeviceOrder = @"set-device-order.sql";

        /// <summary>
        /// Maps each version number, parsed from hex, to that script's batches. Repeated
        /// `CreateQueries` calls overwrite the same keys rather than adding duplicates.
        /// </summary>
        private Dictionary<Int32, String[]> versions = new Dictionary<Int32, String[]>();

        /// <summary>
        /// Keys are resource-name suffixes. A value stays String.Empty until a resource ending in
        /// that suffix is found, and then it holds that script's first batch.
        /// </summary>
        protected Dictionary<String, String> scripts= new Dictionary<string, string>() { { SetDeviceOrder, String.Empty }
                                                                                        };
        public MsSqlQueriesVersions(String db)
        {
            m_databaseName = String.IsNullOrEmpty(db) ? default_database_name : db;
        }

        /// <summary>
        /// Only CRLF line endings split a script; with LF-only endings, a "GO\n" line leaves the
        /// script as one batch.
        /// </summary>
        private static String[] separator = new String[] { "GO\r\n" };

        public Dictionary<Int32, String[]> CreateQueries()
        {
            if (versions == null)
                versions = new Dictionary<Int32, String[]>();

            var assembly = Assembly.GetAssembly(this.GetType());
            var resNames = assembly.GetManifestResourceNames();
            foreach (var resName in resNames)
            {
                try
                {
                    // The filter is a case-sensitive substring test, so resources outside the
                    // "SQL.MsSQL" folder are skipped.
                    if (!resName.Contains("SQL.MsSQL"))
                        continue;

                    // The keys are copied first, so the dictionary is not written to while its key
                    // collection is being enumerated.
                    var keys = scripts.Keys.ToArray();
                    foreach(var k in keys)
                    {
                        if (resName.EndsWith(k))
                        {
                            scripts[k] = getScript(assembly, resName).FirstOrDefault();
                        }
                    }

                    // Example: "...SQL.MsSQL.upgrade-0x0A.sql" gives "0x0A.sql", then "0A", then
                    // version 10.
                    var splitItems = resName.Split("-".ToCharArray());
                    if (splitItems == null || splitItems.Length == 0)
                        continue;
                    // The first dash-separated segment starting with "0x" is taken; a name with no
                    // such segment, or one whose segment lacks ".sql", is skipped.
                    var hexVer = splitItems.FirstOrDefault(p => p.StartsWith("0x"));
                    if (String.IsNullOrEmpty(hexVer) || !hexVer.Contains(".sql"))
                        continue;
                    hexVer = hexVer.Substring(0, hexVer.IndexOf(".sql"));
                    // Drops "0x" so the rest parses as hex.
                    if (hexVer.StartsWith("0x"))
                        hexVer = hexVer.Substring(2);
                    // A segment that is not valid hex is skipped silently, as is any exception for
                    // a resource, caught below.
                    if (!Int32.TryParse(hexVer, NumberStyles.HexNumber, null, out int num))
                        continue;
                    // A later resource with the same version number replaces the earlier one.
                    versions[num] = getScript(assembly, resName);
                }
                catch
                {

                }
            }
            // The same dictionary instance is returned on every call.
            return versions;
        }

        /// <summary>
        /// Reads the whole resource and replaces every occurrence of the default name, for example
        /// "config_manager" becomes "site_a" for database "site_a". RemoveEmptyEntries drops empty
        /// pieces, but whitespace-only pieces between GO lines remain.
        /// </summary>
        String[] getScript(Assembly assembly, String resource)
        {
            using (var stream = assembly.GetManifestResourceStream(resource))
            {
                StreamReader reader = new StreamReader(stream);
                var scriptStr = reader.ReadToEnd();
                scriptStr = scriptStr.Replace(default_database_name, m_databaseName);
                return scriptStr.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
    class MsSqlQueriesSelect : MsSqlQueriesVersions
    {
        public string metadata_table_name => "metadata";
        /// <summary>
        /// Runs against master rather than the target database, so it works before that database
        /// exists.
        /// </summary>
        public string countDB => "SELECT count(name) FROM master.sys.databases WHERE name = @dbName";

        /// <summary>
        /// Returns a single 1/0 row, which suits a scalar read.
        /// </summary>
        public string checkIfTableExists => @"IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = @schema AND TABLE_NAME = @table)) SELECT 1 AS result ELSE SELECT 0 AS result;";

        public string selectMetadata => @"SELECT * FROM [dbo].[metadata]";

        /// <summary>
        /// The version is stored as hex text; style 1 converts "0x0A" to binary 0x0A, which then
        /// becomes INT 10.
        /// </summary>
        public string selectVersion => @"SELECT CONVERT(INT, CONVERT(VARBINARY, [value], 1)) FROM [dbo].[metadata] WHERE [property] = 'version'";

        public string countProperty => @"SELECT count([property]) FROM [dbo].[metadata] WHERE [property] = @property";
        public string currentVersion => @"SELECT CHANGE_TRACKING_CURRENT_VERSION()";
        public string countChangedDevices => @"SELECT COUNT([LOG].[id]) FROM CHANGETABLE(CHANGES [dbo].[device], @last_version) as LOG;";
        public string countChangedCameras => @"SELECT COUNT([LOG].[id]) FROM CHANGETABLE(CHANGES [dbo].[camera], @last_version) as LOG;";
        public string countChangedFolders => @"SELECT COUNT([LOG].[id]) FROM CHANGETABLE(CHANGES [dbo].[folder], @last_version) as LOG;";
        public string countChangedTags => @"SELECT COUNT([LOG].[id]) FROM CHANGETABLE(CHANGES [dbo].[tag], @last_version) as LOG;";
        public string[] commitTransactionNeededFor => new String[] { @"ALTER DATABASE" };

        /// <summary>
        /// Yields 1 only when all four object-level permissions (SELECT, UPDATE, INSERT, DELETE) on
        /// dbo.device appear; column-level rows are excluded by the empty `subentity_name`.
        /// </summary>
        public string hasWriteRights => @"IF ((SELECT COUNT(entity_name) FROM fn_my_permissions('dbo.device', 'OBJECT') where [subentity_name] = '' AND ([permission_name] = 'SELECT' OR [permission_name] = 'UPDATE' OR [permission_name] = 'INSERT' OR [permission_name] = 'DELETE')) = 4) SELECT 1 AS result ELSE SELECT 0 AS result;";

        public string hasReadRights => @"IF ((SELECT COUNT(entity_name) FROM fn_my_permissions('dbo.device', 'OBJECT') where [subentity_name] = '' AND [permission_name] = 'SELECT') = 1) SELECT 1 AS result ELSE SELECT 0 AS result;";

        public string selectDevices => @"SELECT * FROM [dbo].[device]";
        public string selectCameras => @"SELECT * FROM [dbo].[camera]";
        public string selectFolders => @"SELECT * FROM [dbo].[folder]";
        public string selectTags => @"SELECT * FROM [dbo].[tag]";
        public string selectCameraByDeviceAndIndex => @"SELECT [id] FROM [dbo].[camera] WHERE [dbo].[camera].[device_id] = @device_id AND [dbo].[camera].[line] = @line";
        public string selectCamerasIDsByDevice => @"SELECT [id], [line] FROM [dbo].[camera] WHERE [camera].[device_id] = @device_id";
        public string selectTopLevelFolderID => @"SELECT [id] FROM [dbo].[folder] WHERE [dbo].[folder].[name] = @name AND [dbo].[folder].[parent_id] is null";
        public string selectFolderID => @"SELECT [id] FROM [dbo].[folder] WHERE [dbo].[folder].[name] = @name AND [dbo].[folder].[parent_id] = @parent_id";
        public string selectDeviceIDs => @"SELECT [id] FROM [dbo].[device]";
        /// <summary>
        /// Selects folders that no device points to and that are not the parent of any folder.
        /// </summary>
        public string selectFoldersWithoutReferences => @"SELECT [id] FROM [dbo].[folder] WHERE [dbo].[folder].[id] NOT IN (SELECT DISTINCT [folder] FROM [dbo].[device] UNION SELECT DISTINCT [parent_id] FROM [dbo].[folder] WHERE [dbo].[folder].[parent_id] IS NOT NULL)";
        public string countDeviceByID => @"SELECT count([id]) FROM [dbo].[device] WHERE [dbo].[device].[id] = @id";
        public string countDevice => @"SELECT count([id]) FROM [dbo].[device]";
        public string countFolders => @"SELECT count([id]) FROM [dbo].[folder]";
        //Other
        public string maxPos => "SELECT coalesce(MAX([position]), 0) FROM [dbo].[device] WHERE [dbo].[device].[folder] = @folder";

        public MsSqlQueriesSelect(string db) : base(db)
        {
        }
    }

    class MsSqlQueriesInsert : MsSqlQueriesSelect
    {
        /// <summary>
        /// A positional VALUES list with 12 parameters, so it depends on the device table's column
        /// order.
        /// </summary>
        public string insertDevice => "INSERT INTO [dbo].[device] VALUES(@id, @mac, @name, @type, @fwversion, @ctn, @url, @hardware, @product, @variant, @position, @folder)\t";
        public string insertCamera => @"INSERT INTO [dbo].[camera]([line],[name],[codding],[configured],[coder],[encrypt],[device_id]) VALUES(@line, @name, @codding, @configured, @coder, @encrypt, @device_id)";
        public string insertTag => "INSERT INTO [dbo].[tag]([name],[value],[device_id]) VALUES(@name, @value, @device_id)";
        /// <summary>
        /// Creates a top-level folder, leaving `parent_id` NULL; `insertChildFolder` sets it.
        /// </summary>
        public string insertGroup => "INSERT INTO [dbo].[folder]([name],[pool],[position]) VALUES(@name, @pool, @position)";
        public string insertChildFolder => "INSERT INTO [dbo].[folder]([name],[pool],[position],[parent_id]) VALUES(@name, @pool, @position, @parent_id)";
        public string insertProperty => "INSERT INTO [dbo].[metadata]([property],[value]) VALUES(@property, @value)";

        public MsSqlQueriesInsert(String db) : base(db)
        {
            
        }
    }

    class MsSqlQueriesDelete : MsSqlQueriesInsert
    {
        public string deleteCameraByID => @"DELETE FROM [dbo].[camera] WHERE [dbo].[camera].[id] = @id";
        public string deleteGroupByID => "DELETE FROM [dbo].[folder] WHERE [dbo].[folder].[id] = @id";
        public string deleteTagsByDeviceID => "DELETE FROM [dbo].[tag] WHERE [dbo].[tag].[device_id] = @id";
        public string deleteCamerasByDeviceID => "DELETE FROM [dbo].[camera] WHERE [dbo].[camera].[device_id] = @id";
        public string deleteDeviceByID => "DELETE FROM [dbo].[device] WHERE [dbo].[device].[id] = @id";
        public string deleteCameraByDeviceAndLine => "DELETE FROM [dbo].[camera] WHERE [dbo].[camera].[line] = @line AND [dbo].[camera].[device_id] = @id";
        public string deleteTags => "DELETE FROM [dbo].[tag]";
        public string deleteCameras => "DELETE FROM [dbo].[camera]";
        public string deleteDevices => "DELETE FROM [dbo].[device]";
        /// <summary>
        /// Deletes only folders that currently have no children, so a nested tree needs repeated
        /// runs to empty it one level at a time.
        /// </summary>
        public string deleteLeafFolders => "DELETE FROM [dbo].[folder] WHERE (SELECT COUNT([PARENT].[id]) FROM [dbo].[folder] as [PARENT] WHERE [PARENT].[parent_id] = [dbo].[folder].[id]) = 0";

        public MsSqlQueriesDelete(String db) : base(db)
        {
        }
    }

    class MsSqlQueriesUpdate : MsSqlQueriesDelete
    {
        /// <summary>
        /// Rewrites every device column except `id`.
        /// </summary>
        public string updateDevice => @"UPDATE [dbo].[device] SET [mac] = @mac, [name] = @name, [type] = @type, [fwversion] = @fwversion, [ctn] = @ctn, [url] = @url, [hardware] = @hardware, [product] = @product, [variant] = @variant, [position] = @position, folder = @folder WHERE[id] = @id";
        public string updateCamera => @"UPDATE [dbo].[camera] SET [name] = @name, [codding] = @codding, [configured] = @configured, [coder] = @coder, [encrypt] = @encrypt WHERE [id] = @id";
        public string updateGroupOrder => "UPDATE [dbo].[folder] SET [position] = @position WHERE [id] = @id";
        public string updateDeviceOrder => "UPDATE [dbo].[device] SET [position] = @position WHERE [id] = @id";
        public string updateProperty => @"UPDATE [dbo].[metadata] SET [value] = @value WHERE [property] = @property";
        public string updateURL => @"UPDATE [dbo].[device] SET [url] = @url WHERE [id] = @id";

        public MsSqlQueriesUpdate(String db):base(db)
        {

        }
    }

    /// <summary>
    /// Also implements the `Britetec.SystemData.SQL.Queries` interface, which exposes this full
    /// query set.
    /// </summary>
    class Queries : MsSqlQueriesUpdate, Britetec.SystemData.SQL.Queries
    {
        /// <summary>
        /// A differential backup; FORMAT overwrites the media on the target file.
        /// </summary>
        public string backup => "BACKUP DATABASE @db TO DISK = @file WITH FORMAT, NAME = N'Diff Database Backup', Differential";
        public string setDeviceOrder
        {
            // The key is preset in `scripts`, so the lookup finds it and returns String.Empty
            // until `CreateQueries` has loaded the resource.
            get
            {
                var res = String.Empty;
                scripts.TryGetValue(SetDeviceOrder, out res);
                return res;
            }
        }

        public Queries(string db) : base(db)
        {
        }
    }
}

/*
 * Holds the MySQL query text in a chain of classes, Select → Insert → Delete → Update, each adding
 * string properties. Unlike the SQL Server set, these classes have no constructor argument, load
 * no scripts and use unqualified table names. The folder table is `group`, and the camera column
 * is `index`; both are quoted with backticks because they are MySQL reserved words. Device rows
 * use a `group_id` column and also carry a `salt` column.
 */
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.SystemData.SQL;
using System.Runtime.ExceptionServices;

namespace Britetec.SystemData.SQL.MySql
{
    class MySqlQueriesSelect
    {
        /// <summary>
        /// Devices come back ordered by position here, unlike the SQL Server query.
        /// </summary>
        public string selectDevices => @"SELECT * FROM device ORDER BY position";
        public string selectCameras => @"SELECT * FROM camera";
        public string selectFolders => @"SELECT * FROM `group`";
        public string selectTags => @"SELECT * FROM tag";
        public string selectCameraByDeviceAndIndex => @"SELECT id FROM camera WHERE camera.device_id = @device_id AND camera.index = @index";
        public string selectCamerasIDsByDevice => @"SELECT id, `index` FROM camera WHERE camera.device_id = @device_id";
        public string selectTopLevelFolderID => @"SELECT id FROM `group` WHERE name = @name AND parent_id is null";
        public string selectFolderID => @"SELECT id FROM `group` WHERE name = @name AND parent_id = @parent";
        public string selectDeviceIDs => @"SELECT id FROM device ORDER BY position";
        public string selectFoldersWithoutReferences => @"SELECT id FROM `group` WHERE `group`.id NOT IN (SELECT DISTINCT device.group_id FROM device UNION SELECT DISTINCT `group`.parent_id FROM `group` WHERE `group`.parent_id IS NOT NULL)";
        public string countDeviceByID => @"SELECT count(id) FROM device WHERE device.id = @id";
        /// <summary>
        /// An empty query string.
        /// </summary>
        public string countProperty => "";
        
        //Other
        public string maxPos => "SELECT MAX(position) FROM device WHERE device.folder = @folder";
    }

    class MySqlQueriesInsert : MySqlQueriesSelect
    {
        public string insertDevice => "INSERT INTO device VALUES(@id, @mac, @name, @type, @fwversion, @ctn, @url, @salt, @hardware, @product, @variant, @position, @group_id)";
        public string insertCamera => "INSERT INTO camera (`index`, name, codding, configured, coder, encrypt, device_id) VALUES(@index, @name, @codding, @configured, @coder, @encrypt, @device_id)";
        public string insertTag => "INSERT INTO tag (name, value, device_id) VALUES(@name, @value, @device_id)";
        /// <summary>
        /// Creates a top-level folder, leaving `parent_id` unset; `insertChildFolder` supplies it.
        /// </summary>
        public string insertGroup => "INSERT INTO `group` (name, position) VALUES(@name, @position)";
        public string insertChildFolder => "INSERT INTO `group` (name, parent_id, position) VALUES(@name, @parent_id, @position)";
    }

    class MySqlQueriesDelete : MySqlQueriesInsert
    {
        public string deleteDeviceByID => "DELETE FROM device WHERE device.id = @id";
        public string deleteCameraByID => @"DELETE FROM camera WHERE camera.id = @id";
        public string deleteGroupByID => "DELETE FROM `group` WHERE `group`.id = @id";
        /// <summary>
        /// Removes every tag row.
        /// </summary>
        public string deleteTags => "DELETE FROM tag";
    }

    class MySqlQueriesUpdate : MySqlQueriesDelete
    {
        /// <summary>
        /// Rewrites every device column except `id`, including `salt` and `group_id`.
        /// </summary>
        public string updateDevice => "UPDATE device SET mac = @mac, name = @name, type = @type, fwversion = @fwversion, ctn = @ctn, url = @url, salt = @salt, hardware = @hardware, product = @product, variant = @variant, position = @position, group_id = @group_id WHERE id = @id";
        public string updateCamera => "UPDATE camera SET name = @name, codding = @codding, configured = @configured, coder = @coder, encrypt = @encrypt WHERE id = @id";
        public string updateGroupOrder => "UPDATE `group` SET position = @position WHERE id = @id";
    }
}

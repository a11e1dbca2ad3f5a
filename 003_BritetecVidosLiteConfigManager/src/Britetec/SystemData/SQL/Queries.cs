/*
 * Declares the SQL text a database backend supplies for its configuration store, with one getter
 * per statement. The statements cover schema and version checks, read and write rights, and change
 * counts. They also select, insert, update and delete devices, cameras, tags, folders, groups and
 * properties. CreateQueries returns arrays of statements keyed by an integer.
 */
using System.Collections.Generic;

namespace Britetec.SystemData.SQL;

internal interface Queries
{
    /// <summary>
    /// Each key maps to a group of statements held as a string array, not to a single query.
    /// </summary>
    Dictionary<int, string[]> CreateQueries();
    /// <summary>
    /// A string property that shares its name with the Britetec.SystemData.Database enum, so code
    /// using both must qualify the enum.
    /// </summary>
    string Database { get; }

    string[] commitTransactionNeededFor { get; }
    string currentVersion { get; }

    string countChangedDevices { get; }
    string countChangedCameras { get; }
    string countChangedFolders { get; }
    string countChangedTags { get; }

    string hasWriteRights { get; }
    string hasReadRights { get; }

    /// <summary>
    /// Unlike the surrounding members, this one names a table rather than giving a statement.
    /// </summary>
    string metadata_table_name { get; }

    string schema { get; }
    string checkIfTableExists { get; }
    string selectMetadata { get; }
    string selectVersion { get; }
    string selectDevices { get; }
    string selectCameras { get; }
    string selectTags { get; }
    string selectFolders { get; }
    string insertDevice { get; }
    string insertCamera { get; }
    string insertTag { get; }
    string updateDevice { get; }
    string updateCamera { get; }
    string updateProperty { get; }
    string countFolders { get; }
    string countDevice { get; }
    string countDeviceByID { get; }
    string countProperty { get; }
    string selectCameraByDeviceAndIndex { get; }
    string selectCamerasIDsByDevice { get; }
    string deleteCameraByID { get; }
    string deleteDeviceByID { get; }
    string deleteGroupByID { get; }
    string selectTopLevelFolderID { get; }
    string selectFolderID { get; }
    string insertGroup { get; }
    string insertChildFolder { get; }
    string insertProperty { get; }
    string updateDeviceOrder { get; }
    string updateGroupOrder { get; }
    string updateURL { get; }
    string selectDeviceIDs { get; }
    string selectFoldersWithoutReferences { get; }
    string deleteTags { get; }
    string deleteCameras { get; }
    string deleteLeafFolders { get; }
    string deleteDevices { get; }
    string deleteTagsByDeviceID { get; }
    string deleteCamerasByDeviceID { get; }
    string deleteCameraByDeviceAndLine { get; }
    string maxPos { get; }
    string backup { get; }
    string setDeviceOrder { get; }
}

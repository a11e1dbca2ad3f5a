namespace Britetec.SystemData.SQL.DAO
{
    /// <summary>
    /// Converttype for Sql table.
    /// </summary>
    public enum ConvertType
    {
        /// <summary>
        /// Values are implicit, 0 to 3; inserting a member shifts every member after it.
        /// </summary>
        None, Hex, BoolToNumber, EncryptedBase64
    }
}

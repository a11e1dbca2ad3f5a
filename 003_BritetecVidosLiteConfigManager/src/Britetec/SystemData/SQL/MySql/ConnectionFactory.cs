/*
 * Returns null for every connection string; no MySQL connection is made.
 */
namespace Britetec.SystemData.SQL.MySql
{
    class ConnectionFactory
    {      
        public static DbAccess Connection(string connectionString)
        {
            return null;
        }
    }
}

/*
 * Pairs a database connection with a Queries object. The constructor opens the connection at once,
 * and disposing the wrapper disposes that connection, so the wrapper owns it. A null connection is
 * tolerated throughout.
 */
using System.Data.Common;

namespace Britetec.SystemData.SQL
{
  internal class DbAccess : System.IDisposable
  {
    public DbConnection Connection;
    public Queries Queries;

    private DbAccess()
    {
    }

    private DbAccess(Queries queries) : this()
    {
      this.Queries = queries;
    }

    public DbAccess(DbConnection connection, Queries queries) : this(queries)
    {
      this.Connection = connection;
      this.Connection?.Open();
    }

    public DbTransaction BeginTransaction()
    {
      return this.Connection?.BeginTransaction();
    }

    public void Dispose()
    {
      this.Connection?.Dispose();
    }
  }
}

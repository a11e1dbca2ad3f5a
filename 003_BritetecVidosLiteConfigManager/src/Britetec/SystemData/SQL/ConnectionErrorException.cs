/*
 * Exception type that carries a connection status in its Status field.
 */
using System;

namespace Britetec.SystemData.SQL
{
  internal class ConnectionErrorException : Exception
  {
    public SystemDataSql.ConnectionStatus Status;

    public ConnectionErrorException() : base()
    {
    }
  }
}

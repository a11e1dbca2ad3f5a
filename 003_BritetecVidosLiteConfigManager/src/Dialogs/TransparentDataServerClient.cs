/*
 * Handles the receive side of each accepted client. SocketClient owns the socket and a 50-byte
 * buffer. SetupRecieveCallback starts one asynchronous read with the server's OnRecievedData as
 * the callback. GetRecievedData completes that read and returns a copy of exactly the bytes
 * received.
 */
using System;
using System.Net.Sockets;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
  internal class SocketClientAsyncState
  {
    internal SocketClient SocketClient;
    internal TransparentDataServer TransparentDataServer;

    internal SocketClientAsyncState(SocketClient socketClient, TransparentDataServer transparentDataServer)
    {
      SocketClient = socketClient;
      TransparentDataServer = transparentDataServer;
    }
  }
  
  internal class SocketClient
  {
    /// <summary>
    /// A message longer than 50 bytes arrives over several callbacks and is forwarded to the device
    /// in chunks of at most 50.
    /// </summary>
    private byte[] m_byBuff = new byte[50];
    private Socket m_sock;

    public SocketClient(Socket sock)
    {
      m_sock = sock;
    }

    public Socket Sock
    {
      get { return m_sock; }
    }

    /// <summary>
    /// Exceptions from BeginReceive, such as on a closed socket, are swallowed, so reading stops
    /// with no callback.
    /// </summary>
    public void SetupRecieveCallback(TransparentDataServer tds)
    {
      try
      {
        SocketClientAsyncState state = new SocketClientAsyncState(this, tds);

        m_sock.BeginReceive(m_byBuff, 0, m_byBuff.Length, SocketFlags.None, new AsyncCallback(tds.OnRecievedData), state);
      }

      catch (Exception)
      {
      }
    }

    /// <summary>
    /// If EndReceive throws, the count stays 0 and an empty array is returned.
    /// </summary>
    public byte[] GetRecievedData(IAsyncResult ar)
    {
      int nBytesRec = 0;
      try
      {
        nBytesRec = m_sock.EndReceive(ar);
      }

      catch
      {
      }

      byte[] byReturn = new byte[nBytesRec];
      Array.Copy(m_byBuff, byReturn, nBytesRec);
      return byReturn;
    }
  }
}

/*
 * Runs a TCP listener that relays bytes between local socket clients and a device's
 * transparent-data channel. Start resolves the host's addresses, binds to loopback or to the first
 * IPv4 address, and begins an asynchronous accept. OnConnectRequest hands each accepted socket to
 * NewConnection and then re-arms the accept. Each chunk a client sends reaches OnRecievedData,
 * gets four fixed leading bytes, and is written to the device with the transparent-data-out
 * opcode. A zero-length read drops the client. Send works in the other direction and writes only
 * to the most recently connected client, while status text goes out through the print event, often
 * from I/O callback threads.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;


namespace Britetec.VidosLite.ConfigManager.Dialogs {
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

  /// <summary>
  /// Carried as AsyncState through BeginAccept so the callback can get back the listening socket; a
  /// new one is made for each accept.
  /// </summary>
  public class AsyncTransparentDataServerState
  {
    public TransparentDataServer Parent;
    public Socket Socket;

    public AsyncTransparentDataServerState(TransparentDataServer parent, Socket socket)
    {
      Parent = parent;
      Socket = socket;
    }
  }

  public class TransparentDataServer
	{

		/// <summary>
		/// Default only; the constructor always overwrites it with the caller's port.
		/// </summary>
		private int m_nPortListen = 50235;
    private bool m_listenOnLoopback = true;
		private Socket m_listener;
    private bool m_shutdown = false;
    /// <summary>
    /// SocketClient objects in connection order; NewConnection appends, a disconnect removes, and
    /// Send uses the last entry.
    /// </summary>
    ArrayList m_aryClients = new ArrayList();

    /// <summary>
    /// Opcode for every write from client to device in OnRecievedData.
    /// </summary>
    uint SendTransparentData = (uint)Britetec.RcpPlus.OpCode.Transparent_Data_vid_ascii_Out;

    Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice m_device;
    
    public delegate void PrintEvent(string msg);
    /// <summary>
    /// Raised both on the thread that calls Start and on socket callback threads, so handlers must
    /// marshal to the UI themselves.
    /// </summary>
    public event PrintEvent print;

		public TransparentDataServer(int port, bool listenOnLoopback, IDevice device)
		{
      m_nPortListen = port;
      m_listenOnLoopback = listenOnLoopback;
      m_device = device;
		}


		/// <summary>
		/// Returns without listening if the host lookup yields no addresses or Bind fails. The
		/// lookup also runs in loopback mode, so a failed lookup stops loopback listening too.
		/// </summary>
		public void Start()
		{						
			// Determine the connecting address
			IPAddress[] IPs = null;
      string hostName = "";


			try
			{
				hostName = Dns.GetHostName();
        IPHostEntry hp =  Dns.GetHostEntry(hostName);
        IPs = hp.AddressList;
			}

			catch(Exception e)
			{
				if (print != null) print(string.Format("Error trying to get local address {0} ", e.Message));
			}

			// Verify we got an IP address. Tell the user if we did
			if(IPs == null || IPs.Length < 1)
			{
        if (print != null) print("Unable to get local address");
				return;
			}

      // Prints the first resolved address whichever address is bound below.
      if (print != null) print(string.Format("Listening on : [{0}] {1}:{2}", hostName, IPs[0], m_nPortListen));


			// Create the listener socket in this machines IP address
			m_listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      try
      {
        if (m_listenOnLoopback)
        {
          m_listener.Bind(new IPEndPoint(IPAddress.Loopback, m_nPortListen));	// For use with localhost 127.0.0.1
        }
        else
        {
          // The first resolved IPv4 address is used, because the socket is IPv4. If there is none,
          // the first entry is used, Bind fails and the error is printed.
          IPAddress bindAddress = IPs[0];
          foreach (IPAddress ip in IPs)
          {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
              bindAddress = ip;
              break;
            }
          }
          m_listener.Bind(new IPEndPoint(bindAddress, m_nPortListen));
        }        
      }
      catch (System.Exception e)
      {
        if (print != null) print(string.Format("Error creating listener socket: {0} ", e.Message));
        return;
      }

      // Up to 10 pending connections may queue before they are accepted.
      m_listener.Listen(10);

      AsyncTransparentDataServerState state = new AsyncTransparentDataServerState(this, m_listener);
      // Only one accept is outstanding at a time; OnConnectRequest starts the next one.
      m_listener.BeginAccept(new AsyncCallback(this.OnConnectRequest), state);
      

    }

    /// <summary>
    /// The flag is set before Close so the accept callback that completes on close returns before
    /// EndAccept. Any exception, including a null listener when Start returned early, is swallowed.
    /// </summary>
    public void Shutdown()
    {
      try
      {
        m_shutdown = true;
        m_listener.Close();
      }

      catch
      {
      }
    }

    /// <summary>
    /// Writes synchronously to the last client that joined; other clients get nothing. Nothing is
    /// sent after Shutdown, before a successful socket creation, or with no clients.
    /// </summary>
    public void Send(byte[] val)
    {

      if (m_shutdown || m_listener == null)
      {
        return;
      }

      if (m_aryClients.Count == 0)
      {
        return;
      }

      SocketClient socketClient = (SocketClient)m_aryClients[m_aryClients.Count - 1];

      if (socketClient == null)
      {
        return;
      }

      socketClient.Sock.Send(val, val.Length, SocketFlags.None);
    }


		/// <summary>
		/// Completes one accept, registers the client, and starts the next accept on the same
		/// listener.
		/// </summary>
		public void OnConnectRequest(IAsyncResult ar)
    {

      // Closing the listener completes the pending accept; returning here avoids EndAccept on a
      // closed socket.
      if (m_shutdown)
      {
        return;
      }

      if (!(ar.AsyncState is AsyncTransparentDataServerState))
      {
        return;
      }

      AsyncTransparentDataServerState state = ar.AsyncState as AsyncTransparentDataServerState;
      NewConnection(state.Socket.EndAccept(ar));
      
      AsyncTransparentDataServerState state2 = new AsyncTransparentDataServerState(this, state.Socket);
      state.Socket.BeginAccept(new AsyncCallback(this.OnConnectRequest), state2);

    }

    /// <summary>
    /// The client is added to the list before its first receive is queued, so Send can reach it at
    /// once.
    /// </summary>
    public void NewConnection(Socket sockClient)
    {
      SocketClient socketClient = new SocketClient(sockClient);
      m_aryClients.Add(socketClient);
      if (print != null) print(string.Format("Client {0}, joined", socketClient.Sock.RemoteEndPoint));
      socketClient.SetupRecieveCallback(this);
    }

		/// <summary>
		/// Example: a client sends 41 42, so val has 2 bytes, buffer has 6 (00 00 00 01 41 42),
		/// "Client data: 41 42 " is printed, and buffer is written to the device with number
		/// 0x0001.
		/// </summary>
		public void OnRecievedData(IAsyncResult ar)
		{
      SocketClientAsyncState state = ar.AsyncState as SocketClientAsyncState;

      if (state == null ||
          state.SocketClient == null)
      {
        return;
      }

      // A failed EndReceive also gives a zero-length array, so a read error is handled below as a
      // disconnect.
      byte[] val = state.SocketClient.GetRecievedData(ar);

      if (val == null)
      {
        return;
      }

      // Buffer is four header bytes plus the payload; the payload goes in at offset 4.
      byte[] buffer = new byte[4 + val.Length];
      buffer[0] = 0x00;
      buffer[1] = 0x00;
      buffer[2] = 0x00;
      buffer[3] = 0x01;

      ConvertArray.Copy(ref buffer, 4, val.Length, val);

      string hex = "";	

      if (val.Length != 0)
      {
        for (int i = 0; i < val.Length; i++)
        {
            hex += string.Format("{0:X2} ", val[i]);
        }

        if (print != null) print("Client data: " + hex);

        if (m_device != null)
        {
          m_device.WriteDeviceValue((Britetec.RcpPlus.OpCode)SendTransparentData, 0x0001, buffer, new ValueOptions());
        }

      }

      // If the recieved data length is less than 1, then the client has disconnected
      if(val.Length < 1)
      {
        //Print message about client leaving
        if (print != null) print(string.Format("Client {0}, disconnected", state.SocketClient.Sock.RemoteEndPoint));

        // Close client's socket
        state.SocketClient.Sock.Close();
        // Remove the client from our array of clients
        m_aryClients.Remove(state.SocketClient);
        return;
      }

      // Queue receiving of data from the client again
      state.SocketClient.SetupRecieveCallback(this);
    }
  }
}

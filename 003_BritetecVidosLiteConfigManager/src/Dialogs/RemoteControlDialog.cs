/*
 * A small TCP console that connects to a user-entered address and port, sends typed commands and
 * shows every reply in a read-only log. Connect opens the socket and starts a background thread
 * running HandleComm, which reads from the shared stream and marshals text to the UI through
 * BeginInvoke. HandleStream carries out an RSA handshake: once the server's key arrives, Send
 * encrypts outgoing text and incoming data tagged with a marker is decrypted. Disconnect ends the
 * loop by clearing m_running and closing the stream, then resets all connection and key state.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Threading;

using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public partial class RemoteControlDialog : Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.IxdalinForm
    {
        #region Member
        private TcpClient m_client;
        private IPEndPoint m_serverEndPoint;
        /// <summary>
        /// Shared by the UI thread, which writes to it, and the receive thread, which reads from
        /// it; null means offline.
        /// </summary>
        private NetworkStream m_clientStream = null;
        /// <summary>
        /// Checked by the receive loop only between reads, so a blocked Read ends when Disconnect
        /// closes the stream and Read throws.
        /// </summary>
        private bool m_running = true;
        private Thread clientReceiveThread = null;

        /// <summary>
        /// Local key pair made after the server announces RSA 2048; it decrypts incoming tagged
        /// data.
        /// </summary>
        private RSAConnection m_localRSAConnection = null;
        /// <summary>
        /// Holds the server's public key; Send encrypts with it once m_encrypted is true.
        /// </summary>
        private RSAConnection m_remoteRSAConnection = null;
        private bool m_encrypted = false;
        #endregion

        public RemoteControlDialog()
        {
            InitializeComponent();
            this.BackColor = ColorScheme.DialogBackgroundColor;

            EnableControls();
        }

        #region Connection
        private void Connect()
        {
            try
            {
                m_client = new TcpClient();
                // IPAddress.Parse throws FormatException on text such as a host name, so only
                // literal addresses are accepted.
                m_serverEndPoint = new IPEndPoint(IPAddress.Parse(m_textBoxAddress.Text), (int)m_numericUpDownPort.Value);

                m_client.Connect(m_serverEndPoint);
                m_clientStream = m_client.GetStream();

                // Only this branch starts the receive thread and turns the Connect button into a
                // Disconnect button.
                if (m_client.Connected)
                {
                    // start receive thread
                    m_running = true;
                    clientReceiveThread = new Thread(new ParameterizedThreadStart(HandleComm));
                    clientReceiveThread.Start(null);

                    m_labelStatus.Text = "Connected";
                    m_buttonConnect.Text = "Disconnect";
                }
                else
                {
                    m_labelStatus.Text = "Connection failed";
                }
            }
            catch (System.ArgumentNullException ex)
            {
                m_labelStatus.Text = "ArgumentNullException: " + ex.Message;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                m_labelStatus.Text = "SocketException: " + ex.Message;
            }
            catch (System.FormatException ex)
            {
                m_labelStatus.Text = "FormatException: " + ex.Message;
            }

            // Runs whether or not the connection succeeded, so the controls always match the new
            // state.
            EnableControls();
        }

        private void Disconnect()
        {
            try
            {
                m_running = false;

                if (m_clientStream != null)
                    m_clientStream.Close();

                if (m_client != null)
                    m_client.Close();

                m_labelStatus.Text = "Offline";
            }
            catch (System.ArgumentNullException ex)
            {
                m_labelStatus.Text = "ArgumentNullException: " + ex.Message;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                m_labelStatus.Text = "SocketException: " + ex.Message;
            }

            // Reset after the try block so a failed Close still leaves the dialog in its offline
            // state.
            m_client = null;
            m_serverEndPoint = null;
            m_clientStream = null;

            m_localRSAConnection = null;
            m_remoteRSAConnection = null;
            m_encrypted = false;

            m_buttonConnect.Text = "Connect";

            EnableControls();
        }

        private void Send(string text)
        {
            // Sending while offline does nothing.
            if (m_clientStream == null)
            {
                return;
            }

            // ASCII encoding turns characters outside 7-bit ASCII into '?'.
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();

            byte[] dataToSend = null;

            if (m_encrypted && m_remoteRSAConnection != null)
            {
                // The marker stays plain ASCII so the server can tell ciphertext from plain text.
                byte[] msg_begin = asciiEncoding.GetBytes("#_CIPHER_DATA_#");
                byte[] msg_data = m_remoteRSAConnection.Encrypt(text);

                dataToSend = ConvertArray.Concat(new byte[][] { msg_begin, msg_data });
            }
            else
            {
                dataToSend = asciiEncoding.GetBytes(text);
            }


            try
            {
                m_clientStream.Write(dataToSend, 0, dataToSend.Length);
                m_clientStream.Flush();
            }
            catch (System.ArgumentNullException ex)
            {
                m_labelStatus.Text = "ArgumentNullException: " + ex.Message;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                m_labelStatus.Text = "SocketException: " + ex.Message;
            }
            catch(System.Exception ex)
            {
                m_labelStatus.Text = ex.Message;
            }
        }
        private void EnableControls()
        {            
            // The Connect button is never disabled here, because it also serves to disconnect.
            if (m_client == null || !m_client.Connected)
            {
                m_textBoxAddress.Enabled = true;
                m_numericUpDownPort.Enabled = true;
                m_buttonSend.Enabled = false;
            }
            else
            {
                m_textBoxAddress.Enabled = false;
                m_numericUpDownPort.Enabled = false;
                m_buttonSend.Enabled = true;
            }            
        }
        #endregion


        public void HandleComm(object client)
        {
            // Each Read result of up to 4096 bytes is treated as one whole message.
            byte[] bytesFromServer = new byte[1024*4];
            while (m_running)
            {
                int bytesRead = 0;

                try
                {
                    //blocks until the server sends a message
                    bytesRead = m_clientStream.Read(bytesFromServer, 0, (1024 *4));
                }
                catch
                {
                    //a socket error has occured
                    break;
                }

                if (bytesRead == 0)
                {
                    //the server has closed the connection
                    break;
                }

                //message has successfully been received
                ASCIIEncoding encoder = new ASCIIEncoding();
                string data = encoder.GetString(bytesFromServer, 0, bytesRead);
                // A false result means the text, possibly replaced by its decryption, should
                // appear in the log; key exchange replies return true and are hidden.
                if (!HandleStream(ref data, ref bytesFromServer, bytesRead))
                {
                    this.AppenServerResponseTextInvoke(data);
                }
                
            }
        }

        /// ************* Delegates ************* ///
        private delegate void AppenServerResponseTextDelegate(string msg);
        public void AppenServerResponseTextInvoke(string msg)
        {
            var d = new AppenServerResponseTextDelegate(AppenServerResponseText);
            // BeginInvoke runs the append on the UI thread without blocking this receive thread.
            BeginInvoke(d, msg);
        }
        private void AppenServerResponseText(string msg)
        {
            m_richTextBoxServerResponse.AppendText(msg + "\n");
        }


        private bool HandleStream(ref string data, ref byte[] rawData, int bytesRead)
        {
            // The server asks for encryption: a fresh key pair is made and its public key is sent.
            // At that point m_encrypted is still false, so the key goes out as plain ASCII. The
            // announcement itself still falls through to the log.
            if (data.Contains("#_CIPHER_RSA_2048_#"))
            {                
                m_localRSAConnection = new RSAConnection(2048);
                Send("#_CIPHER_KEY_#" + m_localRSAConnection.PublicKey);
            }
            else if (data.Contains("#_CIPHER_KEY_#"))
            {
                m_remoteRSAConnection = new RSAConnection(2048);
                // Substring(14) drops the 14-character "#_CIPHER_KEY_#" marker and keeps only the
                // key text.
                m_remoteRSAConnection.SetRemoteRSACryptoServiceProvider(data.Substring(14));

                m_encrypted = true;

                return true;
            }
            else
            {
                if (data.StartsWith("#_CIPHER_DATA_#"))
                {
                    if (m_localRSAConnection != null)
                    {
                        // "#_CIPHER_DATA_#" is 15 characters, so a 271-byte read passes offset 15
                        // and count 256, the ciphertext after the marker. Without a local key pair
                        // the marker text is logged unchanged.
                        data = m_localRSAConnection.Decrypt(ConvertArray.GetSub(rawData, 15, bytesRead - 15));
                    }
                }
            }

            return false;
        }

        private void RemoteControlDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Releases the socket and stops the receive loop so no thread keeps reading after the
            // form is gone.
            Disconnect();
        }

        private void m_buttonConnect_Click(object sender, EventArgs e)
        {                        
            // The same button connects or disconnects depending on the live socket state; the log
            // is cleared before each new connection.
            if (m_client == null || !m_client.Connected)
            {
                m_richTextBoxServerResponse.Clear();
                Connect();
            }
            else
            {
                Disconnect();
                m_richTextBoxServerResponse.AppendText("Disconnected\n");
            }
        }

        private void m_buttonSend_Click(object sender, EventArgs e)
        {
            Send(m_textBoxCmd.Text);
        }

        private void m_buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void m_buttonClear_Click(object sender, EventArgs e)
        {
            m_richTextBoxServerResponse.Clear();
        }
    }
}

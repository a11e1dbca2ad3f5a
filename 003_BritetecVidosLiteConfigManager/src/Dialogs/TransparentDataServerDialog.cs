/*
 * Hosts a TransparentDataServer and logs traffic both ways in a read-only text box. Setting Device
 * subscribes to the transparent-data opcode and hooks the device's message event, and closing the
 * form undoes both and shuts the server down. The start/stop button creates the server from the
 * chosen port and loopback setting and locks those controls while it runs. Server status text and
 * device messages arrive on other threads and are posted to the UI thread with BeginInvoke.
 * Incoming device data is hex-logged and passed to the server's Send.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net.Sockets;
using Britetec.RcpPlus;


namespace Britetec.VidosLite.ConfigManager.Dialogs {
using Design.IxdalinStyle2018;
using Label = System.Windows.Forms.Label;
using LayoutManagement;
using Icons;
using Resources.Devices;
	/// <summary>
	/// Summary description for TransparentDataServerDialog.
	/// </summary>
	public class TransparentDataServerDialog : System.Windows.Forms.Form, IMessageConsumer
	{
    Label m_labelPort;
    NumericUpDown m_numericUpDownPort;
    Button m_buttonStartStopServer;
    RichTextBox m_richTextBox;
    Button m_buttonClear;
    GroupBox m_groupBoxListenOnAddress;
    RadioButton m_radioButtonLoopback;
    RadioButton m_radioButtonLocalAddress;
    private System.ComponentModel.Container components;

    IDevice m_device;
    /// <summary>
    /// The server gets m_device when it is created, so the device should be set before starting; a
    /// later change does not reach a running server.
    /// </summary>
    public IDevice Device
    {
      set
      {
        m_device = value;

        if (m_device != null &&
            m_device.RcppDeviceClass != null)
        {
          m_device.SubscribeMessage(this, m_subscribedOpcodes, DeviceManager.SynchronizingObject);
          m_device.RcppDeviceClass.rcpPlusMessageReceived += this.MessageReceived;
        }
      }

    }
    TransparentDataServer m_server = null;			

    uint SendTransparentData = (uint)Britetec.RcpPlus.OpCode.Transparent_Data_vid_ascii_Out;
    /// <summary>
    /// Holds one opcode, set in the constructor; the same array is passed to subscribe and
    /// unsubscribe.
    /// </summary>
    Britetec.RcpPlus.OpCode[] m_subscribedOpcodes = new Britetec.RcpPlus.OpCode[1];
		public TransparentDataServerDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
      BackColor = ColorScheme.DialogBackgroundColor;
      Icon = IconManager.CmIcon;
      m_subscribedOpcodes[0] = (OpCode)SendTransparentData;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TransparentDataServerDialog));
      this.m_labelPort = new System.Windows.Forms.Label();
      this.m_numericUpDownPort = new System.Windows.Forms.NumericUpDown();
      this.m_buttonStartStopServer = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
      this.m_richTextBox = new System.Windows.Forms.RichTextBox();
      this.m_buttonClear = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
      this.m_groupBoxListenOnAddress = new System.Windows.Forms.GroupBox();
      this.m_radioButtonLocalAddress = new System.Windows.Forms.RadioButton();
      this.m_radioButtonLoopback = new System.Windows.Forms.RadioButton();
      ((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownPort)).BeginInit();
      this.m_groupBoxListenOnAddress.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_labelPort
      // 
      this.m_labelPort.Location = new System.Drawing.Point(8, 24);
      this.m_labelPort.Name = "m_labelPort";
      this.m_labelPort.Size = new System.Drawing.Size(56, 23);
      this.m_labelPort.TabIndex = 0;
      this.m_labelPort.Text = "Port:";
      // 
      // m_numericUpDownPort
      // 
      this.m_numericUpDownPort.Location = new System.Drawing.Point(72, 24);
      this.m_numericUpDownPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
      this.m_numericUpDownPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.m_numericUpDownPort.Name = "m_numericUpDownPort";
      this.m_numericUpDownPort.Size = new System.Drawing.Size(88, 20);
      this.m_numericUpDownPort.TabIndex = 1;
      this.m_numericUpDownPort.Value = new decimal(new int[] {
            50235,
            0,
            0,
            0});
      // 
      // m_buttonStartStopServer
      // 
      this.m_buttonStartStopServer.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.m_buttonStartStopServer.Location = new System.Drawing.Point(360, 24);
      this.m_buttonStartStopServer.Name = "m_buttonStartStopServer";
      this.m_buttonStartStopServer.Size = new System.Drawing.Size(88, 23);
      this.m_buttonStartStopServer.TabIndex = 2;
      this.m_buttonStartStopServer.Text = "Start server";
      this.m_buttonStartStopServer.Click += new System.EventHandler(this.m_buttonStartStopServer_Click);
      // 
      // m_richTextBox
      // 
      this.m_richTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_richTextBox.BackColor = System.Drawing.Color.White;
      this.m_richTextBox.DetectUrls = false;
      this.m_richTextBox.HideSelection = false;
      this.m_richTextBox.Location = new System.Drawing.Point(8, 80);
      this.m_richTextBox.Name = "m_richTextBox";
      this.m_richTextBox.ReadOnly = true;
      this.m_richTextBox.Size = new System.Drawing.Size(816, 272);
      this.m_richTextBox.TabIndex = 3;
      this.m_richTextBox.Text = "";
      // 
      // m_buttonClear
      // 
      this.m_buttonClear.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.m_buttonClear.Location = new System.Drawing.Point(456, 24);
      this.m_buttonClear.Name = "m_buttonClear";
      this.m_buttonClear.Size = new System.Drawing.Size(75, 23);
      this.m_buttonClear.TabIndex = 4;
      this.m_buttonClear.Text = "Clear";
      this.m_buttonClear.Click += new System.EventHandler(this.m_buttonClear_Click);
      // 
      // m_groupBoxListenOnAddress
      // 
      this.m_groupBoxListenOnAddress.Controls.Add(this.m_radioButtonLocalAddress);
      this.m_groupBoxListenOnAddress.Controls.Add(this.m_radioButtonLoopback);
      this.m_groupBoxListenOnAddress.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.m_groupBoxListenOnAddress.Location = new System.Drawing.Point(168, 16);
      this.m_groupBoxListenOnAddress.Name = "m_groupBoxListenOnAddress";
      this.m_groupBoxListenOnAddress.Size = new System.Drawing.Size(184, 56);
      this.m_groupBoxListenOnAddress.TabIndex = 5;
      this.m_groupBoxListenOnAddress.TabStop = false;
      this.m_groupBoxListenOnAddress.Text = "Listen on address:";
      // 
      // m_radioButtonLocalAddress
      // 
      this.m_radioButtonLocalAddress.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.m_radioButtonLocalAddress.Location = new System.Drawing.Point(112, 24);
      this.m_radioButtonLocalAddress.Name = "m_radioButtonLocalAddress";
      this.m_radioButtonLocalAddress.Size = new System.Drawing.Size(64, 24);
      this.m_radioButtonLocalAddress.TabIndex = 1;
      this.m_radioButtonLocalAddress.Text = "Local";
      // 
      // m_radioButtonLoopback
      // 
      this.m_radioButtonLoopback.Checked = true;
      this.m_radioButtonLoopback.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.m_radioButtonLoopback.Location = new System.Drawing.Point(16, 24);
      this.m_radioButtonLoopback.Name = "m_radioButtonLoopback";
      this.m_radioButtonLoopback.Size = new System.Drawing.Size(80, 24);
      this.m_radioButtonLoopback.TabIndex = 0;
      this.m_radioButtonLoopback.TabStop = true;
      this.m_radioButtonLoopback.Text = "Loopback";
      // 
      // TransparentDataServerDialog
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(832, 358);
      this.Controls.Add(this.m_groupBoxListenOnAddress);
      this.Controls.Add(this.m_buttonClear);
      this.Controls.Add(this.m_richTextBox);
      this.Controls.Add(this.m_buttonStartStopServer);
      this.Controls.Add(this.m_numericUpDownPort);
      this.Controls.Add(this.m_labelPort);
      this.Name = "TransparentDataServerDialog";
      this.Text = "Transparent data server";
      this.Closing += new System.ComponentModel.CancelEventHandler(this.TransparentDataServerDialog_Closing);
      ((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownPort)).EndInit();
      this.m_groupBoxListenOnAddress.ResumeLayout(false);
      this.ResumeLayout(false);

    }
		#endregion

    #region Event handler
    /// <summary>
    /// Stops the server first so no more device writes come from client data, then detaches from
    /// the device.
    /// </summary>
    void TransparentDataServerDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (m_server != null)
      {
        m_server.Shutdown();
        m_server = null;
      }

      if (m_device != null &&
          m_device.RcppDeviceClass != null)
      {
        m_device.RcppDeviceClass.rcpPlusMessageReceived -= this.MessageReceived;
        m_device.UnSubscribeMessage(this, m_subscribedOpcodes);
      }

    }

    void m_buttonStartStopServer_Click(object sender, System.EventArgs e)
    {
      if (m_server == null)
      {
        // The NumericUpDown limits the port to 1..65535, so the cast to int cannot overflow.
        m_server = new TransparentDataServer((int)m_numericUpDownPort.Value, m_radioButtonLoopback.Checked, m_device);
        m_server.print += new TransparentDataServer.PrintEvent(ServerMessageInvoke);
        // The controls switch to the running state even if Start printed an error and returned;
        // Stop still works because Shutdown catches exceptions.
        m_server.Start();
        m_buttonStartStopServer.Text = "Stop server";
        m_numericUpDownPort.Enabled = false;
        m_groupBoxListenOnAddress.Enabled = false;
      }

      else
      {
        m_server.Shutdown();
        // A new delegate instance removes the handler because delegates compare equal by target
        // and method.
        m_server.print -= new TransparentDataServer.PrintEvent(ServerMessageInvoke);
        m_server = null;

        m_buttonStartStopServer.Text = "Start server";
        m_numericUpDownPort.Enabled = true;
        m_groupBoxListenOnAddress.Enabled = true;
      }

    }

    void m_buttonClear_Click(object sender, System.EventArgs e)
    {
      m_richTextBox.Clear();
    }


    private delegate void ServerMessageDelegate(string msg);
    /// <summary>
    /// BeginInvoke returns at once, so socket callback threads never wait on the UI thread.
    /// </summary>
    void ServerMessageInvoke(string msg)
    {
      ServerMessageDelegate serverMessageDelegate = new ServerMessageDelegate(ServerMessage);
      this.BeginInvoke(serverMessageDelegate, new object[] { msg });
    }

    public void ServerMessage(string msg)
    {
      m_richTextBox.AppendText("\n" + msg);
    }

    private delegate void RcpPlusMessageReceivedDelegate(IDevice device, OpCode opCode, ushort num, object val);

    /// <summary>
    /// Called on the device's thread; the real work is posted to the UI thread.
    /// </summary>
    public void MessageReceived(IDevice device, OpCode opCode, ushort num, object val)
    {
      RcpPlusMessageReceivedDelegate rcpPlusMessageReceivedDelegate = new RcpPlusMessageReceivedDelegate(RcpPlusMessageReceived);
      this.BeginInvoke(rcpPlusMessageReceivedDelegate, new object[] { device, opCode, num, val });
    }

    /// <summary>
    /// Message received
    /// </summary>		
    public void RcpPlusMessageReceived(IDevice device, OpCode opCode, ushort num, object val)
    {
      // Only incoming transparent data is handled; every other opcode is ignored.
      if (opCode != OpCode.Transparent_Data_vid_ascii_In)
      {
        return;
      }

      if (val == null)
      {
        return;
      }

      // The value is expected to be a byte array for this opcode.
      byte[] bytes = (byte[])val;

      if (bytes == null || bytes.Length == 0)
      {
        return;
      }

      string hex = "";	
            
      for (int i = 0; i < bytes.Length; i++)
      {
        hex += string.Format("{0:X2} ", bytes[i]);
      }

      // Example: bytes 0D 0A are logged as "Device data: 0D 0A ".
      m_richTextBox.AppendText("\nDevice data: " + hex);

      if (m_server != null)
      {
        // Goes only to the most recently connected client.
        m_server.Send(bytes);
      }

    }

    #endregion

	}

}

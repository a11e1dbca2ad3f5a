/*
 * Base for per-device iSCSI configurators. RequestSize and DoSetup each build a reader through the
 * subclass factory, wire its events and run it on a new thread. m_requestStarted holds the IP of a
 * request in flight, so a second request for that address is refused until the reader reports
 * Finished or Error. m_reader_StatusChanged then clears that entry and ORs the reader's request
 * type into m_requestFinished. Once isSetupFinished accepts the mask, it raises StatusChanged and
 * marks the output window finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Components.NetApp;
using Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration;
using Britetec.VidosLite.ConfigManager.Resources.Devices;


namespace Ixdalin.StoreManagerUI
{
	public abstract class IIscsiConfig
	{
		protected ISCSIDeviceType m_deviceType;
		/// <summary>
		/// IPs with a request in flight on this instance; an entry is added when a reader starts
		/// and removed on Finished or Error.
		/// </summary>
		protected ArrayList m_requestStarted = new ArrayList();
		protected StorageResourceBaseConfigOutput m_outputWindow;

		protected Thread m_readThread;
		public event DataChangedHandler DataChanged;
		public event StatusMessageHandler StatusChanged;
		protected BaseReader m_reader;
		protected string m_ip = "";
		protected string m_user = "";
		protected bool m_connectSuccess;
		protected System.Security.SecureString m_pwd = new System.Security.SecureString();
		/// <summary>
		/// Bit mask of the finished request types, reset to 0 whenever a new request starts.
		/// </summary>
		protected uint m_requestFinished;

		public abstract void SetChapPassword(System.Security.SecureString password);
		protected abstract CapacityReader createCapacityReader(StorageValidation validator);
		protected abstract SetupReader createSetupReader(int lunCountOrSize, StorageResourceBaseConfigOutput outputWindow, short raidType, int targetSpareDisks, StorageValidation validator);

		public abstract void Reset();
		public abstract void StopThread();

		public abstract void AddSteps(StorageResourceBaseConfigOutput output);

		/// <summary>
		/// Hidden so that every instance gets a user and a password.
		/// </summary>
		private IIscsiConfig()
		{
		}

		public IIscsiConfig(string user, System.Security.SecureString password)
		{
			m_user = user;
			m_pwd = password;
		}

		public string IP
		{
			get { return m_ip; }
			set { m_ip = value; }
		}

		public virtual string User
		{
			get { return m_user; }
			set { m_user = value; }
		}

		public virtual System.Security.SecureString Password
		{
			get { return m_pwd; }
			set { m_pwd = value; }
		}

		public bool ConnectSuccess
		{
			get { return m_connectSuccess; }
		}

		public ISCSIDeviceType DeviceType
		{
			get { return m_deviceType; }
			set { m_deviceType = value; }
		}

		/// <summary>
		/// Returns false and does nothing while a request for m_ip is running; otherwise starts the
		/// capacity reader and returns true.
		/// </summary>
		public bool RequestSize(StorageValidation validator)
		{
			bool rval = false;
			if (!m_requestStarted.Contains(m_ip))
			{
				m_requestStarted.Add(m_ip);
				rval = true;
				m_requestFinished = 0;
				m_reader = createCapacityReader(validator);
				m_reader.DataChanged += new DataChangedHandler(m_reader_DataChanged);
				m_reader.StatusChanged += m_reader_StatusChanged;
				// Removing before adding keeps repeated requests from stacking duplicate layout
				// handlers; the layout's StatusChanged handler is only removed, never added here.
				StatusChanged -= validator.Layout.IIscsiConfig_StatusChanged;
				DataChanged -= validator.Layout.IIscsiConfig_DataChanged;
				DataChanged += validator.Layout.IIscsiConfig_DataChanged;
				m_readThread = new Thread(new ThreadStart(m_reader.Run));
				m_readThread.Start();
				// The hook runs after the thread starts, so the reader may already be working.
				afterCapacityReaderCreation();
			}

			return rval;
		}

		public bool DoSetup(int lunCountOrSize, StorageResourceBaseConfigOutput outputWindow, short raidType, int targetSpareDisks, StorageValidation validator)
		{
			bool rval = false;
			if (!m_requestStarted.Contains(m_ip))
			{
				m_outputWindow = outputWindow;
				m_requestStarted.Add(m_ip);
				rval = true;
				m_requestFinished = 0;
				// Wires the window's abort button to stop the reader; m_reader_StatusChanged
				// removes this handler again when the reader ends.
				m_outputWindow.AbortSetup += new StorageResourceBaseConfigOutput.AbortSetupEvent(m_outputWindow_AbortSetup);
				m_outputWindow.IP = m_ip;
				m_reader = createSetupReader(lunCountOrSize, outputWindow, raidType, targetSpareDisks, validator);
				m_reader.DataChanged += new DataChangedHandler(m_reader_DataChanged_Setup);
				m_reader.StatusChanged += m_reader_StatusChanged;
				m_readThread = new Thread(new ThreadStart(m_reader.Run));
				m_readThread.Start();
				afterSetupReaderCreation();
			}

			return rval;
		}

		protected void m_reader_StatusChanged(object sender, StatusType status)
		{
			if (status == StatusType.Finished || status == StatusType.Error)
			{
				if (m_requestStarted.Contains(m_ip))
				{
					m_requestStarted.Remove(m_ip);
				}
				// Assumes the sender is a BaseReader. With the default check, a mask of exactly 2
				// counts as finished.
				m_requestFinished |= (uint)(sender as BaseReader).RequestType;
				bool SetupFinished = isSetupFinished(m_requestFinished);
				if (SetupFinished && StatusChanged != null)
				{
					StatusChanged(this, status);
				}
				// Exceptions from removing the abort handler are ignored so the finished status is
				// still set.
				try
				{
					if (null != m_outputWindow)
					{
						m_outputWindow.AbortSetup -= new StorageResourceBaseConfigOutput.AbortSetupEvent(m_outputWindow_AbortSetup);
					}
				}
				catch (Exception)
				{ 
				}
				if (SetupFinished && m_outputWindow != null)
				{
					m_outputWindow.SetStatus(StatusType.Finished);
				}
			}
		}

		protected void m_outputWindow_AbortSetup()
		{
			if (null != m_reader)
			{
				m_reader.Stop();
			}
			if (m_outputWindow != null)
			{
				m_outputWindow.AbortSetup -= new StorageResourceBaseConfigOutput.AbortSetupEvent(m_outputWindow_AbortSetup);
			}
		}

		protected void displayStepStatus(int wStep, StorageResourceBaseConfigOutput.Status Status)
		{
			if (m_outputWindow != null)
			{
				m_outputWindow.SetProgressInfo(wStep, (int)Status);
			}
		}

		protected virtual void afterCapacityReaderCreation()
		{
		}

		protected virtual void afterSetupReaderCreation()
		{
		}

		/// <summary>
		/// One-shot: after forwarding the first result it unsubscribes, so later changes from the
		/// same reader are not passed on.
		/// </summary>
		protected virtual void m_reader_DataChanged(object sender, ValueType type, object dataSet)
		{
			if (null != DataChanged)
			{
				DataChanged(this, type, dataSet);
			}
			m_reader.DataChanged -= m_reader_DataChanged;
		}

		protected virtual void m_reader_DataChanged_Setup(object sender, ValueType type, object dataSet)
		{
			m_reader.DataChanged -= m_reader_DataChanged_Setup;
		}

		/// <summary>
		/// The mask must equal 2 exactly: 2 gives true, while 3 or 0 gives false.
		/// </summary>
		protected virtual bool isSetupFinished(uint type)
		{
			return type == 2;
		}
	}
}

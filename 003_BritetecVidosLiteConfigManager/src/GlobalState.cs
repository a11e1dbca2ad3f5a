/*
 * Holds one lazily created GlobalState shared across the config manager, carrying references to
 * the main view, its config and window, read-only and VRM flags, shutdown wait handles and a
 * MessageFilter. Shutdown is announced through ShutdownEvent, and Dispose releases the filter the
 * constructor created.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager
{

	public class GlobalState : IDisposable
	{
        public const long tickMS = 10000;
        public const long TimeToLiveMs = 5100; //5 sec
        /// <summary>
        /// Multiplies the millisecond value by tickMS: 5100 × 10000 = 51,000,000, which is 5.1 s in
        /// 100 ns .NET ticks.
        /// </summary>
        public const long TimeToLive = TimeToLiveMs* tickMS;    

        public IMainViewResource MainViewResource;
        public MainViewConfig MainViewConfig;
        public ConfigManagerMainWindow MainWindow;
        public bool SystemDatabaseReadOnly;
        public bool IsShutdown = false;
        public bool InvokePossibile
        {
            get
            {
                return true;
            }
        }



		static GlobalState s_instance = null;
        public List<ManualResetEvent> ShutdownDoneResetEvents = new List<ManualResetEvent>();
        public bool RunningOnVRM = false;
        public string RunningOnVRMServerAddress = "";
        public MessageFilter MessageFilter;


 

        /// <summary>
        /// The constructor is private, so in this class the instance is only created here, on first
        /// access, and every later call returns that same object.
        /// </summary>
        public static GlobalState Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new GlobalState();
				}
	
				return s_instance;
			}
		}

        public event EventHandler ShutdownEvent;


        /// <summary>
        /// Raises ShutdownEvent only when a handler is subscribed; with none, the call does
        /// nothing.
        /// </summary>
        public void SendShutdownEvent(object sender, EventArgs args)
        {
            if (this.ShutdownEvent != null)
            { 
                ShutdownEvent(sender, args);
            }
            
        }


        private GlobalState()
        {
            MessageFilter = new MessageFilter();
        }
        public static string ServiceName = "ConfigService";
        /// <summary>
        /// Nulls MessageFilter after disposing it, so a second Dispose call skips the release.
        /// </summary>
        public void Dispose()
        {
            if (this.MessageFilter != null)
            {
                this.MessageFilter.Dispose();
                this.MessageFilter = null;
            }
        }
    }
}

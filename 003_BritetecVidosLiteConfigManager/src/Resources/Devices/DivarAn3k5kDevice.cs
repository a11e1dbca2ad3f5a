/*
 * Drives one networked recorder over its HTTP CGI interface. Commands are sent as relative
 * /cgi-bin/ paths through HttpDownloadStringAsync, and every answer returns through
 * SendValueResponse, which uses the request tag to route it. Initial values are fetched one at a
 * time from a per-protocol queue. Each answer is parsed into a cache keyed by CGI action, applied
 * by ProcessInitialValues, and then triggers the next request; once the queue is empty,
 * capabilities and cameras are rebuilt. Reachability is tracked by a ping timer whose tagged
 * software-version read bypasses the cache. Firmware upload runs through an RPC client whose
 * status callbacks are marshalled to DeviceManager.SynchronizingObject and, after success, restart
 * the ping loop to detect the rebooted device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class DivarAN3k5kDevice : Device
    {
        /// <summary>
        /// Relative CGI paths that are appended to /cgi-bin/. The same strings also serve as
        /// request tags and as case labels in ProcessInitialValues, so an answer reaches its parser
        /// only when its tag equals one of these exactly.
        /// </summary>
        public class CMD
        {
            public const string GetProductDefinition = "magicBox.cgi?action=getProductDefinition";
            public const string GetConfigChannelTitle = "configManager.cgi?action=getConfig&name=ChannelTitle";
            public const string GetFirmwareVersion = "magicBox.cgi?action=getFirmwareVersion";
            public const string GetMachineName = "magicBox.cgi?action=getMachineName";
            public const string GetConfigNetwork = "configManager.cgi?action=getConfig&name=Network";
            public const string GetDeviceClass = "magicBox.cgi?action=getDeviceClass";
            public const string GetSoftwareVersion = "magicBox.cgi?action=getSoftwareVersion";
            public const string GetConfigDeviceCapsMaxRemoteInputChannels = "configManager.cgi?action=getConfig&name=DeviceCaps.MaxRemoteInputChannels";
            public const string GetConfigDeviceCapsAlarmInputChannels = "configManager.cgi?action=getConfig&name=DeviceCaps.AlarmInputChannels";
            public const string GetConfigDeviceCapsAlarmOutputChannels = "configManager.cgi?action=getConfig&name=DeviceCaps.AlarmOutputChannels";
            public const string GetConfigDeviceCapsAudioInputChannels = "configManager.cgi?action=getConfig&name=DeviceCaps.AudioInputChannels";
            public const string Reboot = "magicBox.cgi?action=reboot";
        }

        /// <summary>
        /// Maps each supported recorder type to the class string the device reports for
        /// getDeviceClass. GetHwSwKey returns it, and InitVariables inverts it into
        /// m_deviceTypeByInternalType.
        /// </summary>
        private static Dictionary<DeviceType, string> m_internalTypeByDeviceType = new() {
            { DeviceType.DVR_3000 , "DVR-3000" },
            { DeviceType.DVR_5000 , "DVR-5000" },
            { DeviceType.DDH_3000 , "DDH3000" },
            { DeviceType.DRH_5000 , "DRH5000" },
            { DeviceType.DDN_2000 , "DDN2000" },
            { DeviceType.DDN_3000 , "DDN3000" },
            { DeviceType.DRN_5000 , "DRN5000" }
        };

        /// <summary>
        /// Reverse of m_internalTypeByDeviceType, filled lazily by InitVariables; an empty
        /// dictionary means it has not been built yet.
        /// </summary>
        private static Dictionary<string, DeviceType> m_deviceTypeByInternalType = new();

        /// <summary>
        /// Counts and channel titles collected during one initial-value run. It is replaced at the
        /// start of every run and by ResetHardware, so counts from an earlier run never mix in.
        /// </summary>
        private DivarAN3k5kDevice.InitialValuesContainer m_initialValuesContainer;
        /// <summary>
        /// Set while an initial-value run is in flight so that LoadInitialValues ignores re-entry.
        /// It is cleared only when the run completes or an initial value fails.
        /// </summary>
        private volatile bool m_loadInitialValuesRunning = false;
        /// <summary>
        /// Queue of CMD paths still to fetch. Index 0 is the request in flight, and
        /// SendValueResponse removes each path when its answer arrives.
        /// </summary>
        private List<string> m_initialValuesToLoad = new();            
        private string m_swVersion = "";
        /// <summary>
        /// Software version as a number, built from its digits with the dots removed.
        /// StartFirmwareUpload compares it to pick the upload service.
        /// </summary>
        private uint m_swVersionInt = 0;
        /// <summary>
        /// Retry timer for reachability checks. Each tick disables it and sends one ping, and only
        /// a failed ping enables it again.
        /// </summary>
        private System.Timers.Timer m_pingTimer;
        /// <summary>
        /// Armed by NotifyDeviceIsOnline. The first successful ping consumes it and reloads initial
        /// values if m_reloadInitialValues is also set.
        /// </summary>
        private bool m_reloadWhenOnline = false;
        /// <summary>
        /// Tag that marks ping requests so SendValueResponse hands their answers to PingResponse
        /// instead of the value cache.
        /// </summary>
        private const string PingTag = "__PING__";
        /// <summary>
        /// One-shot delay timer created after a finished firmware upload; it delays pinging while
        /// the device reboots.
        /// </summary>
        private System.Timers.Timer m_startPingTimer;
        private Britetec.VidosLite.ConfigManager.Resources.Devices.DahuaRpc2 m_dahuaRpcClient;
        /// <summary>
        /// Cache of parsed CGI answers keyed by action name, so all getConfig answers, whatever
        /// their name= part, merge into one key/value set.
        /// </summary>
        private DivarAN3k5kDevice.CgiValueCollection m_values = new DivarAN3k5kDevice.CgiValueCollection();
        /// <summary>
        /// Set when an upload finishes so that the next successful ping reports the upload as
        /// completed, exactly once.
        /// </summary>
        private bool m_sendFUEventIfOnline = false;
        private string m_firmwareUploadFile = "";
        private Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn m_fuState = Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn.NotStarted;


        /// <summary>
        /// Requests for the older command set. A new list is built on every get, so edits to the
        /// queue never alter it.
        /// </summary>
        private List<string> InitValuesV1
        {
            get{ return new(){
                  CMD.GetFirmwareVersion
                , CMD.GetMachineName
                , CMD.GetProductDefinition
                , CMD.GetConfigChannelTitle
            };}
        }

        /// <summary>
        /// Requests for the newer command set. When a request from this list that is not also in
        /// InitValuesV1 fails, SendValueResponse falls back to InitValuesV1.
        /// </summary>
        private List<string> InitValuesV2
        {
            get{ return new(){
                  CMD.GetDeviceClass
                , CMD.GetSoftwareVersion
                , CMD.GetMachineName
                , CMD.GetConfigDeviceCapsMaxRemoteInputChannels
                , CMD.GetConfigDeviceCapsAlarmInputChannels
                , CMD.GetConfigDeviceCapsAlarmOutputChannels
                , CMD.GetConfigDeviceCapsAudioInputChannels
                , CMD.GetConfigChannelTitle
            };}
        }

        public override Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType DeviceClassType
        {
            get { return Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType.DivarAN3k5k; }
        }

        public override ConfigManager.RcppTools.ConfCapabilityList DeviceCapability
        {
            // Built lazily from the device itself, and only once it has at least one camera; until
            // then the getter returns m_deviceCapability as it is, which may be null.
            get {
                if( m_deviceCapability == null && this.Camera.Count()>0 )
                {
                    m_deviceCapability = new Britetec.VidosLite.ConfigManager.RcppTools.ConfCapabilityList(this);
                }
                return m_deviceCapability;
            }
        }

        public override string SWVersion
        {
            get { return m_swVersion; }
            set{
                // Raises the property-changed event only on an actual change.
                if( m_swVersion != value)
                {
                    m_swVersion = value;
                    SendPropertyChangedEvent(ConfigManager.DBControls.DBProperty.SWVersion);
                }
            }
        }

        public override uint SWVersionInt
        {
            get{
                // Set only by ParseVersion, at the same time as SWVersion.
                return m_swVersionInt;
            }
        }  

        protected static string tr( string text )
        {
            return Britetec.Translator.Translate("DivarAN3k5kDevice", text);
        }

        //-----------------------------------------------------------------

        public DivarAN3k5kDevice(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType type, string name, Britetec.VidosLite.ConfigManager.RcppTools.Url url):
            base( type, name, url )
        {
            IconSet = IconIndexSet.Divar;
            // Makes sure the reverse type map exists before any getDeviceClass answer is looked up
            // in it.
            InitVariables();

            // Lets ValidateTLSCert override the outcome of HTTPS certificate checks for this
            // device.
            this.CustomHttpCertificateValidator = ValidateTLSCert;
        }

        public override void Dispose()
        {
            // Base disposal runs first. Then cached answers are dropped, both timers are stopped
            // and released, and the RPC client is disposed; each is nulled, so a second call skips
            // the local cleanup.
            base.Dispose();
            m_values.Items.Clear();
            if( m_pingTimer != null)
            {
                m_pingTimer.Stop();
                m_pingTimer.Dispose();
                m_pingTimer = null;
            }
            if( m_startPingTimer != null )
            {
                m_startPingTimer.Stop();
                m_startPingTimer.Dispose();
                m_startPingTimer = null;
            }
            this.DisposemDahuaRpcClient();
        }

        private void DisposemDahuaRpcClient()
        {
            // Disposes and forgets the firmware upload client; does nothing when there is none.
            if( m_dahuaRpcClient != null)
            {
                m_dahuaRpcClient.Dispose();
                m_dahuaRpcClient = null;
            }
        }

        //------------------------------------------------------------------

        private Britetec.VidosLite.ConfigManager.Utility.CMSecurity.HttpCertificateVaidationResult ValidateTLSCert( string url, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, IEnumerable<System.Security.Cryptography.X509Certificates.X509Certificate2> chain , System.Net.Security.SslPolicyErrors err )
        {
            // Applied=false is returned for every certificate the rule below does not match, which
            // leaves the decision to the caller.
            var result = new Britetec.VidosLite.ConfigManager.Utility.CMSecurity.HttpCertificateVaidationResult(){ Applied=false };

            // The override applies only when the policy errors are exactly name mismatch plus
            // chain errors, with no other flag, and the issuer equals the fixed distinguished
            // name. A null certificate or any other error combination falls through.
            if( cert != null
                && err == (System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch|System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)
                && cert.Issuer == "CN=Product Root, OU=ST-VS, O=Ixdalin Security Systems B.V., L=Eindhoven, S=The Netherlands, C=NL"
            )
            {
                // A match is reported as encrypted, free of policy errors and trusted.
                result.Applied = true;
                result.SslPolicyErrors = System.Net.Security.SslPolicyErrors.None;
                result.Error = null;
                result.Encryption = Britetec.VidosLite.ConfigManager.Utility.CMSecurity.ConnectionReqStatus.Success;
                result.TrustLevel = Britetec.VidosLite.ConfigManager.Utility.CMSecurity.TrustLevel.Trusted;
            }

            return result;
        }

        private static void InitVariables()
        {
            // The count check runs outside the lock, so two threads may both enter. The
            // ContainsKey guard keeps the second pass from throwing on duplicate keys.
            if( m_deviceTypeByInternalType.Count == 0)
            {
                lock(m_deviceTypeByInternalType)
                {
                    foreach( var kv in m_internalTypeByDeviceType)
                    {
                        if( !m_deviceTypeByInternalType.ContainsKey(kv.Value))
                        {
                            m_deviceTypeByInternalType.Add( kv.Value, kv.Key);
                        }
                    }
                }
            }
        }

        public override string GetHwSwKey()
        {
            string keyName = "";
            // For example, DDN_3000 gives DDN3000; a type missing from the map gives an empty
            // string.
            if( m_internalTypeByDeviceType.TryGetValue( this.Type, out keyName))
            {
                return keyName;
            }
            return "";
        }

        public static Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType GetDeviceTypeByInternalName( string name )
        {
            // Builds the map first, because this static method may run before any instance exists.
            // An unknown name yields default(DeviceType), which ProcessInitialValues also treats
            // as no match.
            InitVariables();
            var type = default(DeviceType);
            if( m_deviceTypeByInternalType.TryGetValue(name,out type))
            {
                return type;
            }
            return default(DeviceType);
        }


        public DivarAN3k5kDevice.CgiValues GetValues( string action )
        {
            DivarAN3k5kDevice.CgiValues res = null;
            // Returns null if no answer for this action has been parsed yet.
            if( !m_values.Items.TryGetValue( action, out res))
            {
                return null;
            }
            return res;
        }

        public string GetValue( string action, string key)
        {
            DivarAN3k5kDevice.CgiValues res = null;
            // An unknown action and an unknown key both return an empty string, so callers cannot
            // tell a missing value from an empty one.
            if( !m_values.Items.TryGetValue( action, out res) )
            {
                return "";
            }
            return res.GetValue(key);
        }

        public override void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, System.ComponentModel.ISynchronizeInvoke sync = null)
        {
            // Starts one sequential fetch of initial values. Nothing happens while a run is active
            // or during shutdown.
            if( m_loadInitialValuesRunning || this.m_shutdown)
            {
                return ;
            }

            // A failed encryption check reports LoadFailed at once, without setting the running
            // flag.
            if( !EncryptionPassed() )
            {
                m_initialValuesState = Britetec.VidosLite.ConfigManager.Resources.Devices.InitialValuesState.LoadFailed;
                SendInitialValuesReceivedEvent(null);                            
                return ;
            }
            
            // When values are already complete in MissingValuesOnly mode, the completion event is
            // just raised again without any requests.
            if( mode== LoadInitialValuesMode.MissingValuesOnly && m_initialValuesState== Britetec.VidosLite.ConfigManager.Resources.Devices.InitialValuesState.Complete )
            {
                this.SendInitialValuesReceivedEvent(null);
                return ;
            }

            // Marks the run and resets the container and queue before the request list is chosen,
            // so a new run never sees values from the previous one.
            m_loadInitialValuesRunning = true;
            m_initialValuesContainer = new DivarAN3k5kDevice.InitialValuesContainer();
            m_initialValuesToLoad.Clear();


            // DVR models use the older command set and the other supported models the newer one;
            // the newer set can still fall back to the older one in SendValueResponse.
            switch( this.Type)
            {
                case DeviceType.DVR_3000 :
                case DeviceType.DVR_5000 :
                    this.SetInitialValuesToLoad(1);
                    break;

                case DeviceType.DDH_3000 :
                case DeviceType.DRH_5000 :
                case DeviceType.DDN_2000 :
                case DeviceType.DDN_3000 :
                case DeviceType.DRN_5000 :
                    this.SetInitialValuesToLoad(2);
                    break;

                // Any other type cannot be loaded and is reported as LoadFailed.
                default:
                    m_initialValuesState = Britetec.VidosLite.ConfigManager.Resources.Devices.InitialValuesState.LoadFailed;
                    SendInitialValuesReceivedEvent(null);                            
                    return ;
            }
            
            // Sends only the first request; ProcessInitialValues sends each following one after
            // the previous answer.
            LoadNextInitialValues();            
        }

        private void SetInitialValuesToLoad(int protocolVersion)
        {
            // Refills the queue for protocol 1 or 2. Calling this mid-run discards whatever was
            // still queued.
            m_initialValuesToLoad.Clear();
            switch(protocolVersion)
            {
                case 1 :
                    m_initialValuesToLoad.AddRange( this.InitValuesV1 );
                    break;
                case 2:
                    m_initialValuesToLoad.AddRange( this.InitValuesV2 );
                    break;
            }
            // The network request is appended last, and only while no MAC address is known.
            if( this.MacAddress.Length == 0)
            {
                m_initialValuesToLoad.Add(CMD.GetConfigNetwork);
            }
        }


        private void LoadNextInitialValues()
        {
            // Requests the head of the queue and tags it with the same path, which
            // SendValueResponse uses to find it in the queue again. An empty queue sends nothing.
            if( m_initialValuesToLoad.Count >0 )
            {
                HttpDownloadStringAsync( new DeviceValueRequest("/cgi-bin/" + m_initialValuesToLoad[0], new Britetec.VidosLite.ConfigManager.Utility.ValueOptions{ Tag = m_initialValuesToLoad[0]} ));
            }
        }


        public override void ReadDeviceValue(string cmd, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo)
        {
            // Sends one read. Cached values that the read will refresh are blanked first, so a key
            // the device no longer returns reads as empty rather than stale.
            if( m_disposed || this.m_shutdown)
            {
                return;
            }

            // The answer comes back through SendValueResponse, which needs the owning device in
            // the options.
            vo.Device = this;

            // Commands may carry a seven-character cgidrh: prefix, which is stripped here.
            if( cmd.StartsWith("cgidrh:") )
            {
                cmd = cmd.Substring(7);
            }

            // Commands may be stored HTML-encoded; decoding turns &amp; back into the query
            // separator.
            var urlPath = System.Net.WebUtility.HtmlDecode(
                cmd
            );

            string cgiFile = "";
            string action = "";
            List<string> querys;
            // A path without .cgi? or action= is dropped without sending anything or raising a
            // response.
            if( !ParseCgiPath( urlPath, out cgiFile, out action, out querys ))
            {
                return;
            }

            // User lists are cleared completely because parsing only adds or overwrites keys, so
            // removed users would otherwise remain in the cache.
            if( action.StartsWith("getUserInfoAll") )
            {
                var vals = this.GetValues(action);
                if( vals != null)
                {
                    vals.Values.Clear();
                }
            }
            else if (action.StartsWith("get"))
            {
                // For other get actions, each query name blanks the exact key, or, if that key is
                // absent, every key that begins with the name plus a dot. For example, Network
                // blanks Network.eth0.IPAddress but not NetworkX.
                var vals = this.GetValues(action);
                if( vals != null && querys != null && querys.Count> 0)
                {
                    foreach( var q in querys)
                    {
                        if( vals.Values.ContainsKey(q) )
                        {
                            vals.Values[q] = "";
                        }
                        else
                        {
                            // Keys are collected first because assigning entries while enumerating
                            // the dictionary would throw.
                            List<string> k = new();
                            foreach( var _v in vals.Values)
                            {
                                if( _v.Key.StartsWith(q + ".") )
                                {
                                    k.Add( _v.Key);
                                }
                            }
                            foreach( var del in k)
                            {
                                vals.Values[del] = "";
                            }
                        }
                    }
                }
            }

            HttpDownloadStringAsync(
                    new DeviceValueRequest("/cgi-bin/" + urlPath, vo) );
        }

        

        public override void WriteDeviceValue(string cmd, object val, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo)
        {
            // Turns a read command into a write: every =get becomes =set, every &name= becomes &,
            // and the escaped value is appended after =. For example,
            // configManager.cgi?action=getConfig&name=Network.Foo with value "a b" becomes
            // /cgi-bin/configManager.cgi?action=setConfig&Network.Foo=a%20b.
            if( m_disposed )
            {
                return;
            }

            vo.Device = this;
            vo.IsReadOperation = false;

            if( cmd.StartsWith("cgidrh:") )
            {
                cmd = cmd.Substring(7);
            }

            var query = System.Net.WebUtility.HtmlDecode(
                cmd
            ).Replace("=get", "=set")
             .Replace("&name=", "&");

            HttpDownloadStringAsync(
                    new DeviceValueRequest(
                        string.Format("/cgi-bin/{0}={1}", query, System.Uri.EscapeDataString(val.ToString()) ), 
                        vo) );
        }

        public void WriteDeviceValue( string query, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo )
        {
            // Sends an already built query unchanged under /cgi-bin/, with the same response
            // routing as the other write.
            if( m_disposed )
            {
                return;
            }
            vo.Device = this;
            vo.IsReadOperation = false;
            HttpDownloadStringAsync(
                    new DeviceValueRequest(string.Format("/cgi-bin/{0}", query), vo) );
        }


        private void Log( Britetec.VidosLite.ConfigManager.Logging.LoggingCategory cat, string msg)
        {
            // Writes only when this class's logging category is active, and prefixes each message
            // with the device URL ID.
            if( Britetec.VidosLite.ConfigManager.Logging.CmLog.Active.HasFlag(Britetec.VidosLite.ConfigManager.Logging.LoggingCategory.Divar))
            {
                Britetec.VidosLite.ConfigManager.Logging.CmLog.Log( Britetec.VidosLite.ConfigManager.Logging.LoggingCategory.Divar | cat, this.URL.ID + " " + msg );
            }
        }

        private void LogError( string msg)
        {
            // Errors are logged whatever logging categories are active.
            Britetec.VidosLite.ConfigManager.Logging.CmLog.Log( Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, this.URL.ID + "  " + msg );
        }


        public static bool ParseCgiPath( string urlPath, out string cgiFile, out string action, out List<string> querys)
        {
            // Splits a CGI path into file, action and query names. For example,
            // configManager.cgi?action=getConfig&name=ChannelTitle gives configManager.cgi,
            // getConfig and [ChannelTitle]. A path without & leaves querys null, and a path
            // without .cgi? or action= returns false.
            cgiFile = "";
            action = "";
            querys = null;
            if(string.IsNullOrEmpty(urlPath))
            {
                return false;
            }
            int idxCgi = urlPath.IndexOf(".cgi?");
            if( idxCgi < 0)
            {
                return false;
            }
            // idxCgi+4 keeps the .cgi extension but drops the question mark.
            cgiFile = urlPath.Substring(0, idxCgi+4);

            int idxAction = urlPath.IndexOf("action=", idxCgi);
            if( idxAction <0)
            {
                return false;
            }

            // The search starts one character past the end of action=, so a parsed action is at
            // least one character long.
            int idxQurey = urlPath.IndexOf("&", idxAction+8);
            if( idxQurey< 0)
            {
                action = urlPath.Substring(idxAction+7);
            }
            else
            {
                action = urlPath.Substring(idxAction+7, idxQurey- (idxAction+7));

                var tmp = urlPath.Substring(idxQurey+1).Split('&');
                if( tmp != null && tmp.Length > 0)
                {
                    querys = new List<string>();
                    foreach(var s in tmp)
                    {
                        // TrimStart removes any leading run of the characters n, a, m, e and =,
                        // which strips the name= prefix of each segment.
                        querys.Add( s.TrimStart("name=".ToCharArray()) );
                    }
                }
            }

            return true;
        }

        private string ParseValue( string val, string key)
        {
            // Returns the text after the first occurrence of key, up to the next CR or LF. For
            // example, key version= on "version=2.3.4\r\n" gives 2.3.4. Empty input or a missing
            // key gives an empty string.
            if( string.IsNullOrEmpty(val) )
            {
                return "";
            }
            int idx = val.IndexOf( key );
            if( idx < 0)
            {
                return "";
            }
            string tmp = "";
            try
            {
                tmp = val.Substring( idx+key.Length);
            }
            catch
            {
                return "";
            }

            var build = new System.Text.StringBuilder();
            bool finish = false;
            foreach(var c in tmp)
            {
                if( c=='\n' || c == '\r')
                {
                    finish = true;
                }
                else
                {
                    build.Append(c);
                }
                if( finish )
                {
                    break;
                }
            }
            return build.ToString();
        }


        private void ParseGetProductDefinition( string res)
        {
            // Reads counts from the Channels, AlarmIn, AlarmOut, AudioIn and VideoOut lines of the
            // product definition; the substring offsets equal each prefix length, and every number
            // goes through GuardedConvert.ToInt32.
            if( res== null || res.Length == 0)
            {
                return;
            }

            string [] lines = res.Split("\n".ToCharArray());
            foreach( var line in lines)
            {
                if( line.StartsWith("Channels="))
                {
                    m_initialValuesContainer.videoIntputCount = Utility.GuardedConvert.ToInt32( line.Substring(9));
                }
                else if(line.StartsWith("AlarmIn="))
                {
                    m_initialValuesContainer.digitalInputCount = Utility.GuardedConvert.ToInt32( line.Substring(8));
                }
                else if(line.StartsWith("AlarmOut="))
                {
                    m_initialValuesContainer.digitalOutputCount = Utility.GuardedConvert.ToInt32( line.Substring(9));
                }
                else if(line.StartsWith("AudioIn="))
                {
                    m_initialValuesContainer.audioInputCount = Utility.GuardedConvert.ToInt32( line.Substring(8));
                }
                else if(line.StartsWith("VideoOut="))
                {
                    m_initialValuesContainer.videoOutputCount = Utility.GuardedConvert.ToInt32( line.Substring(9));
                }
            }
        }


        private void ParseChannelTitle()
        {
            // Channel titles are read from the merged getConfig set because the ChannelTitle
            // request uses action getConfig.
            var vals = m_values.GetValues("getConfig");
            if( vals== null || vals.Values.Count == 0)
            {
                return ;
            }
            // Channels 0 to 31 are probed by key, for example ChannelTitle[2].Name. A channel gets
            // a camera only if its title is non-empty, and an index already in the container keeps
            // its first title.
            for(int i=0; i<32; i++)
            {
                if( !m_initialValuesContainer.camera.ContainsKey(i) )
                {
                    var n = vals.GetValue(string.Format("ChannelTitle[{0}].Name", i));

                    if (!string.IsNullOrEmpty(n))
                    {
                        m_initialValuesContainer.camera.Add(i, n);
                    }
                }
            }
        }


        private void ParseVersion( string rawData )
        {

            var b = new System.Text.StringBuilder();
            bool finish= false;
            // Keeps the leading run of digits and dots and stops at the first other character, so
            // 2.3.4 build becomes SWVersion 2.3.4.
            foreach( var c in rawData )
            {
                switch(c)
                {
                    case '.' :
                    case '0' :
                    case '1' :
                    case '2' :
                    case '3' :
                    case '4' :
                    case '5' :
                    case '6' :
                    case '7' :
                    case '8' :
                    case '9' :
                        b.Append(c);
                        break;
                    default:
                        finish = true;
                        break;
                }
                if(finish)
                {
                    break;
                }
            }

            SWVersion = b.ToString();
            // The integer form is converted from the version with its dots removed by
            // StringTools.KillChars.
            m_swVersionInt = Utility.GuardedConvert.ToUInt32( Utility.StringTools.KillChars(SWVersion, "."), 10);
        }


        private bool ResponseContainsError( string response, out string respErrMsg )
        {
            // An answer counts as failed if it contains ErrorID=, in which case the text from
            // there on is returned without trailing line breaks, or if it has an Error: line with
            // a non-empty value. An empty answer is not treated as an error here.
            respErrMsg = null;
            if( string.IsNullOrEmpty(response))
            {
                return false;
            }
            int i = response.IndexOf("ErrorID=");
            if( i>= 0)
            {
                respErrMsg = response.Substring(i).TrimEnd("\r\n".ToCharArray());
                return true;
            }
            respErrMsg = this.ParseValue(response, "Error:");
            if( !string.IsNullOrEmpty(respErrMsg))
            {
                return true;
            }

            return false;
        }



        public bool SupportHttps( )
        {
            return SupportHttps(this.Type, this.SWVersion);
        }

        public static bool SupportHttps( Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType type, string swVersion )
        {
            // The newer models always support HTTPS. DVR models support it only when
            // VersionTools.ConvertToInt gives at least 234 for the version string, and every other
            // type returns false.
            switch(type)
            {
                case DeviceType .DDH_3000 :
                case DeviceType .DRH_5000 :
                case DeviceType .DDN_2000 :
                case DeviceType .DDN_3000 :
                case DeviceType .DRN_5000 :
                    return true;

                case DeviceType .DVR_3000 :
                case DeviceType .DVR_5000 :
                {
                    int ver = Utility.VersionTools.ConvertToInt(swVersion);
                    if( ver>0 && ver>=234 )
                    {
                        return true;
                    }
                    return false;
                }

                default:
                    return false;
            }
        }



        public bool ExistValue( string action, string key)
        {
            // True only when the action has been answered and its set contains the key, even if
            // the stored value is empty.
            DivarAN3k5kDevice.CgiValues res = null;
            if( !m_values.Items.TryGetValue( action, out res) )
            {
                return false;
            }
            return res.Values.ContainsKey(key);
        }


        public override void ResetHardware(bool sendCommand=true)
        {
            // Puts the device into an unreachable, unloaded state, optionally sends the reboot
            // command as an ordinary read, and then starts the ping loop with a reload, so initial
            // values are fetched again once the device answers.
            this.ZombieTTL = 1;
            this.Status = DeviceStatus.Unreachable;

            m_initialValuesContainer = new DivarAN3k5kDevice.InitialValuesContainer();
            m_initialValuesToLoad.Clear();
            m_initialValuesState = Britetec.VidosLite.ConfigManager.Resources.Devices.InitialValuesState.Off;
            if( sendCommand)
            {
                ReadDeviceValue(CMD.Reboot, new Britetec.VidosLite.ConfigManager.Utility.ValueOptions(){ Tag = CMD.Reboot});
            }
            this.NotifyDeviceIsOnline(true, true);
        }


        public override void NotifyDeviceIsOnline(bool start, bool reloadInitialValues)
        {
            // The 3-second ping timer is created on first use. start=true enables polling and arms
            // the reload on the first answer, and false stops polling.
            if( m_pingTimer == null)
            {
                m_pingTimer = new System.Timers.Timer( 3000);
                m_pingTimer.Elapsed += new System.Timers.ElapsedEventHandler(PingTimerEvent);
            }
            m_reloadInitialValues = reloadInitialValues;
            m_reloadWhenOnline = start;
            m_pingTimer.Enabled = start;
        }

        public override void Ping(PingProtocolEn protocol = PingProtocolEn.Default, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo=null)
        {
            // A ping is a tagged software-version read, and the tag makes SendValueResponse divert
            // the answer to PingResponse. The caller's options object is reused and its Tag
            // overwritten.
            if (vo == null)
            {
                vo = new Britetec.VidosLite.ConfigManager.Utility.ValueOptions();
            }
            vo.Tag = PingTag;
            ReadDeviceValue(CMD.GetSoftwareVersion, vo);
        }

        private void PingResponse(Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo)
        {
            if (vo==null)
            {
                return;
            }
            // A failed ping enables the timer for another try. A successful one leaves it
            // disabled, so polling stops once the device answers.
            if (vo.Error)
            {
                if (m_pingTimer != null)
                {
                    m_pingTimer.Enabled = true;
                }
            }
            else
            {
                // Only Unreachable is changed to Online; any other status is left as it is.
                if (this.Status == DeviceStatus.Unreachable)
                {
                    this.Status = DeviceStatus.Online;
                }
                // The reload and the upload-completed event each fire once, on the first
                // successful ping after they were armed.
                if (m_reloadWhenOnline)
                {
                    m_reloadWhenOnline = false;
                    if (m_reloadInitialValues)
                    {
                        LoadInitialValues(LoadInitialValuesMode.WholeDevice);
                    }
                }
                if (m_sendFUEventIfOnline)
                {
                    m_sendFUEventIfOnline = false;
                    SendFirmwareUploadStatusChangedEvent(new Britetec.VidosLite.ConfigManager.FirmwareUpload.FirmwareUploadEventArgs(this, Britetec.VidosLite.ConfigManager.FirmwareUpload.FirmwareUploadStatusEn.Completed,0,"",""));
                }
            }
        }



        public override Britetec.VidosLite.ConfigManager.Utility.CMMethodReturnValue StartFirmwareUpload(Britetec.VidosLite.ConfigManager.FirmwareUpload.StartFirmwareUploadArgs args)
        {
            // Starts an upload through a new RPC client, and progress arrives later through
            // OnFirmwareUploadStatus. A failure while starting reports Failed at once and returns
            // a result built from true and the message.
            base.StartFirmwareUpload(args);

            try
            {
                this.m_fuState = Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn.Started;
                m_firmwareUploadFile = args.File.FullPath;

                string service = "Dahua3.0-Web3.0";
                int port = 0;
                // Versions below 0x0300 (768) use the other service name with port 10000; newer
                // versions pass port 0.
                if( this.SWVersionInt < 0x0300 )
                {
                    service = "IXDALIN-Web3.0";
                    port = 10000;
                }

                m_dahuaRpcClient = new DahuaRpc2(this, service, port);
                // The handler is attached before UploadFirmware, so status reports from the start
                // of the upload reach it.
                m_dahuaRpcClient.onFirmwareUploadStatus += OnFirmwareUploadStatus;
                m_dahuaRpcClient.UploadFirmware(m_firmwareUploadFile);
            }
            catch( Exception ex)
            {
                m_fuState = Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn.Error;
                this.LogError("DivarAN3k5kDevice.UploadFirmware: " + ex.Message);
                this.SendFirmwareUploadStatusChangedEvent(new Britetec.VidosLite.ConfigManager.FirmwareUpload.FirmwareUploadEventArgs(this, Britetec.VidosLite.ConfigManager.FirmwareUpload.FirmwareUploadStatusEn.Failed, "", ex.Message));
                return new Britetec.VidosLite.ConfigManager.Utility.CMMethodReturnValue(true,ex.Message);
            }
            return new Britetec.VidosLite.ConfigManager.Utility.CMMethodReturnValue();
        }

        private void OnFirmwareUploadStatus(Britetec.VidosLite.ConfigManager.Resources.Devices.DahuaRpc2.FirmwareUploadStatus status, string msg, int progress)
        {
            // Each status callback is wrapped in a handler and posted with BeginInvoke to
            // DeviceManager.SynchronizingObject, so the events are raised there and not on the
            // client's callback thread.
            System.EventHandler del = (a,b) =>{
                switch(status)
                {
                    case Britetec.VidosLite.ConfigManager.Resources.Devices.DahuaRpc2.FirmwareUploadStatus.Upgrading:
                        this.SendFirmwareUploadStatusChangedEvent(new Britetec.VidosLite.ConfigManager.FirmwareUpload.FirmwareUploadEventArgs(this, Britetec.VidosLite.ConfigManager.FirmwareUpload.FirmwareUploadStatusEn.UploadingFile, progress, "", ""));
                        this.Log( Britetec.VidosLite.ConfigManager.Logging.LoggingCategory.None, String.Format("DivarAN3k5kDevice: Firmware upload progress: {0}", progress));
                        break;
                    
                    // After a successful upgrade the device reboots. A Reboot status is sent now,
                    // and Completed follows only later from PingResponse, once the device answers
                    // again.
                    case Britetec.VidosLite.ConfigManager.Resources.Devices.DahuaRpc2.FirmwareUploadStatus.Upgraded:
                        m_fuState = Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn.Done;
                        SendFirmwareUploadStatusChangedEvent(new Britetec.VidosLite.ConfigManager.FirmwareUpload.FirmwareUploadEventArgs(this, Britetec.VidosLite.ConfigManager.FirmwareUpload.FirmwareUploadStatusEn.Reboot, progress, "", ""));
                        Log( Britetec.VidosLite.ConfigManager.Logging.LoggingCategory.None, "DivarAN3k5kDevice: Firmware upload done");
                        m_sendFUEventIfOnline = true;

                        // The one-shot timer waits 5000 ms, because Interval overrides the 3000
                        // passed to the constructor. When it fires, it disposes itself, starts the
                        // ping loop with a reload and disposes the RPC client.
                        if( m_startPingTimer == null )
                        {
                            m_startPingTimer = new System.Timers.Timer( 3000) ;
                            m_startPingTimer.AutoReset = false;
                            m_startPingTimer.Interval = 5000;
                            m_startPingTimer.Elapsed += (s,c)=>{

                                m_startPingTimer.Stop();
                                m_startPingTimer.Dispose();
                                m_startPingTimer = null;
                                NotifyDeviceIsOnline(true, true);
                                DisposemDahuaRpcClient();
                            };
                        }
                        m_startPingTimer.Start();
                        break;

                    case Britetec.VidosLite.ConfigManager.Resources.Devices.DahuaRpc2.FirmwareUploadStatus.Failed:
                        // A failure ends the upload and releases the client; no ping loop is
                        // started.
                        m_fuState= Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn.Error;
                        SendFirmwareUploadStatusChangedEvent(new Britetec.VidosLite.ConfigManager.FirmwareUpload.FirmwareUploadEventArgs(this, Britetec.VidosLite.ConfigManager.FirmwareUpload.FirmwareUploadStatusEn.Failed, "", msg));
                        LogError("DivarAN3k5kDevice: Firmware upload failed " + msg);
                        DisposemDahuaRpcClient();
                        break;
                };
            };

            DeviceManager.SynchronizingObject.BeginInvoke( del, null ); 

        }

        public override void TerminateFirmwareUpload()
        {
            base.TerminateFirmwareUpload();

            if( m_dahuaRpcClient != null)
            {
                // Forwards cancellation to the RPC client, if one exists.
                m_dahuaRpcClient.TerminateFirmwareUpload();
            }
        }


        public override void CleanupFirmwareUpload()
        {
            base.CleanupFirmwareUpload();

            DisposemDahuaRpcClient();
        }


        private void ProcessInitialValues( string urlPath, string response )
        {
            // Applies one initial-value answer, then either requests the next queued item or, when
            // the queue is empty, finishes the run. Most cases read from m_values, which
            // SendValueResponse filled just before this call.
            string value;
            switch( urlPath )
            {
                case CMD.GetDeviceClass:
                {
                    // A reported class that maps to a known, non-default type replaces Type; the
                    // queue chosen earlier stays as it is.
                    value = m_values.GetValue("getDeviceClass", "class");
                    if( string.IsNullOrEmpty(value) )
                    {
                        break;
                    }
                    DeviceType newType;
                    if( m_deviceTypeByInternalType.TryGetValue(value, out newType)
                        && newType != default(DeviceType)
                        && this.Type != newType )
                    {
                        this.Type = newType;
                    }
                    break;
                }

                case CMD.GetProductDefinition:
                    ParseGetProductDefinition(response);
                    break;

                case CMD.GetConfigChannelTitle:
                    ParseChannelTitle();
                    break;

                case CMD.GetFirmwareVersion:
                    // Firmware-version answers are read after version=v and software-version
                    // answers after version=; both go through ParseVersion.
                    ParseVersion( ParseValue(response, "version=v") );
                    break;

                case CMD.GetSoftwareVersion:
                    ParseVersion( ParseValue(response, "version=") );
                    break;

                case CMD.GetMachineName:
                    value = m_values.GetValue("getMachineName", "name");
                    if( !string.IsNullOrEmpty(value) )
                    {
                        this.Name = value;
                    }
                    break;

                case CMD.GetConfigNetwork:
                {
                    // Colons become hyphens, so 00:11:22:33:44:55 gives 00-11-22-33-44-55; an
                    // empty result keeps the current address.
                    var mac = ParseValue(response, "PhysicalAddress=").Replace(':', '-');
                    if( !string.IsNullOrEmpty(mac) )
                    {
                        this.MacAddress = mac;
                    }
                    break;
                }

                case CMD.GetConfigDeviceCapsMaxRemoteInputChannels:
                    value = m_values.GetValue("getConfig", "DeviceCaps.MaxRemoteInputChannels");
                    if( !string.IsNullOrEmpty(value) )
                    {
                        m_initialValuesContainer.videoIntputCount = Utility.GuardedConvert.ToInt32(value);
                    }
                    break;

                case CMD.GetConfigDeviceCapsAlarmInputChannels:
                    value = m_values.GetValue("getConfig", "DeviceCaps.AlarmInputChannels");
                    if( !string.IsNullOrEmpty(value) )
                    {
                        m_initialValuesContainer.digitalInputCount = Utility.GuardedConvert.ToInt32(value);
                    }
                    break;

                case CMD.GetConfigDeviceCapsAlarmOutputChannels:
                    value = m_values.GetValue("getConfig", "DeviceCaps.AlarmOutputChannels");
                    if( !string.IsNullOrEmpty(value) )
                    {
                        m_initialValuesContainer.digitalOutputCount = Utility.GuardedConvert.ToInt32(value);
                    }
                    break;

                case CMD.GetConfigDeviceCapsAudioInputChannels:
                    value = m_values.GetValue("getConfig", "DeviceCaps.AudioInputChannels");
                    if( !string.IsNullOrEmpty(value) )
                    {
                        m_initialValuesContainer.audioInputCount = Utility.GuardedConvert.ToInt32(value);
                    }
                    break;
            }

            // Every successfully processed initial value marks the device as Authenticated.
            this.Status = DeviceStatus.Authenticated;

            // While items are pending, the next one is requested and this call returns; the
            // finishing steps below run once, after the last answer.
            if( m_initialValuesToLoad.Count > 0 )
            {
                LoadNextInitialValues();
                return;
            }

            // An existing capability list is discarded when any count differs from this run's
            // values, so it is rebuilt from them.
            if( m_deviceCapability != null )
            {
                if( m_deviceCapability.VideoInputCount != m_initialValuesContainer.videoIntputCount
                    || m_deviceCapability.VideoOutputCount != m_initialValuesContainer.videoOutputCount
                    || m_deviceCapability.AudioInputCount != m_initialValuesContainer.audioInputCount
                    || m_deviceCapability.AudioInputCount != m_initialValuesContainer.audioInputCount
                    || m_deviceCapability.DigitalInputCount != m_initialValuesContainer.digitalInputCount
                    || m_deviceCapability.DigitalOutputCount != m_initialValuesContainer.digitalOutputCount )
                {
                    m_deviceCapability = null;
                }
            }

            if( m_deviceCapability == null )
            {
                m_deviceCapability = new Britetec.VidosLite.ConfigManager.RcppTools.ConfCapabilityList(
                    m_initialValuesContainer.camera,
                    m_initialValuesContainer.videoOutputCount,
                    m_initialValuesContainer.audioInputCount,
                    m_initialValuesContainer.audioOutputCount,
                    m_initialValuesContainer.digitalInputCount,
                    m_initialValuesContainer.digitalOutputCount );
            }

            // A changed camera count rebuilds the whole camera list, while an equal count only
            // renames cameras whose titles changed.
            if( this.Camera.Count() != m_initialValuesContainer.camera.Count )
            {
                var cameras = new SortedList<int, ISubDevice>();
                foreach( var cam in m_initialValuesContainer.camera )
                {
                    cameras.Add( cam.Key, new Camera(cam.Key, cam.Value, this) );
                }
                UpdateCameras(cameras);
            }
            else
            {
                foreach( var cam in m_initialValuesContainer.camera )
                {
                    ISubDevice subDevice;
                    if( TryGetCamera(cam.Key, out subDevice) && subDevice.Name != cam.Value )
                    {
                        subDevice.Name = cam.Value;
                    }
                }
            }

            // The state becomes Complete before the event is sent, and the running flag is cleared
            // last.
            m_initialValuesState = Britetec.VidosLite.ConfigManager.Resources.Devices.InitialValuesState.Complete;
            SendInitialValuesReceivedEvent(null);
            m_loadInitialValuesRunning = false;
        }


        protected override void OnUrlChanged(Britetec.VidosLite.ConfigManager.DBControls.DBProperty name, object oldVal, object newVal)
        {
            base.OnUrlChanged(name, oldVal, newVal);
            // The HTTP client is rebuilt on every URL change. Initial values reload only when the
            // handler is enabled and loading has been started before, that is, when the state is
            // not Off.
            InitHttpClient();
            if( !m_onUrlChangedEventHandlerEnabled || this.InitialValuesState == Britetec.VidosLite.ConfigManager.Resources.Devices.InitialValuesState.Off )
            {
                return;
            }
            LoadInitialValues(LoadInitialValuesMode.All, null);
        }


        private void PingTimerEvent( object source, System.Timers.ElapsedEventArgs e )
        {
            if( m_shutdown )
            {
                return;
            }
            // Each tick disables the timer and marks the device Unreachable until a reply arrives,
            // then sends one ping with a 1000 ms read timeout; PingResponse decides whether the
            // timer runs again.
            m_pingTimer.Enabled = false;
            this.Status = DeviceStatus.Unreachable;
            Ping(PingProtocolEn.Default, new Britetec.VidosLite.ConfigManager.Utility.ValueOptions(){ ReadTimeout = 1000 });
        }


        public override void SendValueResponse(Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo, object val = null)
        {
            // Single entry point for every HTTP answer, routed by its tag. Ping answers go to
            // PingResponse. All others are checked for errors, parsed into m_values and, if they
            // belong to the initial-value queue, passed to ProcessInitialValues before the caller
            // gets its value.
            if( vo == null || vo.Tag == null )
            {
                return;
            }

            if( vo.sTag == PingTag )
            {
                PingResponse(vo);
                return;
            }

            vo.CommandID = vo.sTag;
            string urlPath = vo.Tag.ToString();
            bool isInitialValue = false;
            // The path is removed before ProcessInitialValues runs, which lets that method see an
            // empty queue after the last answer.
            if( m_initialValuesToLoad.Contains(urlPath) )
            {
                m_initialValuesToLoad.Remove(urlPath);
                isInitialValue = true;
            }

            // A null val gives a null response, which ResponseContainsError treats as no error and
            // ParseAddValue as nothing to store.
            string response = val != null ? val.ToString() : null;
            string respErrMsg = null;
            if( vo.Error || ResponseContainsError(response, out respErrMsg) )
            {
                // A failing request that only the newer command set uses, such as getDeviceClass,
                // switches the run to the older set and restarts from its first request instead of
                // failing.
                if( isInitialValue && InitValuesV2.Contains(vo.CommandID) && !InitValuesV1.Contains(vo.CommandID) )
                {
                    SetInitialValuesToLoad(1);
                    LoadNextInitialValues();
                    return;
                }

                // A transport error keeps its own message; otherwise the error text found in the
                // answer is used.
                if( !vo.Error && !string.IsNullOrEmpty(respErrMsg) )
                {
                    vo.ErrorMessage = respErrMsg;
                }
                Log( Britetec.VidosLite.ConfigManager.Logging.LoggingCategory.Error, vo.ErrorMessage );

                // Any other failed initial value ends the run with state LoadFailed, status Online
                // and the running flag cleared.
                if( isInitialValue )
                {
                    m_initialValuesState = Britetec.VidosLite.ConfigManager.Resources.Devices.InitialValuesState.LoadFailed;
                    this.Status = DeviceStatus.Online;
                    m_loadInitialValuesRunning = false;
                    SendInitialValuesReceivedEvent(this);
                }
                base.SendValueResponse(vo, null);
                return;
            }

            DivarAN3k5kDevice.CgiValues vals = null;
            string query = "";
            lock( m_values )
            {
                vals = m_values.ParseAddValue(urlPath, response, out query);
            }

            if( response != null )
            {
                Log( Britetec.VidosLite.ConfigManager.Logging.LoggingCategory.None, string.Format("Received data, URL path: {0}\n{1}", urlPath, response) );
            }

            if( isInitialValue )
            {
                ProcessInitialValues(urlPath, response);
            }

            // The caller receives the value for the first query name, or the first cached value of
            // the action when there is no query. An answer the cache did not store yields an empty
            // string.
            string result = "";
            if( vals != null )
            {
                result = vals.GetValue(query);
            }
            base.SendValueResponse(vo, result);
        }


        private delegate void CallbackDisconnect(
            int lLoginID, string chDVRIP, int nDVRPort, IntPtr dwUser);


        private delegate void CallbackUpgrade(
            int lLoginID, int lUpgradeChannel, int nTotalSize, int nSendSize, uint dwUser
            );

        /// <summary>
        /// Counts and channel titles gathered during one run and handed to ConfCapabilityList at
        /// its end; camera maps channel index to title.
        /// </summary>
        public class InitialValuesContainer
        {
            public int videoIntputCount;
            public int videoOutputCount;
            public int audioInputCount;
            public int audioOutputCount;
            public int digitalInputCount;
            public int digitalOutputCount;
            public Dictionary<int, string> camera = new Dictionary<int, string>();
        }

        public class FirmwareUpgradeTask
        {
                public int LoginID ;
                public int UpgradeID;
                public int Progress;
                public bool Error;
                public bool ShowTooltipFileTransfer = true;
                public bool ShowTooltipUpdateDevice = true;

                /// <summary>
                /// Restores the field initial values, with both tooltip flags set back to true.
                /// </summary>
                public void Reset()
                {
                    LoginID = 0;
                    UpgradeID = 0;
                    Progress = 0;
                    Error = false;
                    ShowTooltipFileTransfer = true;
                    ShowTooltipUpdateDevice = true;
                }
        }

        /// <summary>
        /// Cache of CGI answers holding one CgiValues set per action name, merged across every
        /// answer for that action.
        /// </summary>
        public class CgiValueCollection
        {
            public Dictionary<string, DivarAN3k5kDevice.CgiValues> Items
            {
                get{
                    return m_items;
                }
            }

            public DivarAN3k5kDevice.CgiValues ParseAddValue( string urlPath, string response, out string query)
            {
                // Stores the answer's key/value lines under the action parsed from urlPath,
                // returns that set, and puts the first query name in query. For example,
                // getConfig&name=Network is stored under getConfig with query Network. A bad path,
                // empty action or empty response stores nothing and returns null.
                query= null;
                string cgiFile = "";
                string action = "";
                List<string> querys;
                if( !DivarAN3k5kDevice.ParseCgiPath( urlPath, out cgiFile, out action, out querys ))
                {
                    return null;
                }

                if( string.IsNullOrEmpty(action))
                {
                    return null;
                }

                if( string.IsNullOrEmpty(response))
                {
                    return null;
                }

                DivarAN3k5kDevice.CgiValues vals;
                // The first answer for an action creates its set, and later answers merge into it.
                if( !m_items.TryGetValue(action, out vals))
                {
                    vals = new DivarAN3k5kDevice.CgiValues();
                    m_items.Add(action, vals);
                }

                vals.ParseAddValue(response);

                if( querys != null &&  querys.Count > 0)
                {
                    query = querys.FirstOrDefault();
                }
                return vals;
            }

            public DivarAN3k5kDevice.CgiValues GetValues( string action )
            {
                DivarAN3k5kDevice.CgiValues vals = null;
                if( !m_items.TryGetValue( action, out vals))
                {
                    return null;
                }
                return vals;
            }

            public string GetValue( string action, string key)
            {
                DivarAN3k5kDevice.CgiValues vals = null;
                if( !m_items.TryGetValue( action, out vals) )
                {
                    // An unknown action gives an empty string, as an unknown key does.
                    return "";
                }
                return vals.GetValue(key);
            }


            private Dictionary<string, DivarAN3k5kDevice.CgiValues> m_items = new Dictionary<string, DivarAN3k5kDevice.CgiValues>();
        }



        /// <summary>
        /// Key/value pairs parsed from the answers to one action. Later answers overwrite equal
        /// keys but never remove other keys.
        /// </summary>
        public class CgiValues
        {
            public Dictionary<string, string> Values
            {
                get{
                    return m_values;
                }
            }


            public string GetValue( string key = null)
            {
                // With no key, returns the first entry the dictionary enumerates, or an empty
                // string when the set is empty; a missing key also gives an empty string.
                if( key == null)
                {
                    return m_values.Values.FirstOrDefault() ?? "";
                }
                string val = "";
                if( !m_values.TryGetValue( key, out val))
                {
                    return "";
                }
                return val;
            }

            public void ParseAddValue( string response)
            {
                // Splits on CR and LF and skips blank lines. Each line is split at its first =, so
                // table.ChannelTitle[0].Name=Cam 1 gives key ChannelTitle[0].Name and value Cam 1.
                var tmp = response.Split("\r\n".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                if( tmp == null || tmp.Length == 0)
                {
                    return ;
                }
                foreach( var t in tmp)
                {
                    var i = t.IndexOf('=');
                    // Lines without = or starting with = are ignored.
                    if( i > 0)
                    {
                        var key = t.Substring(0, i);
                        // The table. prefix is dropped, so keys match the names used in the
                        // requests.
                        if(key.StartsWith("table."))
                        {
                            key = key.Substring(6);
                        }
                        Add( key, t.Substring(i+1), false);
                    }
                }
            }


            public void Add( string key, string value, bool clearValues = false)
            {
                // clearValues first empties the whole set; after that the key is inserted or
                // overwritten.
                if( clearValues )
                {
                    m_values.Clear();
                }

                if( m_values.ContainsKey(key))
                {
                    m_values[key] = value;
                }
                else
                {
                    m_values.Add(key, value);
                }
            }

            private Dictionary<string,string> m_values = new Dictionary<string, string>();
        }
    }




}

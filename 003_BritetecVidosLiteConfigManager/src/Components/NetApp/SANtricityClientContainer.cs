/*
 * Wraps one storage-array REST client behind blocking calls: Connect, CheckLoadInitialValues and
 * each Set/Get/Create/Delete method start a request, then wait on a TaskCompletionSource. The
 * client's response events complete it by running a one-shot callback. Login goes through
 * loginCallback. Startup reads go through a queue of tagged requests that OnClientResponse
 * advances one at a time, storing each result in the shared value collection. Other requests go
 * through requestCallback, which each method replaces before it sends. The container therefore
 * expects one pending request at a time. Several methods read controllers, drives or volumes from
 * the value collection, so the initial values must be loaded first.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Components.NetApp.SANtricity;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp {
  public class SANtricityClientContainer {
    /// <summary>
    /// Set by Connect and run by OnLoginResponse. It completes the TaskCompletionSource that
    /// Connect is blocked on.
    /// </summary>
    private Action<bool> loginCallback;
    /// <summary>
    /// Set by CheckLoadInitialValues and run once the queue empties or a startup request fails. It
    /// completes the source that CheckLoadInitialValues is blocked on.
    /// </summary>
    private Action<bool> loadInitialValuesCallback;
    /// <summary>
    /// Each public request method overwrites this with a closure over its own TaskCompletionSource.
    /// OnClientResponse passes every untagged response to whichever closure is current. SetResult
    /// can succeed only once per source, so each closure serves exactly one response.
    /// </summary>
    public Action<SANClientResponse> requestCallback;
    public Action<string> lastError;
    public SANtricityClient Client => m_client;
    private SANtricityClient m_client;
    SANtricityValueCollection m_valueCollection = new SANtricityValueCollection();
    public SANtricityValueCollection ValueCollection => m_valueCollection;
    /// <summary>
    /// Sent as the request token on startup requests. OnClientResponse compares the token's string
    /// form with this to send a response to the queue rather than to requestCallback.
    /// </summary>
    const string InitialValueTag = "initialValue";
    /// <summary>
    /// FIFO queue of pending startup requests. LoadNextInitialValue takes index 0 and sends it, and
    /// each successful tagged response triggers the next send.
    /// </summary>
    List<ClientRequest> m_initialValuesRequests = new List<ClientRequest>();
    /// <summary>
    /// Set only by Dispose. After that, responses that arrive late are dropped and
    /// CheckLoadInitialValues returns false.
    /// </summary>
    private bool m_disposed = false;
    /// <summary>
    /// Reports None while no client exists, for example before the first Connect or after
    /// KillClient. Otherwise it reports the live client's status.
    /// </summary>
    public SANtricityClient.StatusEn Status { 
      get {
        if (m_client == null) {
          return SANtricityClient.StatusEn.None;
        }
        return m_client.Status; 
      }
    }
    public string Ip { get; private set; } = "";
    public SecureString Password { get; set; } = new SecureString();
    /// <summary>
    /// Every assignment also raises the lastError event with the same text, so listeners see each
    /// error as it is recorded, including value-collection errors forwarded by the constructor.
    /// </summary>
    public string LastError {
      get { return m_lastError; }
      set {
        m_lastError = value;
        lastError?.Invoke(value);
      }
    }
    string m_lastError = "";
    ESeriesDeviceSA m_eSeriesDevice;
    /// <summary>
    /// Routes error messages from the value collection into LastError. The device is kept so that
    /// several methods can check its CancelSetup flag before they send.
    /// </summary>
    public SANtricityClientContainer(ESeriesDeviceSA eSeriesDevice) {
      m_valueCollection.error += (msg) => LastError = msg;
      m_eSeriesDevice = eSeriesDevice;
    }
    /// <summary>
    /// Marks the container disposed first, so OnClientResponse ignores any response still in flight
    /// while the client is being torn down and the cached data cleared.
    /// </summary>
    public void Dispose() {
      m_disposed = true;
      KillClient();
      m_valueCollection.Clear();
      m_initialValuesRequests.Clear();
    }
    /// <summary>
    /// Replaces any existing client and discards cached values from a previous array, then blocks
    /// until the login response arrives. The result is true only when the reported status is
    /// Connected.
    /// </summary>
    public bool Connect(string ip, string passwd) {
      KillClient();
      m_valueCollection.Clear();
      Ip = ip;
      // The password is kept as a SecureString so that ReConnect can log in again without the
      // caller supplying it.
      Password.Clear();
      foreach(var c in passwd) {
        Password.AppendChar(c);
      }
      m_client = new SANtricityClient();
      m_client.loginResponse += OnLoginResponse;
      m_client.response += OnClientResponse;
      // The callback is installed before Login is called, so a login response that arrives at once
      // still finds it.
      var tcs = new TaskCompletionSource<bool>();
      loginCallback = (bool result) => {
        tcs.SetResult(result);
      };
      m_client.Login("https://" + ip + ":8443", passwd);
      // Task.Result blocks the calling thread until OnLoginResponse runs loginCallback.
      return tcs.Task.Result;
    }
    /// <summary>
    /// Logs in again to the stored Ip with a copy of the stored password, passed through Use to
    /// Connect. Connect clears and refills Password itself.
    /// </summary>
    public bool ReConnect() {
      var passCopy = Password.Copy();
      return passCopy.Use((pass) => Connect(Ip, pass));
    }
    /// <summary>
    /// Detaches both handlers before disposing, so no event from the old client can reach this
    /// container once a new client replaces it.
    /// </summary>
    public void KillClient() {
      if (m_client != null) {
        m_client.loginResponse -= OnLoginResponse;
        m_client.response -= OnClientResponse;
        m_client.Dispose();
        m_client = null;
      }
    }
    /// <summary>
    /// Returns true at once when the value collection reports it is up to date. Otherwise it
    /// reloads everything and blocks until the queue finishes or fails. CreateVolume clears the
    /// collection first to force a reload.
    /// </summary>
    public bool CheckLoadInitialValues() {
      if (m_disposed) {
        return false;
      }
      if (m_valueCollection.Uptodate == false) {
        var tcs = new TaskCompletionSource<bool>();
        loadInitialValuesCallback = (bool result) => {
          tcs.SetResult(result);
        };
        LoadInitialValues();
        return tcs.Task.Result;
      }
      return true;
    }
    /// <summary>
    /// Clears old data, then queues the reads in order: storage systems, controllers, drives,
    /// pools, volumes, four graph queries and finally a volume-candidate POST. The send of the
    /// first item starts the chain.
    /// </summary>
    private void LoadInitialValues() {
      m_valueCollection.Clear();
      m_initialValuesRequests.Clear();
      m_initialValuesRequests.Add(new ClientRequest() { ApiPathSuffix = "/storage-systems" });
      m_initialValuesRequests.Add(new ClientRequest() { ApiPathSuffix = "/storage-systems/{0}/controllers", Params = new string[] { "0" } });
      m_initialValuesRequests.Add(new ClientRequest() { ApiPathSuffix = "/storage-systems/{0}/drives", Params = new string[] { "0" } });
      m_initialValuesRequests.Add(new ClientRequest() { ApiPathSuffix = "/storage-systems/{0}/storage-pools", Params = new string[] { "0" } });
      m_initialValuesRequests.Add(new ClientRequest() { ApiPathSuffix = "/storage-systems/{0}/volumes", Params = new string[] { "0" } });
      m_initialValuesRequests.Add(new ClientRequest() { ApiPathSuffix = "/storage-systems/{0}/graph/xpath-filter?query=%2Fsa", Params = new string[] { "0" } });
      m_initialValuesRequests.Add(new ClientRequest() { ApiPathSuffix = "/storage-systems/{0}/graph/xpath-filter?query=%2FstoragePoolBundle%2Ftarget", Params = new string[] { "0" } });
      m_initialValuesRequests.Add(new ClientRequest() { ApiPathSuffix = "/storage-systems/{0}/graph/xpath-filter?query=%2FstoragePoolBundle%2FlunMapping", Params = new string[] { "0" } });
      m_initialValuesRequests.Add(new ClientRequest() { ApiPathSuffix = "/storage-systems/{0}/graph/xpath-filter?query=%2FvolumeGroup", Params = new string[] { "0" } });
      // Request body for the last queued item. It asks for free-extent candidates at every RAID
      // level. Unlike GetVolCandidates, it sends noFeaturePreference as "unknown".
      var jsonObject = new {
        selectionCriteria = new {
          candidateSelectionType = "freeExtent",
          driveRefList = new {
            driveRef = new string[] { }
          }
        },
        raidLevel = "raidAll",
        poolSpaceUnits = "all",
        enableUnwritableSSD = false,
        noFeaturePreference = "unknown",
        volumeSpaceUnits = "all",
        securityCapableOnly = false,
        capacityPreservationUsage = new {
          retentionType = "unknown",
          retentionAmount = new {
            percentage = 0
          }
        },
        allowNonOptimalCandidates = true,
        protectionInformationCapableDriveType = "unknown",
      };
      string jsonData = JsonConvert.SerializeObject(jsonObject, Formatting.Indented);
      m_initialValuesRequests.Add(new ClientRequest() { ApiPathSuffix = "/storage-systems/{0}/symbol/getVolumeCandidates", Params = new string[] { "0" }, JsonData = jsonData });
      // Only the first request is sent here. Each later one is sent from OnClientResponse after
      // the previous reply has been stored.
      LoadNextInitialValue();
    }
    /// <summary>
    /// Sends the head of the queue, or, when the queue is empty, builds the typed classes from the
    /// collected data and validates the controller before reporting the outcome through
    /// loadInitialValuesCallback.
    /// </summary>
    void LoadNextInitialValue() {
      if (m_initialValuesRequests.Count == 0) {
        m_valueCollection.InitSAClasses(Ip);
        bool checkResult = true;
        var controller = ValueCollection.GetCurrentController();
        if (controller == null) {
          // should not happen because we got no error response 
          checkResult = false;
        } else {
          // The load succeeds only when the current controller's boardSubmodelID is one of the
          // four listed values. Any other ID sets LastError and reports false, even though every
          // request succeeded.
          int submodel = controller.boardSubmodelID.ToInt32();
          if (submodel != 356 && submodel != 357 && submodel != 554 && submodel != 599) {
            LastError = "Wrong feature pack submodel ID";
            checkResult = false;
          }
        }
        loadInitialValuesCallback((bool)checkResult);
        return;
      }
      // The item is removed before it is sent, so the count check above sees the queue empty once
      // the last reply is handled.
      var r = m_initialValuesRequests[0];
      m_initialValuesRequests.RemoveAt(0);
      // Items without a JSON body are sent as GET and the others as POST. Both carry the tag, so
      // their replies come back into the queue.
      if (String.IsNullOrEmpty(r.JsonData)) {
        m_client.SendGetRequest(r.ApiPathSuffix, r.Params, InitialValueTag);
      } else {
        m_client.SendPostRequest(r.ApiPathSuffix, r.Params, r.JsonData, InitialValueTag);
      }
    }
    /// <summary>
    /// Any status other than Connected, including an error response, completes Connect with false.
    /// </summary>
    void OnLoginResponse(SANtricityClient.StatusEn status, SANUserSession userSession, SANLoginErrorResponse errorResponse) {
      loginCallback(status == SANtricityClient.StatusEn.Connected);
    }
    /// <summary>
    /// Dispatches every client response. Tagged startup replies drive the queue, and the rest
    /// complete whichever request method is waiting on requestCallback. Successful replies of both
    /// kinds are first stored in the value collection.
    /// </summary>
    void OnClientResponse(SANClientResponse r) {
      if (m_disposed) {
        return;
      }
      bool isInitValResponse = false;
      // A missing token means the response belongs to an ordinary request method.
      if (r.Token != null && r.Token.ToString() == InitialValueTag) {
        isInitValResponse = true;
      }
      if (r.Error) {
        LastError = r.Message;
        if (isInitValResponse) {
          // Only the volume-candidate query may fail without aborting the load. Its error is
          // recorded and the queue moves on. An error on any other startup request ends the load
          // with false.
          switch (r.ApiPathSuffix) {
            case "/storage-systems/{0}/symbol/getVolumeCandidates":
              LoadNextInitialValue();
              return;
            default:
              loadInitialValuesCallback(false);
              return;
          }
        } else {
          requestCallback(r);
        }
        return;
      }
      // Every successful reply is offered to the collection under its path and parameters. For a
      // startup reply, a rejected Add aborts the load. For other replies the Add result is
      // ignored.
      bool addSuccess = m_valueCollection.Add(r.ApiPathSuffix, r.Params, r.Data);
      if (isInitValResponse) {
        if (addSuccess == false) {
          loadInitialValuesCallback(false);
        } else {
          LoadNextInitialValue();
        }
      } else {
        requestCallback(r);
      }
    }
    /// <summary>
    /// Sends the volume-group reference as a bare JSON string body. On success it deserializes the
    /// reply with System.Text.Json. Returns false without sending when setup is cancelled, or when
    /// the reply fails IsSuccess or does not parse.
    /// </summary>
    public bool GetDiskPoolExpansionCandidates(string volumeGroupRef, out DiskPoolExpansionCandidates expansionCandidateList) {
      expansionCandidateList = null;
      if (m_eSeriesDevice.CancelSetup == true) {
        return false;
      }
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/symbol/getDiskPoolExpansionCandidates", new string[] { "0" }, "\"" + volumeGroupRef + "\"");
      var r = tcs.Task.Result;
      if (!IsSuccess(r)) {
        return false;
      }
      try {
        expansionCandidateList = System.Text.Json.JsonSerializer.Deserialize<DiskPoolExpansionCandidates>(r.Data);
      } catch(System.Text.Json.JsonException ex) {
        LastError = "Error parsing DiskPoolExpansionCandidates json data: " + ex.Message + ". Data: " + r.Data.GetStringPrefix(50);
        return false;
      }
      return true;
    }
    /// <summary>
    /// Posts the candidate query with the caller's selection type. The check on the reply is
    /// r.Error only, because the array's own returnCode is checked explicitly after parsing.
    /// </summary>
    public bool GetVolCandidates(string candidateSelectionType, out List<VolumeCandidate> volumeCandidates) {
      volumeCandidates = null;
      if (m_eSeriesDevice.CancelSetup == true) {
        return false;
      }
      var jsonObject = new {
        selectionCriteria = new {
          candidateSelectionType = candidateSelectionType,
          driveRefList = new {
            driveRef = new string[] { }
          }
        },
        raidLevel = "raidAll",
        poolSpaceUnits = "all",
        enableUnwritableSSD = false,
        noFeaturePreference = "none",
        volumeSpaceUnits = "all",
        securityCapableOnly = false,
        capacityPreservationUsage = new {
          retentionType = "unknown",
          retentionAmount = new {
            percentage = 0
          }
        },
        allowNonOptimalCandidates = true,
        protectionInformationCapableDriveType = "unknown",
      };
      string jsonData = JsonConvert.SerializeObject(jsonObject, Formatting.Indented);
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/symbol/getVolumeCandidates", new string[] { "0" }, jsonData);
      var r = tcs.Task.Result;
      if (r.Error) {
        return false;
      }
      try {
        // The reply is wrapped as a property so it can be read into SSVolumeCandidatesR. For
        // example, Data {"returnCode":"ok",...} becomes { "VolumeCandidates":
        // {"returnCode":"ok",...}}.
        var data = System.Text.Json.JsonSerializer.Deserialize<SSVolumeCandidatesR>("{ \"VolumeCandidates\": " + r.Data + "}");
        // A reply without a transport error can still carry a non-ok returnCode. That case is
        // reported with the code in LastError.
        if (data.VolumeCandidates.returnCode != "ok") {
          LastError = "Error getting volume candidates: " + data.VolumeCandidates.returnCode;
          return false;
        }
        volumeCandidates = data.VolumeCandidates.volumeCandidate;
      } catch(System.Text.Json.JsonException ex) {
        LastError = "Error parisng VolumeCandidatesR json data: " + ex.Message + ". Data: " + r.Data.GetStringPrefix(50);
        return false;
      }
      return true;
    }
    /// <summary>
    /// Success here, like in the other configuration posts, means only that the response has no
    /// Error flag. The body is not checked for an ok status.
    /// </summary>
    public bool SetStorageArrayName(string name) {
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/configuration", new string[] { "0" }, "{ \"name\": \"" + name + "\" }");
      var r = tcs.Task.Result;
      return !r.Error;
    }
    public bool SetStorageArrayPassword(string curAdminPW, string newAdminPW) {
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/configuration", new string[] { "0" }, "{ \"currentAdminPassword\": " + JsonConvert.ToString(curAdminPW) + ", \"adminPassword\": true, \"newPassword\": " + JsonConvert.ToString(newAdminPW) + " }");
      var r = tcs.Task.Result;
      return !r.Error;
    }
    /// <summary>
    /// A null or empty CHAP password skips the length check. Because string concatenation turns
    /// null into an empty string, the request is then sent with an empty chapSecret.
    /// </summary>
    public bool SetChapPassword(string adminPW, string chapPW) {
      bool changePassword = !String.IsNullOrEmpty(chapPW);
      if (changePassword) {
        // Accepts lengths 12 to 57 inclusive. For example, an 11-character password is rejected
        // locally with no request sent.
        if(chapPW.Length < 12 || chapPW.Length > 57) {
          LastError = "CHAP password must be between 12 and 57 characters long";
          return false;
        }
      }
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/iscsi/target-settings", new string[] { "0" }, "{\"enableChapAuthentication\":true, \"chapSecret\":\"" + chapPW + "\"}");
      var r = tcs.Task.Result;
      return !r.Error;
    }
    /// <summary>
    /// Looks up the iSCSI host interface on the chosen controller by channel, then posts a settings
    /// object. Only address, mask and gateway can be filled in. Every other setting is sent as an
    /// empty array.
    /// </summary>
    public bool SetIscsiInterfaceProperties(int channel, string ip, string subnetmask, string gateway, string maxSpeed, bool alternateController) {
      var ctrl = alternateController ? ValueCollection.GetAlternateController() : ValueCollection.GetCurrentController();
      if (ctrl == null) {
        LastError = "Controller not found";
        return false;
      }
      string iscsiInterfaceRef = "";
      // The first iSCSI host interface whose channel matches wins. If none matches, the reference
      // stays empty and the method fails before sending.
      foreach (var ni in ctrl.hostInterfaces) {
        if (ni.interfaceType == "iscsi" && ni.iscsi.channel == channel) {
          iscsiInterfaceRef = ni.iscsi.interfaceRef;
          break;
        }
      }
      if (String.IsNullOrEmpty(iscsiInterfaceRef)) {
        LastError = "Interface not found";
        return false;
      }
      var sb = new StringBuilder();
      sb.Append("{ \"settings\": { \"ipv4Enabled\": [],");
      if (!String.IsNullOrEmpty(gateway)) {
        sb.Append(" \"ipv4GatewayAddress\": [\"" + gateway + "\"],");
      } else {
        sb.Append(" \"ipv4GatewayAddress\": [],");
      }
      if (!String.IsNullOrEmpty(ip)) {
        sb.Append(" \"ipv4Address\": [\"" + ip + "\"],");
      } else {
        sb.Append(" \"ipv4Address\": [],");
      }
      if (!String.IsNullOrEmpty(subnetmask)) {
        sb.Append(" \"ipv4SubnetMask\": [\"" + subnetmask + "\"],");
      } else {
        sb.Append(" \"ipv4SubnetMask\": [],");
      }
      sb.Append("\"ipv4AddressConfigMethod\": [],\"ipv4VlanId\": [],\"ipv4OutboundPacketPriority\": [],\"ipv6Enabled\": [],\"ipv6LocalAddresses\": [],\"ipv6RoutableAddresses\": [],\"ipv6PortRouterAddress\": [],\"ipv6AddressConfigMethod\": [],\"ipv6OutboundPacketPriority\": [],\"ipv6VlanId\": [],\"maximumInterfaceSpeed\": [],\"tcpListenPort\": [],\"maximumFramePayloadSize\": [],\"ipv6HopLimit\": [],\"ipv6NdReachableTime\": [],\"ipv6NdRetransmitTime\": [],\"ipv6NdStaleTimeout\": [],\"ipv6DuplicateAddressDetectionAttempts\": []},");
      sb.Append("\"iscsiInterface\": \"" + iscsiInterfaceRef + "\"}");
      string jsonData = sb.ToString();
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/symbol/setIscsiInterfaceProperties", new string[] { "0" }, jsonData);
      var r = tcs.Task.Result;
      return IsSuccess(r);
    }
    /// <summary>
    /// Finds the first Ethernet management interface on the chosen controller whose channel
    /// matches. It always requests static IPv4 and stateless IPv6, and adds only the address fields
    /// that are non-empty.
    /// </summary>
    public bool SetMgmtInterfaceProperties(int channel, string ip, string subnetmask, string gateway, bool alternateController) {
      var ctrl = alternateController ? ValueCollection.GetAlternateController() : ValueCollection.GetCurrentController();
      if (ctrl == null) {
        LastError = "Controller not found";
        return false;
      }
      string controllerRef = ctrl.controllerRef;
      string interfaceRef = "";
      foreach (var ni in ctrl.netInterfaces) {
        if (ni.interfaceType == "ethernet" && ni.ethernet.channel == channel) {
          interfaceRef = ni.ethernet.interfaceRef;
          break;
        }
      }
      if (String.IsNullOrEmpty(interfaceRef)) {
        LastError = "Interface not found";
        return false;
      }
      var sb = new StringBuilder();
      sb.Append("{\"controllerRef\": \"" + controllerRef + "\", \"interfaceRef\": \"" + interfaceRef + "\", \"ipv4AddressConfigMethod\": \"configStatic\", \"ipv6AddressConfigMethod\": \"configStateless\"");
      if (!String.IsNullOrEmpty(ip)) {
        sb.Append(", \"ipv4Address\": \"" + ip + "\"");
      }
      if (!String.IsNullOrEmpty(subnetmask)) {
        sb.Append(", \"ipv4SubnetMask\": \"" + subnetmask + "\"");
      }
      if (!String.IsNullOrEmpty(gateway)) {
        sb.Append(", \"ipv4GatewayAddress\": \"" + gateway + "\"");
      }
      string jsonData = sb.ToString() + "}";
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/configuration/ethernet-interfaces", new string[] { "0" }, jsonData);
      var r = tcs.Task.Result;
      return !r.Error;
    }
    /// <summary>
    /// The result is judged by IsSuccess, so a reply body without an ok token counts as failure.
    /// </summary>
    public bool SetToFactoryDefault() {
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/symbol/resetSAConfiguration", new string[] { "0" }, "{ \"all\" }");
      var r = tcs.Task.Result;
      return IsSuccess(r);
    }
    // subsystem wide cache params
    const uint c_cacheBlkSize        = 32768;
    const uint c_demandFlushThreshold = 80; //%
    const uint c_demandFlushAmount = 80; // %
    const bool c_enableReadCaching = true;
    const bool c_enableWriteCaching = true;
    const bool c_enableWriteCachingWithoutBatteries = true;
    const bool c_enableWriteCachingWithMirroring = false;
    const bool c_enableWriteCachingWithMirroringForFullDuplex = true;
    const bool c_enableDynamicReadPrefetch = true;
    /// <summary>
    /// Only the block size and the two demand-flush percentages are sent. Note the order: the
    /// amount goes into placeholder {1} and the threshold into {2}.
    /// </summary>
    public bool SetCacheParams() {
      string jsonData = string.Format(
        "{{ \"cacheBlkSize\": {0}, \"demandFlushAmount\": {1}, \"demandFlushThreshold\": {2} }}",
        c_cacheBlkSize,
        c_demandFlushAmount,
        c_demandFlushThreshold
      );
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/symbol/setSACacheParams", new string[] { "0" }, jsonData);
      var r = tcs.Task.Result;
      return IsSuccess(r);
    }
    /// <summary>
    /// The boolean is written in lower case, for example true becomes "True" and then "true", so
    /// the body is valid JSON.
    /// </summary>
    public bool SetAutoLoadBalancing(bool enable) {
      if (m_eSeriesDevice.CancelSetup == true) {
        return false;
      }
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/symbol/setAutoLoadBalancing", new string[] { "0" }, "{ \"enableAutoLoadBalancing\": " + enable.ToString().ToLower() + " }");
      var r = tcs.Task.Result;
      return IsSuccess(r);
    }
    public bool SetDiskPoolReservedDriveCount(string volumeGroupRef, ulong newDriveCount) {
      string jsonData = string.Format(
         "{{ \"volumeGroupRef\": \"{0}\", \"newDriveCount\": {1} }}",
         volumeGroupRef,
         newDriveCount
       );
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/symbol/setDiskPoolReservedDriveCount", new string[] { "0" }, jsonData);
      var r = tcs.Task.Result;
      return IsSuccess(r);
    }
    /// <summary>
    /// Applies fixed cache settings to one volume. Mirroring is enabled only when the
    /// storage-system data exists and reports multipathing support. The cache flush modifier keeps
    /// the volume's current value.
    /// </summary>
    bool SetVolumeOptions(SSVolume volume) {
      var volumeCacheParamsObject = new VolumeCacheParamsUpdateDescriptor {
        volumeRef = volume.volumeRef,
        cwob = true,
        mirrorEnable = m_valueCollection.ESeriesIscsiStorageSystem != null && m_valueCollection.ESeriesIscsiStorageSystem.SupportsMultipathing == true,
        readCacheEnable = true,
        writeCacheEnable = true,
        cacheFlushModifier = volume.cache.cacheFlushModifier,
        readAheadMultiplier = 1
      };
      string jsonData = JsonConvert.SerializeObject(volumeCacheParamsObject, Formatting.Indented);
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/symbol/setVolumeCacheParams", new string[] { "0" }, jsonData);
      var r = tcs.Task.Result;
      return IsSuccess(r);
    }
    /// <summary>
    /// The same group reference body goes to one of two endpoints, chosen by whether the group is a
    /// disk pool.
    /// </summary>
    public bool DeleteVolumeGroup(string volumeGroupRef, bool isStoragePool) {
      var cmd = isStoragePool ? "/storage-systems/{0}/symbol/deleteDiskPool" : "/storage-systems/{0}/symbol/deleteVolumeGroup";
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest(cmd, new string[] { "0" }, "\"" + volumeGroupRef + "\"");
      var r = tcs.Task.Result;
      return IsSuccess(r);
    }
    public bool DeleteVolumeFromGroup(string volumeRef, bool deleteGroupOnLastVolDeletion) {
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/symbol/deleteVolumeFromGroup", new string[] { "0" }, "{ \"volumeRef\": \"" + volumeRef + "\", \"deleteGroupOnLastVolDeletion\": " + deleteGroupOnLastVolDeletion.ToString().ToLower() + " }");
      var r = tcs.Task.Result;
      return IsSuccess(r);
    }
    public bool DeleteLUNMapping(string lunMappingRef) {
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/symbol/deleteLUNMapping", new string[] { "0" }, "\"" + lunMappingRef + "\"");
      var r = tcs.Task.Result;
      return IsSuccess(r);
    }
    /// <summary>
    /// Returns false without sending when setup is cancelled. Otherwise it posts either a disk-pool
    /// or a volume-group creation descriptor built from the same candidate.
    /// </summary>
    public bool CreateVolumeGroup(VolumeCandidate vgCandidate, string vgLabel, int raidLevel) {
      if (m_eSeriesDevice.CancelSetup == true) {
        return false;
      }
      // With raidLevel 7, the candidate's type is overwritten to "diskPool" before it is
      // serialized. This changes the caller's candidate object.
      if (raidLevel == 7) {
        vgCandidate.volumeCandidateData.type = "diskPool";
        var diskPoolCreationDescriptor = new DiskPoolCreationDescriptor {
          candidate = vgCandidate,
          label = vgLabel,
          poolUtilizationWarningThreshold = 0,
          poolUtilizationCriticalThreshold = 0,
          backgroundOperationPriority = "useDefault",
          criticalReconstructPriority = "useDefault",
          degradedReconstructPriority = "useDefault"
        };
        string jsonData = JsonConvert.SerializeObject(diskPoolCreationDescriptor, Formatting.Indented);
        var tcs = new TaskCompletionSource<SANClientResponse>();
        requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
        Client.SendPostRequest("/storage-systems/{0}/symbol/createDiskPool", new string[] { "0" }, jsonData);
        var r = tcs.Task.Result;
        return IsSuccess(r);
      } else {
        var volumeGroupCreationDescriptor = new VolumeGroupCreationDescriptor {
          candidate = vgCandidate,
          label = vgLabel
        };
        string jsonData = JsonConvert.SerializeObject(volumeGroupCreationDescriptor, Formatting.Indented);
        var tcs = new TaskCompletionSource<SANClientResponse>();
        requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
        Client.SendPostRequest("/storage-systems/{0}/symbol/createVolumeGroup", new string[] { "0" }, jsonData);
        var r = tcs.Task.Result;
        return IsSuccess(r);
      }
    }
    /// <summary>
    /// Creates the volume on the current controller with a fixed 262144 segment size. It then
    /// reloads all values to find the new volume and apply cache options. This needs initial values
    /// already loaded, because GetCurrentController is read directly here.
    /// </summary>
    public bool CreateVolume(VolumeCandidate volumeCandidate, string volumeLabel, ulong volumeSizeByte) {
      var volumeCreationDescriptor = new VolumeCreationDescriptor {
        candidate = volumeCandidate,
        label = volumeLabel,
        manager = ValueCollection.GetCurrentController().controllerRef,
        capacity = volumeSizeByte.ToString(),
        segmentSize = 262144,
        readAhead = 1,
        writeZeros = false,
        noMapping = false,
        volumeGroupLabel = "",
        protectionType = "type0Protection"
      };
      string jsonData = JsonConvert.SerializeObject(volumeCreationDescriptor, Formatting.Indented);
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/symbol/createVolume", new string[] { "0" }, jsonData);
      var r = tcs.Task.Result;
      if (IsSuccess(r) == false) {
        return false;
      }
      // Clearing makes CheckLoadInitialValues run the full queue again, so the new volume appears
      // in ValueCollection.Volumes.
      ValueCollection.Clear();
      if (CheckLoadInitialValues() == false) {
        return false;
      }
      // The first volume whose label matches gets the cache options. If no volume has that label,
      // the method fails even though the volume was created.
      foreach (var v in ValueCollection.Volumes.Volumes) {
        if (v.label == volumeLabel) {
          return SetVolumeOptions(v);
        }
      }
      LastError = "No modification priority set (volume " + volumeLabel + " not found)";
      return false;
    }
    /// <summary>
    /// A count of zero succeeds without any request or cancel check. Otherwise it chooses available
    /// drives of the largest usable capacity, in collection order.
    /// </summary>
    public bool AssignHotSpares(uint hotSpareCount) {
      if (hotSpareCount == 0) {
        return true;
      }
      if (m_eSeriesDevice.CancelSetup == true) {
        return false;
      }
      var hotSpareDriveRefList = new List<string>();
      // First pass finds the largest usable capacity among all drives, including those that are
      // not available.
      ulong maxDriveCapacity = 0;
      foreach (var drive in ValueCollection.Drives.Drives) {
        ulong cap = drive.usableCapacity.ToUInt64();
        if (maxDriveCapacity < cap) {
          maxDriveCapacity = cap;
        }
      }
      // Because no drive exceeds the maximum, >= here means equal. For example, capacities 4, 8, 8
      // with count 2 pick both 8-capacity drives if both are available.
      foreach (var drive in ValueCollection.Drives.Drives) {
        if (hotSpareDriveRefList.Count < hotSpareCount && drive.available == true && drive.usableCapacity.ToUInt64() >= maxDriveCapacity) {
          hotSpareDriveRefList.Add(drive.driveRef);
        }
      }
      // Reports the shortfall. For example, 3 requested and 1 found gives "2 hot spare candidates
      // missing".
      if (hotSpareDriveRefList.Count < hotSpareCount) {
        LastError = String.Format("{0} hot spare candidates missing", hotSpareCount - hotSpareDriveRefList.Count);
        return false;
      }
      // Builds a JSON array of quoted drive references, separated by commas. The counter i is used
      // to put a comma before each element except the first.
      var sb = new StringBuilder();
      sb.Append("{ \"driveRef\": [");
      int i = 0;
      foreach (var r in hotSpareDriveRefList) {
        if (i > 0) {
          sb.Append(",");
        }
        sb.Append("\"" + r + "\"");
        ++i;
      }
      sb.Append("]}");
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/symbol/assignSpecificDrivesAsHotSpares", new string[] { "0" }, sb.ToString());
      var r1 = tcs.Task.Result;
      return IsSuccess(r1);
    }
    /// <summary>
    /// Sends every reference in driveRefList to be released as a hot spare.
    /// </summary>
    public bool DeassignHotSpares(List<string> driveRefList, uint hotSpareCount) {
      if (m_eSeriesDevice.CancelSetup == true) {
        return false;
      }
      if (hotSpareCount > driveRefList.Count) {
        hotSpareCount = (uint)driveRefList.Count;
      }
      var sb = new StringBuilder();
      sb.Append("{ \"driveRef\": [");
      int i = 0;
      foreach (var r in driveRefList) {
        if (i > 0) {
          sb.Append(",");
        }
        sb.Append("\"" + r + "\"");
        ++i;
      }
      sb.Append("]}");
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/symbol/deassignDrivesAsHotSpares", new string[] { "0" }, sb.ToString());
      var r1 = tcs.Task.Result;
      return IsSuccess(r1);
    }
    /// <summary>
    /// Builds the expansion body from the descriptor's group reference and drive list, using the
    /// same comma-joining as the hot-spare methods.
    /// </summary>
    public bool ExpandDiskPool(DiskPoolExpansionDescriptor dped) {
      var sb = new StringBuilder();
      sb.Append("{\r\n  \"volumeGroupRef\": \"" + dped.volumeGroupRef + "\", \"driveRef\": [");
      int i = 0;
      foreach(var dr in dped.driveRef) {
        if(i > 0) {
          sb.Append(",");
        }
        sb.Append("\"" + dr +"\"");
        ++i;
      }
      sb.Append("]}");
      var tcs = new TaskCompletionSource<SANClientResponse>();
      requestCallback = (SANClientResponse response) => { tcs.SetResult(response); };
      Client.SendPostRequest("/storage-systems/{0}/symbol/startDiskPoolExpansion", new string[] { "0" }, sb.ToString());
      var r = tcs.Task.Result;
      return IsSuccess(r);
    }
    /// <summary>
    /// Treats a response as successful when it has no error and either an empty body or a body
    /// containing the quoted token "ok" anywhere. For example, {"returnCode":"ok"} passes and
    /// {"returnCode":"error"} fails.
    /// </summary>
    bool IsSuccess(SANClientResponse response) {
      if (response.Error == true) {
        return false;
      }
      if (string.IsNullOrEmpty(response.Data)) {
        return true;
      }
      return response.Data.Contains("\"ok\"");
    }
  }
}

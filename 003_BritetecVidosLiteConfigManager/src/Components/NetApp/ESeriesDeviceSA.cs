/*
 * Drives a storage array through two client containers, one for the controller reached by connect
 * and one for its partner controller, to read its configuration and to run a guided setup or a
 * soft reset. Read calls load the primary container's cached value collection on demand, and setup
 * and reset clear that cache between steps so each step sees the state the previous step left.
 * doSetup checks the RAID level, reads system data, checks the alternate controller, adjusts hot
 * spares, builds volume groups or disk pools, sets pool reserve counts and then fills the free
 * space with volumes spread over both controllers. doSoftReset deletes the groups, sets hot spares
 * to zero and calls SetCacheParams. Progress and text go to callback objects stored at the start
 * of those calls, and errors from both containers land in one shared last-error string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Components.NetApp.SANtricity;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
  /// <summary>
  /// Most interface calls forward to the primary container; the alternate container is connected
  /// only inside setup and reset, through GetAlternateClient.
  /// </summary>
  public class ESeriesDeviceSA : IESeriesDevice, IDisposable
  {
    #region members
    /// <summary>
    /// Primary client; its ValueCollection is the cache that the read methods and the setup steps
    /// consult.
    /// </summary>
    private SANtricityClientContainer m_clientContainer;
    /// <summary>
    /// Second client for the partner controller, needed to delete and create volumes that the
    /// partner controller owns; KillClient is called on it between steps.
    /// </summary>
    private SANtricityClientContainer m_clientContainerAlternate;
    
    /// <summary>
    /// Set by cancelSetup and read before each volume creation; every return path of doSetup sets
    /// it back to false.
    /// </summary>
    private bool m_cancelSetup;
    /// <summary>
    /// Stored at the start of doSetup; the SendSC helpers do nothing while it is null, so text and
    /// progress outside a setup are dropped.
    /// </summary>
    private SetupCallbacks m_cbs;
    /// <summary>
    /// Held only for the duration of doSoftReset so SendSoftResetProgress can report percentages.
    /// </summary>
    private SoftResetCallback m_src;
    /// <summary>
    /// Result of the last isDualControllerStorageArray call, exposed through
    /// IsDualControllerStorageArrayC.
    /// </summary>
    private bool m_isDualControllerStorageArray;

    private const ulong KB = 1024;
    private const ulong MB = 1024 * 1024;
    private const ulong GB = 1024 * 1024 * 1024;
    /// <summary>
    /// TB and PB need the UL suffix because 1024 to the fourth power does not fit in an int, while
    /// GB (2^30) still does.
    /// </summary>
    private const ulong TB = 1024UL * 1024 * 1024 * 1024;
    private const ulong PB = 1024UL * 1024 * 1024 * 1024 * 1024;
    #endregion

    #region interface members

    public bool CancelSetup => m_cancelSetup;
    public bool IsDualControllerStorageArrayC => m_isDualControllerStorageArray;

    #endregion

    #region construction/destruction
    /// <summary>
    /// Shared by both containers through their lastError events, so getLastError returns whichever
    /// error was reported most recently by either client or by this class.
    /// </summary>
    private string m_lastError = "";

    public ESeriesDeviceSA()
    {
      // Both handlers write into the same field, so a later error from the alternate client
      // overwrites an earlier primary one.
      m_clientContainer = new SANtricityClientContainer(this);
      m_clientContainer.lastError += s => { m_lastError = s; };
      m_clientContainerAlternate = new SANtricityClientContainer(this);
      m_clientContainerAlternate.lastError += s => { m_lastError = s; };
    }

    /// <summary>
    /// Disposes both containers; the alternate one is disposed even if it never connected.
    /// </summary>
    public void Dispose()
    {
      m_clientContainer.Dispose();
      m_clientContainerAlternate.Dispose();
    }
    #endregion

    #region IESeriesDevice interface
    /// <summary>
    /// Only the primary client is connected here; the alternate client is connected later from the
    /// primary's stored password.
    /// </summary>
    public bool connect(string ip, string passwd)
    {
      return m_clientContainer.Connect(ip, passwd);
    }

    public void disconnect()
    {
      m_clientContainer.KillClient();
    }

    public string getLastError()
    {
      return m_lastError;
    }

    public string getIp()
    {
      return m_clientContainer.Ip;
    }

    /// <summary>
    /// submodelId stays 0 when the cache cannot be loaded or the current controller is not found.
    /// </summary>
    public bool getSubmodelId(out int submodelId)
    {
      submodelId = 0;
      if (!m_clientContainer.CheckLoadInitialValues()) return false;

      SSController ctrl = m_clientContainer.ValueCollection.GetCurrentController();
      if (ctrl == null) return false;
      submodelId = GuardedConvert.ToInt32(ctrl.boardSubmodelID);
      return true;
    }

    /// <summary>
    /// Returns one port result per controller, ordered by controller slot; an empty list means the
    /// cache could not be loaded or no controller data exists.
    /// </summary>
    public List<IPortResult> getPortInformation()
    {
      if (!m_clientContainer.CheckLoadInitialValues()) return new List<IPortResult>();
      if (m_clientContainer.ValueCollection.Controllers == null ||
          m_clientContainer.ValueCollection.Controllers.Controllers == null) return new List<IPortResult>();

      SortedList<int, IPortResult> sortResultlist = new SortedList<int, IPortResult>();

      foreach (SSController ctrl in m_clientContainer.ValueCollection.Controllers.Controllers)
      {
        // SortedList keys on slot, so results come out in slot order, and two controllers
        // reporting the same slot make Add throw an ArgumentException.
        sortResultlist.Add(ctrl.physicalLocation.slot, GetPortResult(ctrl));
      }

      List<IPortResult> result = new List<IPortResult>();
      foreach (var pair in sortResultlist)
      {
        result.Add(pair.Value);
      }

      return result;
    }

    /// <summary>
    /// Picks the partner controller when alternateController is true, otherwise the controller the
    /// client is connected to.
    /// </summary>
    public bool getPortInformation(out IPortResult result, bool alternateController)
    {
      result = null;
      if (!m_clientContainer.CheckLoadInitialValues()) return false;

      //get the controller
      SSController ctrl = alternateController ? m_clientContainer.ValueCollection.GetAlternateController() : m_clientContainer.ValueCollection.GetCurrentController();
      if (ctrl == null) return false;

      result = GetPortResult(ctrl);

      return true;
    }

    /// <summary>
    /// Builds a port result with the controller slot, its iSCSI ports ordered by channel and its
    /// named ethernet management ports ordered by channel.
    /// </summary>
    private IPortResult GetPortResult(SSController controller)
    {
      PortResultSA res = new PortResultSA();

      //ctrler slot
      res.ControllerSlot = controller.physicalLocation.slot;

      //iscsi ports
      if (controller.hostInterfaces != null)
      {
        // Keyed by channel for ordering; a duplicate channel makes Add throw.
        SortedList<int, IISCSIInterface> resIscsi = new SortedList<int, IISCSIInterface>();
        foreach (HostInterface hif in controller.hostInterfaces)
        {
          if (hif.interfaceType != "iscsi") continue;
          if (hif.iscsi == null) continue;
          resIscsi.Add(hif.iscsi.channel, new ISCSIInterfaceSA(hif.iscsi, m_clientContainer.ValueCollection, controller.physicalLocation.slot));
        }

        foreach (var pair in resIscsi)
        {
          res.IscsiPort.Add(pair.Value);
        }
      }

      //mgmt ports
      if (controller.netInterfaces != null)
      {
        SortedList<int, IManagementInterface> resMgmt = new SortedList<int, IManagementInterface>();
        foreach (NetInterface nif in controller.netInterfaces)
        {
          if (nif.interfaceType != "ethernet") continue;
          if (nif.ethernet == null) continue;
          // Ethernet interfaces without an interface name are skipped and never reported as
          // management ports.
          if (string.IsNullOrEmpty(nif.ethernet.interfaceName)) continue;
          resMgmt.Add(nif.ethernet.channel, new ManagementInterfaceSA(nif.ethernet));
        }

        foreach (var pair in resMgmt)
        {
          res.MgmtPort.Add(pair.Value);
        }
      }

      return res;
    }

    /// <summary>
    /// Maps the connected controller to "A" or "B" by comparing slots: the lower slot is "A", so
    /// with slots 1 and 2, connecting to slot 2 gives "B".
    /// </summary>
    public string getConnectedSlot()
    {
      //only one controller known
      if (!m_clientContainer.ValueCollection.IsDualControllerSystem) return "A";

      SSController ctrlCurrent  = m_clientContainer.ValueCollection.GetCurrentController();
      SSController ctrlAlternate = m_clientContainer.ValueCollection.GetAlternateController();

      // An unknown current controller yields an empty string, while an unknown partner falls back
      // to "A".
      if (ctrlCurrent == null) return "";
      if (ctrlAlternate == null) return "A";

      if (ctrlCurrent.physicalLocation.slot > ctrlAlternate.physicalLocation.slot) return "B";
      return "A";
    }

    public bool getSystemInformation(out IESeriesIscsiStorageSystem storage)
    {

      // Refuses to answer unless the client reports Connected, before trying to load the cache.
      if (m_clientContainer == null || m_clientContainer.Status != SANtricityClient.StatusEn.Connected)
      {
        storage = null;
        return false;
      }

      if (!m_clientContainer.CheckLoadInitialValues())
      {
        // m_lastError already set
        storage = null;
        return false;
      }
      // Hands out the cached system object, so it reflects the state of the last cache load.
      storage = m_clientContainer.ValueCollection.ESeriesIscsiStorageSystem;

      return storage != null;
    }

    public bool getVolumesOfController(bool alternateController, out List<int> luns)
    {
      luns = null;
      return false;
    }

    public string getPassword()
    {
      string pw = "";
      // Use passes the plain text of the secure password to the callback, and the lambda copies it
      // into pw so it can be returned.
      SecureStringTools.Use(m_clientContainer.Password, p => { pw = p; });
      return pw;
    }

    /// <summary>
    /// Looks up the channel-1 ethernet interface of the chosen controller only to confirm it
    /// exists, then sets the gateway through management channel 1 with empty IP and subnet mask
    /// strings.
    /// </summary>
    public bool setControllerGateway(string gateway, bool alternateController)
    {
      SSController ctrl = alternateController ? m_clientContainer.ValueCollection.GetAlternateController() : m_clientContainer.ValueCollection.GetCurrentController();
      if (ctrl == null)
      {
        m_lastError = "Controller not found";
        return false;
      }

      string ctrlRef = ctrl.controllerRef;

      string intRef = "";

      // get the valid interface reference
      foreach (NetInterface nif in ctrl.netInterfaces)
      {
        if (nif.interfaceType != "ethernet") continue;
        // Channel 1 is the only channel accepted here, and it matches the channel later passed to
        // setMgmtInterfaceProperties.
        if (nif.ethernet.channel != 1) continue;

        intRef = nif.ethernet.interfaceRef;
        break;
      }
      if (string.IsNullOrEmpty(intRef))
      {
        m_lastError = "Interface not found";
        return false;
      }

      return setMgmtInterfaceProperties(1, "", "", gateway, alternateController);
    }

    public bool setStorageArrayName(string name)
    {
      return m_clientContainer.SetStorageArrayName(name);
    }

    /// <summary>
    /// Succeeds only if both the password change and a fresh login with the new password work.
    /// </summary>
    public bool setStorageArrayPassword(string curAdminPW, string newAdminPW)
    {
      if (!m_clientContainer.SetStorageArrayPassword(curAdminPW, newAdminPW))
        return false;

      //connect to the device with the new password to ensure that the password has been changed
      return connect(m_clientContainer.Ip, newAdminPW);
    }

    public bool setChapPassword(string adminPW, string chapPW)
    {
      return m_clientContainer.SetChapPassword(adminPW, chapPW);
    }

    public bool setIscsiInterfaceProperties(int channel, string ip, string subnetmask, string gateway, string maxSpeed, bool alternateController)
    {
      return m_clientContainer.SetIscsiInterfaceProperties(channel, ip, subnetmask, gateway, maxSpeed, alternateController);
    }

    /// <summary>
    /// Passes an empty gateway string to the five-argument overload.
    /// </summary>
    public bool setMgmtInterfaceProperties(int channel, string ip, string subnetmask, bool alternateController)
    {
      return setMgmtInterfaceProperties(channel, ip, subnetmask, "", alternateController);
    }

    public bool setMgmtInterfaceProperties(int channel, string ip, string subnetmask, string gateway, bool alternateController)
    {
      return m_clientContainer.SetMgmtInterfaceProperties(channel, ip, subnetmask, gateway, alternateController);
    }

    public bool setToFactoryDefault()
    {
      return m_clientContainer.SetToFactoryDefault();
    }

    public bool isDualControllerStorageArray(out bool result)
    {
      // The cached flag is reset first, so any failure leaves IsDualControllerStorageArrayC false.
      result = m_isDualControllerStorageArray = false;

      if (!m_clientContainer.CheckLoadInitialValues()) return false;
      if (m_clientContainer.ValueCollection.ESeriesIscsiStorageSystem == null) return false;

      result = m_clientContainer.ValueCollection.ESeriesIscsiStorageSystem.IsDualControllerSystem;
      m_isDualControllerStorageArray = result;

      return true;
    }

    /// <summary>
    /// Reads the cached graph without loading it, so it depends on an earlier call having filled
    /// the cache; when data is missing it returns false with enabled false.
    /// </summary>
    public bool isChapEnabled(out bool enabled)
    {
      enabled = false;

      if (m_clientContainer.ValueCollection.Graph.storagePoolBundle == null) return false;
      if (m_clientContainer.ValueCollection.Graph.storagePoolBundle.target == null) return false;

      // Each iSCSI target overwrites enabled, so the result reflects the last iSCSI target in the
      // list; CHAP counts as enabled when its first auth method exists and is not "none".
      foreach (Target target in m_clientContainer.ValueCollection.Graph.storagePoolBundle.target)
      {
        if (target.@alias.ioInterfaceType != "iscsi") continue;

        if (target.configuredAuthMethods == null ||
            target.configuredAuthMethods.authMethodData == null ||
            target.configuredAuthMethods.authMethodData.Count == 0 ||
            target.configuredAuthMethods.authMethodData[0].authMethod == "none")
          enabled = false;
        else
          enabled = true;
      }

      // Returns enabled itself, so false covers both "no data" and "CHAP off".
      return enabled;
    }

    public bool supportsMultipathing(out bool result)
    {
      result = false;
      if (!m_clientContainer.CheckLoadInitialValues()) return false;
      if (m_clientContainer.ValueCollection.ESeriesIscsiStorageSystem == null) return false;

      result = m_clientContainer.ValueCollection.ESeriesIscsiStorageSystem.SupportsMultipathing;
      return true;
    }

    /// <summary>
    /// Reset runs in a fixed order, each step only if the earlier ones succeeded: group deletion
    /// reports 0 to 98 percent, hot spares set to zero reports 99 and SetCacheParams reports 100.
    /// </summary>
    public bool doSoftReset(SoftResetCallback src, string alternateIP)
    {
      m_src = src;
      Log("");
      Log("Starting soft reset...");

      bool res = DeleteVolumeGroups(alternateIP);
      if (res)
      {
        // A target of zero hot spares makes SetHotSpares deassign every current hot spare.
        res = SetHotSpares(0);
        if (res)
          SendSoftResetProgress(99);
      }

      if (res)
      {
        res = m_clientContainer.SetCacheParams();
        if (res)
          SendSoftResetProgress(100);
      }

      Log("Soft reset finished");
      Log("");
      // Clears the callback so later calls to SendSoftResetProgress report nothing.
      m_src = null;

      return res;
    }

    /// <summary>
    /// Runs the setup steps in order and stops at the first failure, reporting it through the
    /// output and progress callbacks and returning false.
    /// </summary>
    public bool doSetup(SetupSettings settings, SetupCallbacks cbs, string alternateIP)
    {
      m_cbs = cbs;
      Log("");
      Log("Starting setup...");
      Log("Management IP address: " + m_clientContainer.Ip);

      // Only levels 5, 6 and 7 are accepted; level 7 takes the disk pool path in the steps below.
      if (settings.RaidLevel != 5 &&
          settings.RaidLevel != 6 &&
          settings.RaidLevel != 7)
      {
        m_lastError = "Invalid raid level provided";
        SendSCOutput(m_lastError);
        SendSCProgress(WorkingStep.retrieveSystemInfo, WorkingStepStatus.error);
        m_cbs = null;
        m_cancelSetup = false;
        return false;
      }

      SendSCProgress(WorkingStep.retrieveSystemInfo, WorkingStepStatus.working);
      SendSCOutput("Retrieving system information...");
      m_cancelSetup = false;
      // Clearing the cache forces getSystemInformation to reload current data from the array.
      m_clientContainer.ValueCollection.Clear();
      if (!getSystemInformation(out IESeriesIscsiStorageSystem storage))
      {
        SendSCOutput(m_lastError);
        SendSCProgress(WorkingStep.retrieveSystemInfo, WorkingStepStatus.error);
        m_cbs = null;
        m_cancelSetup = false;
        return false;
      }

      // Connecting to the partner here checks the alternate IP early; the connection is dropped
      // again before volume groups are created.
      if (!GetAlternateClient(alternateIP))
      {
        SendSCOutput(m_clientContainerAlternate.LastError);
        SendSCProgress(WorkingStep.retrieveSystemInfo, WorkingStepStatus.error);
        m_cancelSetup = false;
        return false;
      }

      SendSCOutput("System information retrieved");
      SendSCProgress(WorkingStep.retrieveSystemInfo, WorkingStepStatus.finished);

      SendSCProgress(WorkingStep.assignHotspares, WorkingStepStatus.working);
      // Hot spares are only adjusted for levels 5 and 6; a disk pool setup leaves them untouched.
      if (settings.RaidLevel != 7)
      {
        if (!SetHotSpares(settings.HotSpareCount))
        {
          SendSCOutput(m_lastError);
          SendSCProgress(WorkingStep.assignHotspares, WorkingStepStatus.error);
          m_cbs = null;
          m_cancelSetup = false;
          return false;
        }
      }
      SendSCProgress(WorkingStep.assignHotspares, WorkingStepStatus.finished);

      SendSCProgress(WorkingStep.createNewVolGroups, WorkingStepStatus.working);
      // The alternate client is not needed for group creation and is reconnected inside
      // CreateVolumes.
      m_clientContainerAlternate.KillClient();

      //disable load balancing
      if ((supportsMultipathing(out bool mPath)) && mPath)
      {
        SendSCOutput("Disable Automatic Load Balancing...");
        if (!m_clientContainer.SetAutoLoadBalancing(false))
        {
          SendSCOutput(m_lastError);
          SendSCProgress(WorkingStep.createNewVolGroups, WorkingStepStatus.error);
          m_cbs = null;
          m_cancelSetup = false;
          return false;
        }
      }

      if (settings.RaidLevel != 7)
        SendSCOutput("Creating volume groups...");
      else
        SendSCOutput("Creating disk pool...");
      if (!CreateVolumeGroups(settings.RaidLevel))
      {
        SendSCOutput(m_lastError);
        SendSCProgress(WorkingStep.createNewVolGroups, WorkingStepStatus.error);
        m_cbs = null;
        m_cancelSetup = false;
        return false;
      }
      //recompute disk pool reservation
      if (!SetDiskPoolsReservedDriveCount())
      {
        SendSCOutput(m_lastError);
        SendSCProgress(WorkingStep.createNewVolGroups, WorkingStepStatus.error);
        m_cbs = null;
        m_cancelSetup = false;
        return false;
      }
      SendSCProgress(WorkingStep.createNewVolGroups, WorkingStepStatus.finished);

      SendSCProgress(WorkingStep.createNewVols, WorkingStepStatus.working);
      SendSCOutput("Creating volumes...");
      SendSCProgress(WorkingStep.createNewVols, WorkingStepStatus.working);
      // VolumeSizeMB is the requested volume size; the free space of each candidate is cut into
      // volumes of that size with the remainder in the last one.
      if (!CreateVolumes(settings.VolumeSizeMB, alternateIP))
      {
        SendSCOutput(m_lastError);
        SendSCProgress(WorkingStep.createNewVols, WorkingStepStatus.error);
        m_cancelSetup = false;
        return false;
      }
      SendSCProgress(WorkingStep.createNewVols, WorkingStepStatus.finished);

      m_cbs = null;
      m_cancelSetup = false;

      Log("Setup finished");
      Log("");

      return true;
    }

    public void cancelSetup()
    {
      m_cancelSetup = true;
    }

    public void updateCache()
    {
      m_clientContainer.ValueCollection.Clear();
    }
    #endregion

    #region private help func

    /// <summary>
    /// Returns false at once when the cache has no volume groups, so doSoftReset stops before
    /// touching hot spares.
    /// </summary>
    private bool DeleteVolumeGroups(string alternateIP)
    {
      if (m_clientContainer.ValueCollection.Graph.volumeGroups == null) return false;

      bool res = true;
      uint stepcount = 0;

      // First pass only counts steps for the progress bar: one per plain group, and for a disk
      // pool one per contained volume plus one for the pool itself.
      foreach (VolumeGroup vg in m_clientContainer.ValueCollection.Graph.volumeGroups.volumeGroup)
      {
        bool isDiskPool = vg.volumeGroupData != null && vg.volumeGroupData.type == "diskPool";

        //just count the real work
        if (!isDiskPool)
        {
          stepcount++;
        }
        else
        {
          string currentControllerRef = m_clientContainer.ValueCollection.GetCurrentController().controllerRef;
          string vgRef = vg.volumeGroupRef;

          foreach (var vol in m_clientContainer.ValueCollection.Volumes.Volumes)
          {
            if (vol.volumeGroupRef == vgRef)
            {
              stepcount++;
            }
          }
          stepcount++;
        }
      }

      const uint startpercentage = 0;
      const uint endpercentage = 98;

      // Guards against division by zero; with no steps the second loop has nothing to report
      // anyway.
      uint divideBy = stepcount == 0 ? 100u : stepcount;

      // The division is done on unsigned integers before the result becomes a double, so with 3
      // steps each step adds 98 / 3 = 32, giving 32, 64 and 96.
      double subpercentage = (endpercentage - startpercentage) / divideBy;
      double curPercentage = 0;
      foreach (VolumeGroup vg in m_clientContainer.ValueCollection.Graph.volumeGroups.volumeGroup)
      {
        bool isDiskPool = vg.volumeGroupData != null && vg.volumeGroupData.type == "diskPool";
        if (!isDiskPool)
        {
          // res is combined with &= so one failed deletion does not stop the remaining groups from
          // being deleted.
          res &= m_clientContainer.DeleteVolumeGroup(vg.volumeGroupRef, isDiskPool);
          SendSoftResetProgress((int)(curPercentage += subpercentage));
          continue;
        }
        // Disk pools need the partner client to delete volumes it owns, so it is connected anew
        // for every pool.
        if (!GetAlternateClient(alternateIP)) return false;

        string currentControllerRef = m_clientContainer.ValueCollection.GetCurrentController().controllerRef;
        string vgRef = vg.volumeGroupRef;

        //remove all the volumes first
        foreach (var vol in m_clientContainer.ValueCollection.Volumes.Volumes)
        {
          if (vol.volumeGroupRef == vgRef)
          {
            // Volumes are deleted through the controller that manages them: a currentManager equal
            // to the connected controller's ref goes to the primary client, anything else to the
            // alternate client.
            bool isOwnedByCurController = vol.currentManager == currentControllerRef;
            if (isOwnedByCurController)
            {
              res &= m_clientContainer.DeleteVolumeFromGroup(vol.volumeRef, false);
            }
            else
            {
              res &= m_clientContainerAlternate.DeleteVolumeFromGroup(vol.volumeRef, false);
            }

            SendSoftResetProgress((int)(curPercentage += subpercentage));
          }
        }

        // The pool is deleted after its volumes, which the loop above has already tried to delete.
        res &= m_clientContainer.DeleteVolumeGroup(vgRef, isDiskPool);
        SendSoftResetProgress((int)(curPercentage += subpercentage));
      }

      return res;
    }

    /// <summary>
    /// On single-controller systems nothing is connected and true is returned; on dual systems the
    /// partner controller is connected at an address taken from its own interface list.
    /// </summary>
    private bool GetAlternateClient(string alternateIP)
    {
      if (m_clientContainer.ValueCollection.IsDualControllerSystem)
      {
        bool ipFound = false;

        SSController ctrlAlternate = m_clientContainer.ValueCollection.GetAlternateController();

        // Only ethernet interfaces with IPv4 enabled and link status "up" are candidates.
        foreach (NetInterface nif in ctrlAlternate.netInterfaces)
        {
          if (nif.interfaceType != "ethernet") continue;
          if (!nif.ethernet.ipv4Enabled) continue;
          if (nif.ethernet.linkStatus != "up") continue;

          //select the interface
          if (alternateIP == "" || alternateIP == @"0.0.0.0" || alternateIP == nif.ethernet.ipv4Address)
          {
            alternateIP = nif.ethernet.ipv4Address;
            ipFound = true;
            break;
          }
        }
        if (!ipFound)
        {
          m_lastError = "No correct IP address for alternate controller of " + m_clientContainer.Ip + " provided: " + alternateIP;
          m_clientContainerAlternate.KillClient();
          return false;
        }

        //connect to alternate controller
        m_clientContainerAlternate.KillClient();
        // Logs in with the primary's stored password, so both controllers must share the same
        // admin password.
        bool res = SecureStringTools.Use(m_clientContainer.Password, pass => { return m_clientContainerAlternate.Connect(alternateIP, pass); });
        if (!res)
        {
          m_clientContainerAlternate.KillClient();
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Fills filteredCandidates with at most one candidate per drive pool, of the size chosen by
    /// ComputeResultingVolumeGroups, and appends the computed group sizes to candidateInformation.
    /// </summary>
    private bool GetVolumeGroupCandidates(int raidLevel, List<VolumeCandidate> filteredCandidates, List<uint> candidateInformation)
    {
      // The "count" query returns candidates with their drive counts and usable sizes.
      if (!m_clientContainer.GetVolCandidates("count", out List<VolumeCandidate> vgCandidates) || vgCandidates == null)
      {
        return false;
      }

      FilterCandidatesByRaidLevel(vgCandidates, raidLevel, filteredCandidates);

      ComputeResultingVolumeGroups(filteredCandidates, raidLevel, candidateInformation);

      return true;            
    }

    /// <summary>
    /// Counts how many volumes fit by repeatedly taking GetVolumeSizeByte off the remaining space:
    /// with 100 GB usable and 30720 MB volumes it takes 30, 30 and 30 GB and stops at 10 GB left,
    /// giving 3.
    /// </summary>
    private static uint GetVolumeCount(ulong usableSizeByte, uint volumeSizeMB)
    {
      uint res = 0;

      while (true)
      {
        ulong sizeByte = GetVolumeSizeByte(usableSizeByte, volumeSizeMB);
        // GetVolumeSizeByte returns 0 once the remainder drops below 20 GB or the requested size
        // is below 10 GB, which ends the loop.
        if (sizeByte <= 0) break;

        usableSizeByte -= sizeByte;
        res++;
      }

      return res;

    }

    /// <summary>
    /// Returns the byte size of the next volume, capped at the requested size and at the remaining
    /// usable space, or 0 when no volume should be made.
    /// </summary>
    private static ulong GetVolumeSizeByte(ulong usableSizeByte, uint volumeSizeMB)
    {
      // The value is in MB, so 64 * 1024 * 1024 MB caps a single volume at 64 TB.
      const uint MaxSizeMB = 64 * 1024 * 1024; //64TB is max value
      if (volumeSizeMB > MaxSizeMB)
        volumeSizeMB = MaxSizeMB;

      //usable size less than 20 GB is ignored    
      if (usableSizeByte < 20u * GB) return 0;

      //minimum volume size is 10 gb
      if (volumeSizeMB < 10u * 1024) return 0;

      //calc volume size                              
      ulong resVolumeSizeByte = (ulong)volumeSizeMB * MB;

      // The last volume takes whatever remains: 50 GB usable with 30 GB volumes yields 30 GB and
      // then 20 GB, since 20 GB still passes the minimum.
      if (usableSizeByte < resVolumeSizeByte) resVolumeSizeByte = usableSizeByte;

      return resVolumeSizeByte;
    }

    /// <summary>
    /// Brings the number of drives flagged as hot spare to hotSpareCount by assigning or
    /// deassigning only the difference; 2 current with a target of 3 assigns 1, a target of 0
    /// deassigns 2, and an equal count does nothing and returns true.
    /// </summary>
    private bool SetHotSpares(uint hotSpareCount)
    {
      List<string> hotSpares = new List<string>();
      foreach (SSDrive sdrv in m_clientContainer.ValueCollection.Drives.Drives)
      {
        if (!sdrv.hotSpare) continue;
        hotSpares.Add(sdrv.driveRef);
      }

      bool res = true;
      if (hotSpareCount > hotSpares.Count)
      {
        //Hot Spare Expansion
        CmLog.Log(LoggingType.Info, "Assigning hot spares...");
        res = AssignHotSpares((uint)(hotSpareCount - hotSpares.Count));
        if (res) CmLog.Log(LoggingType.Info, "Hot spares assigned");
      }
      else if (hotSpareCount < hotSpares.Count)
      {
        CmLog.Log(LoggingType.Info, "Deassigning hot spares...");
        // Hot Spare Reduction
        res = DeassignHotSpares(hotSpares, (uint)(hotSpares.Count - hotSpareCount));
        if (res) CmLog.Log(LoggingType.Info, "Hot spares deassigned");
      }

      return res;
    }

    /// <summary>
    /// Sets each disk pool's reserved drive count from the number of drives now in it, reloading
    /// the cache first so drives of newly created pools are counted.
    /// </summary>
    private bool SetDiskPoolsReservedDriveCount()
    {
      m_clientContainer.ValueCollection.Clear();

      if (!m_clientContainer.CheckLoadInitialValues())
      {
        return false;
      }

      //get the driverefs
      Dictionary<string, uint> vgDriveAmounts = new Dictionary<string, uint>();
      foreach (SSDrive drive in m_clientContainer.ValueCollection.Drives.Drives)
      {
        if (string.IsNullOrEmpty(drive.currentVolumeGroupRef)) continue;

        if (!vgDriveAmounts.ContainsKey(drive.currentVolumeGroupRef))
          vgDriveAmounts.Add(drive.currentVolumeGroupRef, 1);
        else
          vgDriveAmounts[drive.currentVolumeGroupRef]++;
      }

      bool res = true;
      foreach (VolumeGroup vg in m_clientContainer.ValueCollection.Graph.volumeGroups.volumeGroup)
      {
        if (vg.volumeGroupData.type == "diskPool")
        {
          // A pool that owns no counted drives stops the whole step with an error.
          if (!vgDriveAmounts.TryGetValue(vg.volumeGroupRef, out var actDriveCount))
          {
            m_lastError = string.Format("Could not find disks for volume {0} hot spare candidates missing", vg.label);
            SendSCOutput(m_lastError);
            return false;
          }

          // The reserve is 1 + (drives - 1) / 24 in integer division: 24 drives give 1, 25 give 2,
          // 48 give 2 and 49 give 3.
          SendSCOutput(string.Format("Found pool {0} with {1} disks. Setting preservation capacity to {2} disks", vg.label, actDriveCount, (1u + (actDriveCount - 1u) / 24u)));
          res &= m_clientContainer.SetDiskPoolReservedDriveCount(vg.volumeGroupRef, 1u + (actDriveCount - 1u) / 24u);
        }
      }

      return res;
    }

    /// <summary>
    /// Repeats until the array offers no more candidates for the requested level, so all free
    /// drives that qualify end up in groups or pools; for level 7 existing pools are expanded
    /// before new ones are created.
    /// </summary>
    private bool CreateVolumeGroups(int raidLevel)
    {
      m_clientContainer.ValueCollection.Clear();
      if (!m_clientContainer.CheckLoadInitialValues()) return false;

      string volumeGroupLabel = "";
      uint volGroupCount = 0; // current used lun index
      uint numCreated = 0; //current create amount

      while (true)
      {
        #region diskpool extension
        // For each existing pool, the largest expansion candidate with at most 12 drives is
        // chosen; on equal sizes the first one found is kept.
        if (raidLevel == 7)
        {
          List<DiskPoolExpansionDescriptor> expansionCandidates = new List<DiskPoolExpansionDescriptor>();

          foreach (VolumeGroup vg in m_clientContainer.ValueCollection.Graph.volumeGroups.volumeGroup)
          {
            if (!m_clientContainer.GetDiskPoolExpansionCandidates(vg.volumeGroupRef, out DiskPoolExpansionCandidates dpExpansionCandidates))
              return false;

            // Starts from an empty drive list so the first candidate with at least one drive
            // replaces it.
            DPECandidate expandCandidate = new DPECandidate() { drives = new List<string>() };
            foreach (DPECandidate dpeCandidate in dpExpansionCandidates.candidates)
            {
              if (dpeCandidate.drives.Count > 12)
                continue;

              if (dpeCandidate.drives.Count <= expandCandidate.drives.Count)
                continue;

              expandCandidate = dpeCandidate;
            }

            if (expandCandidate.drives.Count > 0)
            {
              SendSCOutput(string.Format("Found diskpool expansion candidate with {0} disks...", expandCandidate.drives.Count));
              DiskPoolExpansionDescriptor descriptor = new DiskPoolExpansionDescriptor
              {
                volumeGroupRef = vg.volumeGroupRef,
                driveRef = new List<string>()
              };
              descriptor.driveRef.AddRange(expandCandidate.drives);
              expansionCandidates.Add(descriptor);

            }
          }

          // After expanding, the loop starts again so the new drive layout is checked for further
          // expansion before new pools are created.
          if (expansionCandidates.Count > 0)
          {
            //expand diskpool
            if (!ExpandDiskPools(expansionCandidates)) return false;
            continue;
          }
        }
        #endregion

        List<VolumeCandidate> VGCandidates = new List<VolumeCandidate>();
        List<uint> candidateInformation = new List<uint>();
        if (!GetVolumeGroupCandidates(raidLevel, VGCandidates, candidateInformation)) return false;
        // No candidate left is the normal way out of the loop.
        if (VGCandidates.Count == 0) break;

        foreach (VolumeCandidate vgCand in VGCandidates)
        {
          // Labels are VOL_VRM followed by a counter that only grows; numbers already used by
          // existing groups are skipped, so no label is reused.
          do
          {
            volumeGroupLabel = string.Format("VOL_VRM{0}", volGroupCount);
            volGroupCount++;

            //check if label is not already used
            bool labelExists = false;
            foreach (VolumeGroup vg in m_clientContainer.ValueCollection.Graph.volumeGroups.volumeGroup)
            {
              if (vg.label != volumeGroupLabel) continue;
              labelExists = true;
              break;
            }
            if (!labelExists) break;
          } while (true);

          SendSCOutput(string.Format("Creating volume group {0}...", volumeGroupLabel));

          if (!m_clientContainer.CreateVolumeGroup(vgCand, volumeGroupLabel, raidLevel))
            return false;

          numCreated++;
          SendSCOutput(string.Format("Volume group {0} created. Drive count: {1}, {2}, size: {3} GB", volumeGroupLabel, vgCand.driveCount,
                       vgCand.raidLevel, GetGBytesString(GuardedConvert.ToUInt64(vgCand.usableSize))));

          //fetch new data after each created disk pool
          if (raidLevel == 7) // diskpool
          {
            m_clientContainer.ValueCollection.Clear();
            if (!m_clientContainer.CheckLoadInitialValues()) return false;

            break;
          }
        }
      }

      if (numCreated == 0)
      {
        if (raidLevel != 7)
          SendSCOutput("No volume group created");
        else
          SendSCOutput("No disk pool created");
      }
      else
      {
        if (raidLevel != 7)
          SendSCOutput(string.Format("{0} volume groups created", numCreated));
        else
          SendSCOutput(string.Format("{0} disk pools created", numCreated));

        //refetch the cache
        m_clientContainer.ValueCollection.Clear();
        if (!m_clientContainer.CheckLoadInitialValues()) return false;
      }

      return true;
    }

    // count:   fetch the amount of possible volumgroups+usablesize
    // 'freeExtent' : fetch the free extents to create volume group on            
    private bool CreateVolumes(uint volumeSizeMB, string alternateIP)
    {
      // Counts the volumes the free extents can hold in advance so the progress percentage has a
      // total to divide by.
      if (!m_clientContainer.GetVolCandidates("freeExtent", out List<VolumeCandidate> VGCandidates)) return false;

      uint volCount = 0;

      //compute the number of volumes to create to calc the percentages
      foreach (VolumeCandidate vgCand in VGCandidates)
      {
        // On dual systems each extent is counted as two halves, one per controller, matching the
        // split used when the volumes are created.
        if (m_clientContainer.ValueCollection.IsDualControllerSystem)
        {
          volCount += GetVolumeCount(GuardedConvert.ToUInt64(vgCand.usableSize) / 2, volumeSizeMB);
          volCount += GetVolumeCount(GuardedConvert.ToUInt64(vgCand.usableSize) / 2, volumeSizeMB);
        }
        else
        {
          volCount += GetVolumeCount(GuardedConvert.ToUInt64(vgCand.usableSize), volumeSizeMB);
        }
      }

      // Any partner session is dropped and, on dual systems, connected again so volume creation
      // starts from a fresh login.
      m_clientContainerAlternate.KillClient();
      if (m_clientContainer.ValueCollection.IsDualControllerSystem)
      {
        bool res = GetAlternateClient(alternateIP);
        if (!res)
        {
          m_clientContainerAlternate.KillClient();
          return false;
        }
      }

      bool success = CreateVolumesPerController(volumeSizeMB, volCount, out uint createdVolumeCount);

      // The partner session is closed whether creation succeeded or not.
      m_clientContainerAlternate.KillClient();

      if (!success)
        return false;


      if (createdVolumeCount == 0)
      {
        SendSCOutput("No volume created");
      }
      else
      {
        SendSCOutput(string.Format("{0} volumes created", createdVolumeCount));
      }

      return true;
    }


    //fetch candidates of primary and alternate controller check if we should stop
    private bool CreateVolumesPerController(uint volumeSizeMB, uint volCount, out uint createdVolumeCount)
    {
      createdVolumeCount = 0;
      // Volumes are split over two controllers only when the partner client is actually connected;
      // otherwise the primary controller gets all of them.
      int createControllerCount = m_clientContainerAlternate.Status == SANtricityClient.StatusEn.Connected ? 2 : 1;

      // Both caches are reloaded so the groups created in the previous step are visible.
      m_clientContainer.ValueCollection.Clear();
      if (!m_clientContainer.CheckLoadInitialValues()) return false;

      if (m_clientContainerAlternate.Status == SANtricityClient.StatusEn.Connected)
      {
        m_clientContainerAlternate.ValueCollection.Clear();
        if (!m_clientContainerAlternate.CheckLoadInitialValues()) return false;
      }

      const int primaryController = 0;
      uint volumeIndex = 0;
      bool candFound;
      //need to check again if there is another candidate
      do
      {
        // Each pass asks again for free extents and uses only the first one, so the loop keeps
        // going while space remains.
        if (!m_clientContainer.GetVolCandidates("freeExtent", out List<VolumeCandidate> VGCandidates)) return false;

        candFound = false;
        if (VGCandidates.Count == 0) break;

        VolumeCandidate vgCand = VGCandidates.FirstOrDefault();
        if (vgCand == null) break;

        //amount of createable volumes with this candidate
        ulong volumeSizeByte = GetVolumeSizeByte(GuardedConvert.ToUInt64(vgCand.usableSize) / GuardedConvert.ToUInt64(createControllerCount), volumeSizeMB);
        if (volumeSizeByte == 0) break;

        for (int i = 0; i < createControllerCount; i++) // 2 = setup primary and alternate controller
        {
          //get new candidate (after already created several)
          if (i != primaryController)
          {
            if (!m_clientContainerAlternate.GetVolCandidates("freeExtent", out List<VolumeCandidate> VGCandidatesAlt)) return false;
            if (VGCandidatesAlt.Count == 0) continue;

            vgCand = VGCandidatesAlt.FirstOrDefault();
            if (vgCand == null) continue;

            //compute valid volume size
            volumeSizeByte = GetVolumeSizeByte(GuardedConvert.ToUInt64(vgCand.usableSize), volumeSizeMB);
            if (volumeSizeByte == 0) continue;
          }
          string volumeName = "";
          bool volumeLabelExists = false;
          // Volume labels are LUN_VRM with a counter, skipping any label already present in the
          // primary's cache.
          do
          {
            volumeName = string.Format("LUN_VRM{0}", volumeIndex++);
            volumeLabelExists = false;
            foreach (SSVolume vol in m_clientContainer.ValueCollection.Volumes.Volumes)
            {
              if (vol.label != volumeName) continue;
              volumeLabelExists = true;
              break;
            }
          } while (volumeLabelExists);

          SendSCOutput(string.Format("Creating volume {0}...", volumeName));
          // Cancellation is checked before each creation and ends the loop with false, leaving
          // volumes already created in place.
          if (m_cancelSetup) return false;

          // i = 0 creates on the primary controller and i = 1 on the partner, so ownership
          // alternates within a pass.
          SANtricityClientContainer client = i == primaryController ? m_clientContainer : m_clientContainerAlternate;
          if (!client.CreateVolume(vgCand, volumeName, volumeSizeByte))
            return false;

          SendSCOutput(string.Format("Volume {0} created. Controller: {1}, size: {2} GB", volumeName, i, GetGBytesString(volumeSizeByte)));
          // Step progress is created count times 100 divided by the estimated total, so 3 of 12
          // volumes reports 25.
          createdVolumeCount++;
          // A pass that created at least one volume causes another pass; a pass with no creation
          // ends the loop.
          candFound = true;

          //update progress
          SendSCStepprogress(WorkingStep.createNewVols, (int)((createdVolumeCount * 100) / volCount));
        }

        // After each pass the access volume's LUN mapping is removed, and the cache reload inside
        // it also refreshes the labels checked above.
        if (!UnmapAccessVolume())
        {
          SendSCProgress(WorkingStep.retrieveSystemInfo, WorkingStepStatus.error);
          m_cbs = null;
          m_cancelSetup = false;
          return false;
        }
      } while (candFound);
      return true;
    }

    private bool AssignHotSpares(uint hotSpareCount)
    {
      return m_clientContainer.AssignHotSpares(hotSpareCount);
    }

    private bool DeassignHotSpares(List<string> driveRefList, uint hotSpareCount)
    {
      return m_clientContainer.DeassignHotSpares(driveRefList, hotSpareCount);
    }

    /// <summary>
    /// Expands the pools one after another and stops at the first failure, so later pools in the
    /// list stay unexpanded.
    /// </summary>
    private bool ExpandDiskPools(List<DiskPoolExpansionDescriptor> expansionCandidates)
    {
      foreach (DiskPoolExpansionDescriptor expandDesc in expansionCandidates)
      {
        if (!m_clientContainer.ExpandDiskPool(expandDesc))
          return false;

        SendSCOutput(string.Format("Diskpool expanded with {0} disks...", expandDesc.driveRef.Count));
      }

      return true;
    }
    /// <summary>
    /// Keeps only candidates whose raidLevel string equals the one NetAppTools.GetRaidState gives
    /// for the requested level.
    /// </summary>
    private static void FilterCandidatesByRaidLevel(List<VolumeCandidate> vgCandidates, int raidLevel, List<VolumeCandidate> filteredCandidates)
    {
      filteredCandidates.Clear();
      if (vgCandidates.Count == 0) return;

      //filter by raid level
      foreach (VolumeCandidate candidate in vgCandidates)
      {
        if (candidate.raidLevel != NetAppTools.GetRaidState((RaidState)raidLevel)) continue;
        filteredCandidates.Add(candidate);
      }
    }

    /// <summary>
    /// Walks candidates that share drives as one drive pool, keeps the one with the most drives,
    /// splits that count into group sizes and keeps a candidate of the last piece's size from the
    /// pool.
    /// </summary>
    private void ComputeResultingVolumeGroups(List<VolumeCandidate> raidFilteredCandidates, int raidLevel, List<uint> candidateInformation)
    {
      if (raidFilteredCandidates.Count == 0) return;

      //compute the resulting volume groups of the candidates
      List<VolumeCandidate> sameDrivePoolCandidates = new List<VolumeCandidate>();
      List<VolumeCandidate> realCandidates = new List<VolumeCandidate>();
      // The empty drive list makes IsSameDrivePool false for the first candidate, so it becomes
      // the first maximum without any computation.
      VolumeCandidate maxCandidate = new VolumeCandidate()
      {
        driveRefList = new DriveRefList
        {
          driveRef = new List<string>()
        }
      };
      foreach (VolumeCandidate candidate in raidFilteredCandidates)
      {
        // Candidates of the same pool come one after another; sharing any drive ref with the
        // current maximum keeps them in the same pool.
        if (IsSameDrivePool(maxCandidate.driveRefList.driveRef, candidate.driveRefList.driveRef))
        {
          if (maxCandidate.driveCount < candidate.driveCount)
            maxCandidate = candidate;
        }
        else
        {
          if (maxCandidate.driveCount > 0)
          {
            // Counts of 30 or more are cut to 12 here for every level; the assignment writes into
            // the candidate object itself.
            if (maxCandidate.driveCount >= 30) maxCandidate.driveCount = 12;
            ComputeVolumeGroups((uint)maxCandidate.driveCount, (RaidState)raidLevel, candidateInformation);
            if (candidateInformation.Count > 0)
              FindRealVolumeCandidate(candidateInformation.Last(), sameDrivePoolCandidates, realCandidates);
            sameDrivePoolCandidates.Clear();
            SendSCOutput(string.Format("Found volumegroup candidate with {0} disks...", maxCandidate.driveCount));
          }

          maxCandidate = candidate;
        }

        // Every candidate goes into the pool list, so FindRealVolumeCandidate can match any of
        // them, including the maximum.
        sameDrivePoolCandidates.Add(candidate);
      }

      SendSCOutput(string.Format("Found volumegroup candidate with {0} disks...", maxCandidate.driveCount));

      //protect against nombres premiers
      if (raidLevel != 7)
        if (maxCandidate.driveCount >= 30) maxCandidate.driveCount = 12;

      // Handles the last pool, which the loop never closes.
      ComputeVolumeGroups((uint)maxCandidate.driveCount, (RaidState)raidLevel, candidateInformation);

      // The input list is replaced by the chosen candidates, or cleared when no group size was
      // computed.
      if (candidateInformation.Count > 0)
      {
        FindRealVolumeCandidate(candidateInformation.Last(), sameDrivePoolCandidates, realCandidates);
        raidFilteredCandidates.Clear();
        raidFilteredCandidates.AddRange(realCandidates);
      }
      else
        raidFilteredCandidates.Clear();
    }

    /// <summary>
    /// Splits driveCount into nearly equal groups of at most 12 drives (at least 4), or into one
    /// pool of at least 11 drives for disk pools, appending each size.
    /// </summary>
    private static void ComputeVolumeGroups(uint driveCount, RaidState raidLevel, List<uint> candidateInformation)
    {
      uint minDrivesPerGroup = 4;
      uint maxDrivesPerGroup = 12;

      if (raidLevel == RaidState.RaidDiskPool) //DiskPool
      {
        minDrivesPerGroup = 11;
        maxDrivesPerGroup = uint.MaxValue;
      }

      if (driveCount < minDrivesPerGroup) return;

      // Rounds the group count up: 26 drives give 26 / 12 = 2, and since 24 < 26 the count becomes
      // 3.
      uint maxVolumeGroups = driveCount / maxDrivesPerGroup;
      if (maxDrivesPerGroup * maxVolumeGroups < driveCount)
        maxVolumeGroups++;

      //compute pieces

      while (maxVolumeGroups > 0)
      {
        // Each piece is the remaining drives divided by the groups left: 26 gives 8, then 18 / 2 =
        // 9, then 9, so the last piece is never smaller than the first.
        uint pieceSize = driveCount / maxVolumeGroups;
        driveCount -= pieceSize;
        candidateInformation.Add(pieceSize);
        maxVolumeGroups--;
      }
    }

    /// <summary>
    /// Adds the first candidate with exactly toFind drives; if none matches, nothing is added for
    /// that pool.
    /// </summary>
    private void FindRealVolumeCandidate(uint toFind, List<VolumeCandidate> sameDrivePoolCandidates, List<VolumeCandidate> realCandidates)
    {
      foreach (VolumeCandidate candidate in sameDrivePoolCandidates)
      {
        if (candidate.driveCount != toFind) continue;
        realCandidates.Add(candidate);
        return;
      }
    }

    /// <summary>
    /// Reloads the cache and deletes the first LUN mapping that points at the access volume; with
    /// no such mapping it returns true.
    /// </summary>
    private bool UnmapAccessVolume()
    {
      m_clientContainer.ValueCollection.Clear();

      if (!m_clientContainer.CheckLoadInitialValues())
      {
        return false;
      }

      if (m_clientContainer.ValueCollection.Graph == null ||
          m_clientContainer.ValueCollection.Graph.storagePoolBundle == null ||
          m_clientContainer.ValueCollection.Graph.storagePoolBundle.lunMapping == null)
        return false;

      foreach (LunMapping map in m_clientContainer.ValueCollection.Graph.storagePoolBundle.lunMapping)
      {
        // Missing storage array or access volume data makes the call fail, but only when there is
        // at least one mapping to check.
        if (m_clientContainer.ValueCollection.Graph.sa == null ||
            m_clientContainer.ValueCollection.Graph.sa.accessVolume == null)
          return false;

        if (map.volumeRef != m_clientContainer.ValueCollection.Graph.sa.accessVolume.accessVolumeRef)
          continue;

        bool res = m_clientContainer.DeleteLUNMapping(map.lunMappingRef);
        if (res)
          SendSCOutput("Access volume unmapped");
        else
          SendSCOutput("Access volume could not be unmapped!");

        return res;
      }
      return true;
    }

    /// <summary>
    /// Divides by 1024 three times and formats with two decimals in the current culture, so
    /// 1610612736 bytes gives 1.50.
    /// </summary>
    private string GetGBytesString(ulong sizeBytes)
    {
      return (sizeBytes / 1024.0 / 1024.0 / 1024.0).ToString("0.00");
    }

    /// <summary>
    /// A response counts as success unless it reports an error or carries data without a quoted
    /// "ok".
    /// </summary>
    private bool IsSuccess(SANClientResponse response)
    {
      if (response.Error) return false;
      if (string.IsNullOrEmpty(response.Data)) return true;

      return response.Data.Contains("\"ok\"");
    }

    /// <summary>
    /// True when the two lists share at least one drive ref; an empty list on either side gives
    /// false.
    /// </summary>
    private bool IsSameDrivePool(List<string> firstDriveList, List<string> secondDriveList)
    {
      foreach (string firstDriveRef in firstDriveList)
      {
        foreach (string secondDriveRef in secondDriveList)
        {
          if (firstDriveRef == secondDriveRef)
            return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Text is written to the log only while setup callbacks are set, so calls outside doSetup are
    /// not logged here.
    /// </summary>
    private void SendSCOutput(string text)
    {
      if (m_cbs != null)
      {
        m_cbs.outputhandler?.Invoke(text);
        Log(text);
      }
    }

    private void SendSCProgress(WorkingStep wStep, WorkingStepStatus status)
    {
      if (m_cbs != null)
      {
        // Enum values are passed as ints, so the receiver must use the same numbering for steps
        // and statuses.
        m_cbs.progresshandler?.Invoke((int)wStep, (int)status);
      }
    }

    private void SendSCStepprogress(WorkingStep wStep, int percentage)
    {
      if (m_cbs != null)
      {
        m_cbs.stepprogresshandler?.Invoke((int)wStep, percentage);
      }
    }

    private void SendSoftResetProgress(int percentage)
    {
      if (m_src != null)
      {
        m_src.progresshandler?.Invoke(percentage);
      }
    }

    /// <summary>
    /// Every log line gets the same fixed prefix and is logged at Info level.
    /// </summary>
    private void Log(string msg)
    {
      CmLog.Log(LoggingType.Info, "NetApp SANtricity: " + msg);
    }
    #endregion
  }
}

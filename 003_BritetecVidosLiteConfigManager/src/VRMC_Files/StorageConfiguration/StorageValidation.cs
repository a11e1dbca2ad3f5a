/*
 * Checks whether a proposed basic configuration of an iSCSI storage system can be applied, and
 * queues capacity requests for iSCSI devices. IscsiRequestSizeQueue is a lazily created shared
 * queue: Add stores at most one job per device IP, and a 3-second timer takes one job per tick and
 * calls RequestSize on its config, passing the job's StorageValidation. StorageValidation reads
 * LUN capacity, spare count and RAID setting from a DynStorageLayoutManager and runs simulated
 * setups on the storage system to check LUN-count and capacity limits. It then shows the resulting
 * capacity in the layout or reports why the settings are rejected.
 */
using Ixdalin.StoreManagerUI;
using Ixdalin.StoreManagerUI.Storage;
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration
{
  /// <summary>
  /// Jobs run one per timer tick in list order; high-priority jobs are inserted at the front.
  /// </summary>
  public class IscsiRequestSizeQueue
  {
    private static IscsiRequestSizeQueue s_instance;

    private System.Timers.Timer m_timer;

    private List<QueueItem> m_jobs = new List<QueueItem>();

    /// <summary>
    /// Starts a day in the past so the first Add finds the queue idle and runs a job at once
    /// instead of waiting for the timer.
    /// </summary>
    private DateTime m_lastQueueCall = DateTime.Now.AddDays(-1.0);

    /// <summary>
    /// Loaded from the registry; while false, Add queues only high-priority jobs.
    /// </summary>
    private bool m_readNormalPriority;

    public static IscsiRequestSizeQueue Instance
    {
      get
      {
        if (s_instance == null)
        {
          s_instance = new IscsiRequestSizeQueue();
        }
        return s_instance;
      }
    }

    public IscsiRequestSizeQueue()
    {
      // Read once per instance, so later registry changes are not picked up by an existing queue.
      this.SetPriorityHandling();
      this.m_timer = new System.Timers.Timer();
      // The 3000 ms interval also sets the idle threshold in Add, which is the interval plus 250
      // ms.
      this.m_timer.Interval = 3000.0;
      this.m_timer.AutoReset = true;
      this.m_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.m_timer_Elapsed);
    }

    private void SetPriorityHandling()
    {
      Microsoft.Win32.RegistryKey registryKey = null;
      try
      {
        // A missing key, or an error while opening it, leaves m_readNormalPriority at its default
        // of false.
        registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Ixdalin\\VRM");
        if (registryKey == null)
        {
          return;
        }
      }
      catch
      {
        return;
      }
      // A missing value defaults to 0; Convert.ToBoolean maps any nonzero number to true, and a
      // value it cannot convert also ends up false.
      object value = registryKey.GetValue("ReadInitializationStatus", 0);
      try
      {
        this.m_readNormalPriority = Convert.ToBoolean(value);
      }
      catch
      {
        this.m_readNormalPriority = false;
      }
    }

    public void Add(IIscsiConfig config, StorageValidation validator, Priority priority)
    {
      lock (this.m_jobs)
      {
        // A second Add for a device whose job is still waiting is ignored, whatever its priority.
        foreach (QueueItem item in m_jobs)
        {
          if (config.IP == item.Config.IP)
          {
            return;
          }
        }
        QueueItem queueItem = new QueueItem(config, validator);
        // High priority goes to the front; normal priority goes to the back only when the registry
        // flag is set, otherwise the job is discarded.
        if (priority == Priority.High)
        {
          this.m_jobs.Insert(0, queueItem);
        }
        else if (this.m_readNormalPriority)
        {
          this.m_jobs.Add(queueItem);
        }
      }
      // If no tick has run for more than 3250 ms, one job runs at once on the caller's thread:
      // with the last tick at t=0 s, an Add at t=4 s runs a job immediately, while an Add at t=2 s
      // waits for the timer.
      if (this.m_lastQueueCall.AddMilliseconds(this.m_timer.Interval + 250.0) < DateTime.Now)
      {
        this.m_timer_Elapsed(null, null);
      }
      // Taking the timer lock serializes this with m_timer_Elapsed, which holds the same lock
      // while a job runs.
      lock (this.m_timer)
      {
        if (!this.m_timer.Enabled)
        {
          this.m_timer.Enabled = true;
        }
        this.m_timer.Start();
      }
    }

    private QueueItem GetNext()
    {
      lock (this.m_jobs)
      {
        if (this.m_jobs.Count > 0)
        {
          QueueItem result = this.m_jobs[0];
          this.m_jobs.RemoveAt(0);
          return result;
        }
        return null;
      }
    }

    private void m_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      // The lock is held through the whole RequestSize call, so ticks raised on pool threads by
      // System.Timers.Timer cannot overlap.
      lock (this.m_timer)
      {
        this.m_lastQueueCall = DateTime.Now;
        QueueItem next = this.GetNext();
        if (next != null)
        {
          next.Config.RequestSize(next.Validator);
        }
        else
        {
          // An empty queue stops the timer; the next Add starts it again.
          this.m_timer.Stop();
        }
      }
    }

    public class QueueItem
    {
      public IIscsiConfig Config;

      public StorageValidation Validator;

      public QueueItem(IIscsiConfig config, StorageValidation validator)
      {
        this.Config = config;
        this.Validator = validator;
      }
    }

    public enum Priority
    {
      High,
      Normal
    }
  }

  public class StorageValidation
  {
    private string m_initiatorName;

    private DynStorageLayoutManager m_layout;

    /// <summary>
    /// Compared against 630 in MaxLunSizeGB to choose the per-LUN size limit.
    /// </summary>
    private int m_poolMinFwVersion;

    public IscsiDevice IscsiDevice { get; private set; }

    public IscsiNodeData IscsiNodeData
    {
      get
      {
        if (IscsiDevice != null)
        {
          return IscsiDevice.Data;
        }
        return null;
      }
    }

    public IIscsiConfig IscsiConfig
    {
      get
      {
        if (IscsiDevice != null)
        {
          return IscsiDevice.IscsiConfig;
        }
        return null;
      }
    }

    public StorageValidation(string initiatorName, IscsiDevice storage, DynStorageLayoutManager storageLayout, int poolMinFwVersion)
    {
      m_initiatorName = initiatorName;
      IscsiDevice = storage;
      m_layout = storageLayout;
      m_poolMinFwVersion = poolMinFwVersion;
    }

    private string tr(string text)
    {
      return Translator.Translate("StorageResourceView", text);
    }

    /// <summary>
    /// Returns true without checking anything when dataset is null, or when the device config and
    /// the dataset are not both ESeries types; only that pair is validated. On success the capacity
    /// is formatted and shown in the layout; on failure the reason is shown in a message box if
    /// showMessageBox is set.
    /// </summary>
    public bool baseConfigValuesValid(bool showMessageBox, IscsiStorageLogicalDrive dataset)
    {
      if (dataset == null)
      {
        return true;
      }
      IIscsiConfig iscsiConfig = IscsiDevice.IscsiConfig;
      ESeriesConfig eSeriesConfig = iscsiConfig as ESeriesConfig;
      ESeriesStorageLogicalDrive eSeriesStorageLogicalDrive = dataset as ESeriesStorageLogicalDrive;
      string text = "0";
      string unit = tr("Capacity [MB]");
      if (eSeriesConfig != null && eSeriesStorageLogicalDrive != null)
      {
        // A capacity of 0 doubles as the failure signal, so reason only matters when the result is
        // 0.
        uint capacityMB = eSeriesConfigValuesValid(eSeriesStorageLogicalDrive, out string reason);
        bool valid = capacityMB != 0;
        if (valid)
        {
          DiskNode.formatCapacity((int)capacityMB, eseries: true, ref text, ref unit);
          m_layout.displayCapacity(text, unit);
        }
        else if (showMessageBox)
        {
          System.Windows.Forms.MessageBox.Show(reason, tr("Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }
        return valid;
      }
      return true;
    }

    public uint eSeriesConfigValuesValid(ESeriesStorageLogicalDrive storage, out string text)
    {
      // Every reason starts with this general sentence; the specific cause is appended after it.
      text = tr("Basic configuration of this iSCSI system is not possible with these settings.") + "\n\n";
      Components.NetApp.IESeriesIscsiStorageSystem eScSys = storage.ESeriesIscsiStorageSystem;
      if (storage == null || eScSys == null)
      {
        return 0u;
      }
      // A missing spare control counts as zero spares, and a missing RAID control leaves Raid5 in
      // place.
      uint lunCapacityGB = Convert.ToUInt32(m_layout.GetValueStringAsInt(StorageControl.cIscsiCapLuns));
      int spareCount;
      if (!m_layout.CheckIfControlExists(StorageControl.cIscsiTSpares))
      {
        spareCount = 0;
      }
      else
      {
        spareCount = Convert.ToInt32(m_layout.GetValueStringAsInt(StorageControl.cIscsiTSpares));
      }
      Components.NetApp.RaidState raidType = Components.NetApp.RaidState.Raid5;
      if (m_layout.CheckIfControlExists(StorageControl.cRaidDP))
      {
        raidType = m_layout.GetCheckBoxRaidState(StorageControl.cRaidDP);
      }
      // Checked before any simulation: 9 GB is rejected here, 10 GB passes.
      if (lunCapacityGB < 10)
      {
        text += tr("The minimum LUN capacity is 10 GB.");
        return 0u;
      }
      // The LUN capacity goes to the simulation in MB, so 10 GB becomes 10240 MB.
      Components.NetApp.SetupSettings setupSettings = new Components.NetApp.SetupSettings((int)raidType, lunCapacityGB * 1024u, Convert.ToUInt32(spareCount));
      Components.NetApp.ISimulatedStorage simulatedStorage;
      eScSys.SimulateSetup(setupSettings, out simulatedStorage);
      // When more than 256 LUNs would result, a second simulation at the largest allowed LUN size
      // decides the advice. If that brings the count to 256 or fewer, the user is told to raise
      // the LUN capacity; otherwise to use fewer new disks or clear the configuration. Both paths
      // return 0.
      if (simulatedStorage.ResultingNrLuns > MaxLuns)
      {
        text = text + tr("VRM can only manage Luns up to: ") + MaxLuns.ToString() + ". ";
        // Below firmware 630 this is 2000 * 1024 = 2048000 MB; at 630 or above it is 65536 * 1024
        // = 67108864 MB.
        setupSettings.VolumeSizeMB = MaxLunSizeGB * 1024;
        eScSys.SimulateSetup(setupSettings, out simulatedStorage);
        if (simulatedStorage.ResultingNrLuns <= MaxLuns)
        {
          text += tr("Increase the capacity for new LUNs to reduce the number of LUNs created.");
        }
        else
        {
          text = text + tr("More than the following maximum of LUNs would be created: ") + MaxLuns + "." + tr("Either reduce the number of new disks in the array or clear the basic configuration and increase the capacity for new LUNs.");
        }
        return 0u;
      }
      // A nonzero capacity, meaning the settings are accepted, is returned only when the simulated
      // capacity exceeds the capacity already in use or more spares are requested than the drive
      // has.
      if (simulatedStorage.ResultingCapacityMB > eScSys.UsedCapacityMB || spareCount > storage.NumberOfSpares)
      {
        return simulatedStorage.ResultingCapacityMB;
      }
      // The setup is simulated again without hot spares; if that would add capacity, the requested
      // spare count is given as the reason.
      if (spareCount > 0)
      {
        setupSettings.HotSpareCount = 0u;
        eScSys.SimulateSetup(setupSettings, out simulatedStorage);
        if (simulatedStorage.ResultingCapacityMB > eScSys.UsedCapacityMB)
        {
          text += tr("The number of target spare disks has to be reduced.");
          return 0u;
        }
      }
      return 0u;
    }

    /// <summary>
    /// Per-LUN size limit in GB, chosen by the pool's minimum firmware version.
    /// </summary>
    public uint MaxLunSizeGB
    {
      get
      {
        if (m_poolMinFwVersion >= 630)
        {
          return 65536u;
        }
        return 2000u;
      }
    }

    /// <summary>
    /// Upper bound on the number of LUNs a simulated setup may produce before
    /// eSeriesConfigValuesValid rejects it.
    /// </summary>
    public uint MaxLuns => 256u;

    public DynStorageLayoutManager Layout => m_layout;
  }
}

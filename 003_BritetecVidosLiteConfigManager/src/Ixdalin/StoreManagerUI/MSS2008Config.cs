/*
 * Configures a Windows iSCSI target server over WMI, either the local machine or a remote one
 * reached with the given user and password. Connect opens one ManagementScope per namespace under
 * the server's root and caches it in m_scopes; Query runs WQL on such a scope and returns null
 * when the scope is not connected. The capacity reader sums usable free volume space and existing
 * virtual disk sizes per drive letter into a storage object, which m_reader_DataChanged copies
 * back into this config. The setup reader runs five steps in order: delete targets, delete virtual
 * disks, create one target, create virtual disks, then map them to that target. Its step indices 0
 * to 4 match both the WorkingStep order and the rows AddSteps adds, and CHAP settings are written
 * to the same named target.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Management;
using Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration;
using Britetec.Forms;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Ixdalin.StoreManagerUI
{
    /// <summary>
    /// Implements the iSCSI config contract on WMI; all scopes and queries go through the shared
    /// scope cache, so credential changes and setup steps see one consistent set of connections.
    /// </summary>
    public class MSS2008Config : IIscsiConfig
    {
        public MSS2008Config(string ip, string user, System.Security.SecureString password, ISCSIDeviceType deviceType)
            : base(user, password)
        {
            // The address is kept for log messages and for building every scope path.
            m_ip = ip;
            m_deviceType = deviceType;
            // Connect appends a namespace to this prefix, so a query on "CIMV2" goes to
            // \\<ip>\root\CIMV2.
            m_rootScopeString = @"\\" + ip + @"\root\";
            // WMI rejects explicit credentials on local connections, so a null m_co makes Connect
            // build scopes that run under the current identity instead.
            if (isOwnIpAddress(ip))
                m_co = null;
            else
            {
                // The options object is shared by every scope Connect builds; the User and
                // Password setters change it in place and then drop the cached scopes.
                m_co = new ConnectionOptions();
                m_co.Username = User;
                m_co.Password = Britetec.VidosLite.ConfigManager.Utility.SecureStringTools.GetString(Password);
                m_co.Authority = "ntlmdomain:DOMAIN";
                Britetec.VidosLite.ConfigManager.Logging.CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.information, "Creating IscsiConfig for " + ip + " with user " + user + " and password " + password);
            }
        }
        /// <summary>
        /// Looks up UI text in the "StorageIscsi" translation context.
        /// </summary>
        private string tr(string text) { return Britetec.Translator.Translate("StorageIscsi", text); }

        /// <summary>
        /// Decides whether the address belongs to this machine by comparing it as a string with the
        /// loopback address and with each address the local host name resolves to.
        /// </summary>
        private bool isOwnIpAddress(string ip)
        {
            if (ip == "127.0.0.1")
                return true;
            string hostName = "";
            // A failed host-name lookup leaves the name empty, which skips the resolve step and
            // yields false.
            try
            {
                hostName = Dns.GetHostName();
            }
            catch (Exception)
            {
                hostName = "";
            }
            if (hostName.Length > 0)
            {
                try
                {
                    // Any resolve error is swallowed, so an unresolvable local name also counts as
                    // a remote address.
                    IPHostEntry entry = Dns.GetHostEntry(hostName);
                    foreach (IPAddress address in entry.AddressList)
                    {
                        // The comparison is on text, so the address must be written in the same
                        // form IPAddress.ToString produces to match.
                        if (address.ToString() == ip)
                            return true;
                    }
                }
                catch (Exception) { }
            }
            return false;
        }

        /// <summary>
        /// Returns the cached scope for a namespace or builds and connects a new one; the lock
        /// makes building and caching one step across threads and with the credential setters.
        /// </summary>
        private ManagementScope Connect(string scopeString)
        {
            ManagementScope scope;
            lock (m_scopes)
            {
                // A cached scope is returned without checking that it is still connected.
                if (m_scopes.TryGetValue(scopeString, out scope))
                    return scope;
                if (m_co != null)
                    scope = new ManagementScope(m_rootScopeString + scopeString, m_co);
                else
                    scope = new ManagementScope(m_rootScopeString + scopeString);
                try
                {
                    scope.Connect();
                }
                catch (Exception ex)
                {
                    // A scope that fails to connect is returned but not cached, so the next call
                    // builds and tries it again; callers see the failure through IsConnected.
                    Britetec.VidosLite.ConfigManager.Logging.CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.error, "Error for " + m_ip + ": " + ex.Message);
                    return scope;
                }
                // Only connected scopes reach the cache.
                m_scopes[scopeString] = scope;
            }
            return scope;
        }

        /// <summary>
        /// Returns null both when the scope could not connect and when the search throws, so
        /// callers check for null before enumerating.
        /// </summary>
        private ManagementObjectCollection Query(string scopeString, string command)
        {
            ManagementScope scope = Connect(scopeString);
            if (!scope.IsConnected)
                return null;
            ObjectQuery query = new ObjectQuery(command);
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            ManagementObjectCollection result = null;
            try
            {
                // ManagementObjectSearcher.Get may return a collection whose enumeration runs the
                // query later, so some WMI errors can surface during foreach instead of here.
                result = searcher.Get();
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Setting a new user updates the shared options and clears the scope cache so later
        /// queries reconnect with it; setting the same value does nothing.
        /// </summary>
        public override string User
        {
            get { return m_user; }
            set
            {
                // The setter takes the same lock as Connect, so no scope is built while
                // credentials are half changed.
                lock (m_scopes)
                {
                    if (m_user == value)
                        return;
                    m_user = value;
                    if (m_co != null)
                    {
                        m_co.Username = value;
                        Britetec.VidosLite.ConfigManager.Logging.CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.information, "Changing user for " + m_ip + " to " + value.ToString());
                    }
                    // Cleared even for local connections, where m_co is null, so the next Connect
                    // reconnects anyway.
                    m_scopes.Clear();
                }
            }
        }

        /// <summary>
        /// Works like User, but the early return compares references, so assigning a different
        /// SecureString with the same content still clears the cache.
        /// </summary>
        public override System.Security.SecureString Password
        {
            get { return m_pwd; }
            set
            {
                lock (m_scopes)
                {
                    if ((object)m_pwd == (object)value)
                        return;
                    m_pwd = value;
                    if (m_co != null)
                    {
                        m_co.Password = Britetec.VidosLite.ConfigManager.Utility.SecureStringTools.GetString(value);
                        Britetec.VidosLite.ConfigManager.Logging.CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.information, "Changing password for " + m_ip + " to " + value.ToString());
                    }
                    m_scopes.Clear();
                }
            }
        }

        //--------------- begin of inner class MSS2008CapacityReader
        private class MSS2008CapacityReader : CapacityReader
        {
            /// <summary>
            /// The config whose Query, Connect and volume filter this reader uses.
            /// </summary>
            private MSS2008Config m_conf;
            /// <summary>
            /// Result object filled by ComputeCapacity and read back through Storage by the owning
            /// config's data-changed handler.
            /// </summary>
            private MSS2008Config.MSS2008StorageTarget m_storage = new MSS2008Config.MSS2008StorageTarget();

            public MSS2008CapacityReader(MSS2008Config conf, Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration.StorageValidation validator)
                : base(validator)
            {
                m_conf = conf;
            }

            /// <summary>
            /// Runs the capacity scan on the caller's thread and then raises data and Finished
            /// status even after a connection or WMI failure; the result flag tells the handler
            /// whether the data is valid.
            /// </summary>
            public override void Run()
            {
                try
                {
                    // Exceptions of other types are not caught here and leave Run before either
                    // event is raised.
                    m_connectSuccess = ComputeCapacity();
                }
                catch (UnauthorizedAccessException)
                {
                    m_connectSuccess = false;
                }
                catch (ManagementException)
                {
                    m_connectSuccess = false;
                }
                catch (COMException)
                {
                    m_connectSuccess = false;
                }
                ChangeData(m_storage);
                ChangeStatus(StatusType.Finished);
            }

            /// <summary>
            /// Totals usable space per drive letter: free space of usable volumes plus the size of
            /// each enabled virtual disk on that drive, since that space would be reused when setup
            /// deletes and recreates the disks.
            /// </summary>
            private bool ComputeCapacity()
            {
                // Both counters are reset first so that running the reader again does not add onto
                // an earlier result.
                m_storage.setMinNumberOfLuns(0);
                m_storage.Capacity = 0;
                ManagementObjectCollection volumesOC = m_conf.Query(@"CIMV2", "SELECT * FROM Win32_Volume");
                // A null volume list means the CIMV2 scope could not be queried, which is reported
                // as a connection failure.
                if (volumesOC == null) return false;

                ManagementObjectCollection diskDriveOC = m_conf.Query(@"CIMV2", "SELECT * FROM Win32_DiskDrive");
                // These two lists may be null; isUsableVolume then fails inside its try and treats
                // the volume as unusable or skips the media check.
                ManagementObjectCollection physDiskOC = m_conf.Query(@"Microsoft\Windows\Storage", "SELECT * FROM MSFT_PhysicalDisk");

                // Keys are upper-case drive letters, so "d:" and "D:" add into one entry.
                System.Collections.Generic.Dictionary<char, ulong> sizeDict = new System.Collections.Generic.Dictionary<char, ulong>();
                foreach (ManagementObject volume in volumesOC)
                {
                    ulong freeSpace;
                    if (m_conf.isUsableVolume(volume, diskDriveOC, physDiskOC, out freeSpace))
                    {
                        // Only the first character of the drive letter string is used as the key.
                        string driveLetter = (string)volume["DriveLetter"];
                        driveLetter = driveLetter.ToUpper();
                        if (!sizeDict.ContainsKey(driveLetter[0]))
                            sizeDict[driveLetter[0]] = 0;
                        sizeDict[driveLetter[0]] += freeSpace;
                    }
                }
                // Unlike the two lists above, a failed virtual disk query makes the whole scan
                // fail.
                ManagementObjectCollection vhdsOC = m_conf.Query(@"WMI", "SELECT * FROM WT_Disk");
                if (vhdsOC == null) return false;
                foreach (ManagementObject vhd in vhdsOC)
                {
                    try
                    {
                        // If Enabled cannot be read, the ManagementException is swallowed and the
                        // disk is counted as enabled.
                        bool enabled = (bool)vhd["Enabled"];
                        if (!enabled)
                            continue;
                    }
                    catch (ManagementException) { }
                    try
                    {
                        // The first character of the device path is taken as its drive letter, for
                        // example 'D' from "D:\VHD0.vhd".
                        string path = vhd["DevicePath"] as string;
                        if (path == null || path.Length == 0)
                            continue;
                        path = path.ToUpper();
                        char drive = path[0];
                        // Size is read as megabytes and converted to bytes before being added.
                        uint sizeMB = (uint)vhd["Size"];
                        ulong size = sizeMB * MB;
                        if (!sizeDict.ContainsKey(drive))
                            sizeDict[drive] = 0;
                        sizeDict[drive] += size;
                        // Each counted virtual disk raises NumberOfLuns, so it reports the disks
                        // already present, not the minimum.
                        m_storage.NumberOfLuns++;
                    }
                    catch (ManagementException) { }
                    catch (Exception) { }
                }
                // Each drive letter needs at least one LUN plus one more per full 2000 GB, since
                // setup never makes a LUN larger than that; a drive with 4500 GB gives 1 + 2 = 3.
                foreach (KeyValuePair<char, ulong> pair in sizeDict)
                {
                    // The integer division truncates, so exactly 2000 GB still adds only one extra
                    // LUN on top of the base one.
                    m_storage.setMinNumberOfLuns(m_storage.getMinNumberOfLuns() + 1 + (int)(pair.Value / (2000 * GB)));
                    m_storage.Capacity += pair.Value;
                }
                return true;
            }

            /// <summary>
            /// Read by the owning config after DataChanged fires, not before.
            /// </summary>
            public MSS2008Config.MSS2008StorageTarget Storage { get { return m_storage; } }

            /// <summary>
            /// The scan cannot be interrupted, so stopping has no effect.
            /// </summary>
            public override void Stop()
            {
            }
        }
        //--------------- end of inner class MSS2008CapacityReader

        //--------------- begin of inner class MSS2008SetupReader
        private class MSS2008SetupReader : SetupReader
        {
            /// <summary>
            /// The config that supplies queries, scopes and the volume filter.
            /// </summary>
            private MSS2008Config m_conf;
            private MSS2008Config.MSS2008StorageTarget m_storage = new MSS2008Config.MSS2008StorageTarget();
            /// <summary>
            /// The step in progress, used by Run to mark the failing row when an exception escapes
            /// a step.
            /// </summary>
            private WorkingStep m_curStep;
            /// <summary>
            /// Set by CheckServerVersion and chooses between the newer and older virtual disk
            /// creation methods and the file extension.
            /// </summary>
            private bool m_isServ2012;

            public MSS2008SetupReader(MSS2008Config conf, int lunCountOrSize, StorageResourceBaseConfigOutput outputWindow,
                Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration.StorageValidation validator)
                : base(lunCountOrSize, outputWindow, RequestTypes.SetupStep1, validator)
            {
                m_conf = conf;
            }

            /// <summary>
            /// Runs the five setup steps and turns the three caught exception types into a detail
            /// message plus an error mark on the current step; the result is reported only through
            /// the status event.
            /// </summary>
            public override void Run()
            {
                bool success = false;
                try
                {
                    success = DoBaseSetup(m_lunCountOrSize);
                }
                catch (UnauthorizedAccessException ex)
                {
                    displayDetails("Connection error: " + ex.Message);
                    displayStepStatus((int)m_curStep, StorageResourceBaseConfigOutput.Status.error);
                }
                catch (ManagementException ex)
                {
                    displayDetails("Error querying for WMI data: " + ex.Message);
                    displayStepStatus((int)m_curStep, StorageResourceBaseConfigOutput.Status.error);
                }
                catch (COMException ex)
                {
                    displayDetails("COM error querying for WMI data: " + ex.Message);
                    displayStepStatus((int)m_curStep, StorageResourceBaseConfigOutput.Status.error);
                }

                // No data set is produced by setup, so null is passed and the config's setup
                // handler ignores it.
                ChangeData(null);
                if (success)
                    ChangeStatus(StatusType.Finished);
                else
                    ChangeStatus(StatusType.Error);
            }

            /// <summary>
            /// Translates text in the same context as the outer config's helper.
            /// </summary>
            private string tr(string text) { return Britetec.Translator.Translate("StorageIscsi", text); }
            /// <summary>
            /// Each step marks its row as working, then as error or finished, and the first failing
            /// step ends the run, so later steps never run on a half-cleaned server.
            /// </summary>
            private bool DoBaseSetup(int lunCountOrSize)
            {
                // Delete Targets
                m_curStep = WorkingStep.deleteTargets;
                displayStepStatus(0, StorageResourceBaseConfigOutput.Status.working);
                // The version check runs first because the delete and create steps rely on it and
                // on the server being reachable.
                if (!CheckServerVersion() || !DeleteAllTargets())
                {
                    displayStepStatus(0, StorageResourceBaseConfigOutput.Status.error);
                    return false;
                }
                displayStepStatus(0, StorageResourceBaseConfigOutput.Status.finished);

                // Delete VHDs
                m_curStep = WorkingStep.deleteVHDs;
                displayStepStatus(1, StorageResourceBaseConfigOutput.Status.working);
                if (!DeleteAllVHDs())
                {
                    displayStepStatus(1, StorageResourceBaseConfigOutput.Status.error);
                    return false;
                }
                displayStepStatus(1, StorageResourceBaseConfigOutput.Status.finished);

                // Create Target
                m_curStep = WorkingStep.createTarget;
                displayStepStatus(2, StorageResourceBaseConfigOutput.Status.working);
                if (!CreateTarget())
                {
                    displayStepStatus(2, StorageResourceBaseConfigOutput.Status.error);
                    return false;
                }
                displayStepStatus(2, StorageResourceBaseConfigOutput.Status.finished);

                // Create VHDs
                m_curStep = WorkingStep.createVHDs;
                displayStepStatus(3, StorageResourceBaseConfigOutput.Status.working);
                if (!CreateVHDs(lunCountOrSize))
                {
                    displayStepStatus(3, StorageResourceBaseConfigOutput.Status.error);
                    return false;
                }
                displayStepStatus(3, StorageResourceBaseConfigOutput.Status.finished);

                // Mount VHDs
                m_curStep = WorkingStep.mountVHDs;
                displayStepStatus(4, StorageResourceBaseConfigOutput.Status.working);
                if (!MountAllVHDs())
                {
                    displayStepStatus(4, StorageResourceBaseConfigOutput.Status.error);
                    return false;
                }
                displayStepStatus(4, StorageResourceBaseConfigOutput.Status.finished);

                return true;
            }

            /// <summary>
            /// Reads the OS version of the server and sets the newer-server flag when it is 6.2 or
            /// higher; for example "6.3.9600" sets it, "6.1.7601" does not.
            /// </summary>
            public bool CheckServerVersion()
            {
                ManagementObjectCollection operatingSystemOC = m_conf.Query(@"CIMV2", "SELECT * FROM Win32_OperatingSystem");
                // A null result means the CIMV2 scope is not reachable, which fails the first
                // step.
                if (operatingSystemOC == null) return false;

                m_isServ2012 = false;
                foreach (ManagementObject displayOC in operatingSystemOC)
                {
                    string windowsVersion = (string)displayOC["Version"];
                    string[] tokens = windowsVersion.Split('.');
                    // A version without at least a major and minor part fails the check;
                    // Convert.ToInt32 throws on non-numeric parts and that exception is not caught
                    // here.
                    if (tokens.Length < 2) return false;
                    int major = System.Convert.ToInt32(tokens[0]);
                    int minor = System.Convert.ToInt32(tokens[1]);
                    if (major > 6 || (major == 6 && minor >= 2)) m_isServ2012 = true;
                }
                return true;
            }

            /// <summary>
            /// Deletes every iSCSI target on the server, not only the one this setup creates,
            /// checking for cancellation before each one.
            /// </summary>
            private bool DeleteAllTargets()
            {
                displayDetails("Deleting existing targets...");
                ManagementObjectCollection targetsOC = m_conf.Query(@"WMI", "SELECT * FROM WT_Host");
                if (targetsOC == null) return false;
                foreach (ManagementObject target in targetsOC)
                {
                    // Cancellation stops between targets, so targets already deleted stay deleted.
                    if (m_setupCanceled)
                    {
                        displayDetails("Action has been canceled by user.");
                        displayStepStatus(0, StorageResourceBaseConfigOutput.Status.error);
                        return false;
                    }
                    displayDetails("Deleting target " + (string)target["HostName"]);
                    target.Delete();
                }
                displayDetails("All targets deleted.");
                return true;
            }

            /// <summary>
            /// Creates the single target with the fixed host name and then allows any initiator to
            /// connect to it.
            /// </summary>
            private bool CreateTarget()
            {
                if (m_setupCanceled)
                {
                    displayDetails("Action has been canceled by user.");
                    displayStepStatus(2, StorageResourceBaseConfigOutput.Status.error);
                    return false;
                }
                displayDetails("\nCreating target " + BOSCHHOSTNAME + "...");
                ManagementScope scope = m_conf.Connect(@"WMI");
                ManagementClass mc = new ManagementClass(scope, new ManagementPath("WT_Host"), null);
                ManagementBaseObject p = mc.GetMethodParameters("NewHost");
                p["HostName"] = BOSCHHOSTNAME;
                // The return value of NewHost is not checked; a failure there surfaces only as an
                // exception.
                ManagementBaseObject o = mc.InvokeMethod("NewHost", p, null);

                addWildcardIqn();
                return true;
            }

            /// <summary>
            /// Writes an initiator identification row for the target whose value "*" acts as a
            /// wildcard, so the target is not bound to one initiator name.
            /// </summary>
            private void addWildcardIqn()
            {
                displayDetails("Adding wildcard as initiator name.");
                ManagementScope scope = m_conf.Connect(@"WMI");
                ManagementClass mcIq = new ManagementClass(scope, new ManagementPath("WT_IDMethod"), null);
                ManagementObject newIqn = mcIq.CreateInstance();
                newIqn["HostName"] = BOSCHHOSTNAME;
                newIqn["Method"] = 4; // IqnName
                newIqn["Value"] = "*";
                newIqn.Put();
            }

            /// <summary>
            /// Removes each virtual disk object and then tries to delete its backing file through
            /// CIM_LogicalFile; progress is reported as a percentage of the disks listed.
            /// </summary>
            private bool DeleteAllVHDs()
            {
                displayDetails("\nDeleting VHDs...");
                displayStepProgress(1, 0);
                ManagementObjectCollection vhdsOC = m_conf.Query(@"WMI", "SELECT * FROM WT_Disk");
                if (vhdsOC == null) return false;
                // The CIMV2 scope is needed for the file deletion, while the disk objects
                // themselves come from the WMI namespace.
                ManagementScope scope = m_conf.Connect(@"CIMV2");
                int c = 0;
                foreach (ManagementObject vhd in vhdsOC)
                {
                    if (m_setupCanceled)
                    {
                        displayDetails("Action has been canceled by user.");
                        displayStepStatus(1, StorageResourceBaseConfigOutput.Status.error);
                        return false;
                    }
                    string file = vhd["DevicePath"] as string;
                    displayDetails("Deleting VHD " + file + ".");
                    // The disk object is removed before its file, since the file is in use while
                    // the disk exists.
                    vhd.Delete();
                    try // Trying to delete the file doesn't always work
                    {
                        // The object path needs backslashes doubled and quotes escaped, so
                        // "D:\VHD0.vhd" becomes Cim_LogicalFile.Name='D:\\VHD0.vhd'.
                        file = "Cim_LogicalFile.Name='" + file.Replace(".cbm", ".vhd").Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                        ManagementPath path = new ManagementPath(file);
                        ManagementObject lf = new ManagementObject(scope, path, null);
                        lf.Delete();
                    }
                    catch { }
                    // The counter rises even when the file deletion fails, since only the disk
                    // object removal is required.
                    c++;
                    displayStepProgress(1, 100 * c / vhdsOC.Count);
                }
                displayDetails("All VHDs deleted.");
                return true;
            }

            /// <summary>
            /// Spreads the requested number of LUNs over the usable drives in drive-letter order,
            /// making LUNs no larger than 2000 GB and no smaller than the minimum size.
            /// </summary>
            private bool CreateVHDs(int nbrOfLuns)
            {
                bool creationFailed = false;
                displayDetails("\nCreating VHDs...");
                ManagementObjectCollection diskDriveOC = m_conf.Query(@"CIMV2", "SELECT * FROM Win32_DiskDrive");
                ManagementObjectCollection volumesOC = m_conf.Query(@"CIMV2", "SELECT * FROM Win32_Volume");
                ManagementObjectCollection physDiskOC = m_conf.Query(@"Microsoft\Windows\Storage", "SELECT * FROM MSFT_PhysicalDisk");
                // Sum of scaled free space over all usable drives; it shrinks by each created LUN
                // so later drives share what is left.
                ulong availableSpace = 0;
                displayStepProgress(3, 0);
                // filter out volumes that are CDROM and possibly others
                System.Collections.Generic.SortedDictionary<string, ManagementObject> usableDrives = new System.Collections.Generic.SortedDictionary<string, ManagementObject>();
                foreach (ManagementObject volume in volumesOC)
                {
                    ulong freeSpace;
                    bool isUsable = m_conf.isUsableVolume(volume, diskDriveOC, physDiskOC, out freeSpace);
                    if (isUsable)
                    {
                        availableSpace += freeSpace;
                        // Drives with the same letter string overwrite each other; availableSpace
                        // still counts both.
                        usableDrives[(string)volume["DriveLetter"]] = volume;
                    }
                }

                int actualNbrOfLuns = 0;
                int remainingLuns = nbrOfLuns;
                ManagementScope scope = m_conf.Connect(@"WMI");
                ManagementClass mc = new ManagementClass(scope, new ManagementPath("WT_Disk"), null);
                System.Collections.Generic.SortedDictionary<string, ManagementObject>.Enumerator dit = usableDrives.GetEnumerator();
                int remainingDrives = usableDrives.Count;
                // For each drive, the LUN size target is the space left divided by the LUNs still
                // to make, raised in count until it is at most 2000 GB.
                while (dit.MoveNext())
                {
                    remainingDrives--;
                    // With LUNs used up but drives left, this together with the decrement and the
                    // first loop pass gives one remaining LUN, so sizePerLun becomes all space
                    // left.
                    if (remainingLuns == 0) remainingLuns++; // if all luns have been assigned but still remain drives -- go for smalles lun possible near to c_minLunCapacityGB

                    // Undone by the first pass of the do loop, so the loop starts from the current
                    // remaining count.
                    remainingLuns--;
                    ulong sizePerLun;
                    do
                    {
                        remainingLuns++;
                        sizePerLun = availableSpace / (ulong)remainingLuns;
                    }
                    while (sizePerLun > ((ulong)2000 * GB));

                    // For example 1000 GB with 4 LUNs left gives 250 GB each; with 200 LUNs left
                    // it gives 5 GB, below the 10 GB floor, and setup stops.
                    if (sizePerLun < c_minLunCapacityGB * GB) // for preventing too small luns for data and vhdx format ...
                    {
                        displayDetails("VHDs could not be created. Reduce number of LUNs.");
                        displayStepStatus(3, StorageResourceBaseConfigOutput.Status.error);
                        return false;
                    }


                    string letter = dit.Current.Key;
                    ManagementObject volume = dit.Current.Value;
                    ulong freeSpace = (ulong)volume["FreeSpace"];
                    // The same scaling as in isUsableVolume is applied so this drive's space
                    // matches what was summed into availableSpace.
                    freeSpace = (ulong)(freeSpace * c_unusableFreeSpaceFactor);

                    // Number of LUNs on this drive; with 600 GB free and 250 GB per LUN, y is 2
                    // and the 100 GB remainder is spread over those two.
                    int y = System.Convert.ToInt32(freeSpace / sizePerLun);
                    // A drive with less free space than one LUN still gets one LUN using all its
                    // space.
                    if (y <= 0)
                        y = 1;
                    else if (freeSpace % sizePerLun >= sizePerLun / 2 && actualNbrOfLuns + y + remainingDrives < nbrOfLuns) // all drives might need space
                    {
                        y++;
                    }
                    // The drive's free space is divided evenly among the LUNs still to make on it,
                    // so 600 GB over y = 2 gives 300 GB each, not 250 GB.
                    for (int x = 0; x < y; x++)
                    {
                        if (m_setupCanceled)
                        {
                            displayDetails("Action has been canceled by user.");
                            displayStepStatus(3, StorageResourceBaseConfigOutput.Status.error);
                            return false;
                        }
                        remainingLuns--;
                        // Size in megabytes of this LUN: the drive's remaining free space divided
                        // by the LUNs still to make here.
                        ulong size = freeSpace / ((ulong)(y - x) * MB);
                        // Names are numbered by the running total across all drives, so they stay
                        // unique, for example VHD0 and VHD1 on D and VHD2 on E.
                        string vhdBaseName = BOSCHVHDNAME + actualNbrOfLuns;
                        string file = letter + "\\" + vhdBaseName + ".vhd";
                        // Newer servers create a .vhdx file while older ones use .vhd.
                        if (m_isServ2012)
                            file += "x";
                        displayDetails("Creating VHD " + file);
                        // Any failure shrinks the request by 1 MB and tries again, at most 100 times
                        // and never below the smallest LUN size, so a failure that shrinking does
                        // not cure, such as an existing file, ends the setup.
                        int tries = 0;
                        do
                        {
                            ManagementBaseObject p;
                            string methodName;
                            if (m_isServ2012)
                            {
                                // Newer servers take the size in bytes with a dynamic disk type,
                                // while older servers take megabytes.
                                methodName = "CreateVhdWTDisk";
                                p = mc.GetMethodParameters(methodName);
                                p["VhdType"] = 2; // Dynamic
                                p["MaxInternalSize"] = size * MB;
                                // The constant is false, so 512-byte logical sectors are
                                // requested.
                                p["LogicalSectorSize"] = (uint)(physicalSectorSize4k ? 4096 : 512);
                                p["ClearData"] = false;
                            }
                            else
                            {
                                methodName = "NewWTDisk";
                                p = mc.GetMethodParameters(methodName);
                                p["ClearPartTable"] = false;
                                p["SizeInMB"] = size;
                            }
                            try
                            {
                                p["DevicePath"] = file;
                                p["Description"] = vhdBaseName;
                                ManagementBaseObject o = mc.InvokeMethod(methodName, p, null);
                                creationFailed = false;
                            }
                            catch // create smaller size
                            {
                                creationFailed = true;
                                if (++tries >= 100 || size * MB <= c_minLunCapacityGB * GB)
                                {
                                    displayDetails("VHDs could not be created.");
                                    displayStepStatus(3, StorageResourceBaseConfigOutput.Status.error);
                                    return false;
                                }
                                // The next attempt asks for 1 MB less, and that smaller value is
                                // what is subtracted from free space once creation succeeds.
                                size--;
                            }
                        } while (creationFailed);
                        actualNbrOfLuns++;

                        // Uses the size that succeeded, so the next LUN on this drive gets an even
                        // share of what is really left.
                        freeSpace -= (size) * MB;
                        availableSpace -= (size) * MB;
                        // Progress is relative to the requested LUN count, so it can pass 100 when
                        // the extra-LUN rule creates more LUNs than requested.
                        displayStepProgress(3, actualNbrOfLuns * 100 / nbrOfLuns);
                    }
                }
                displayDetails("All VHDs created.");
                return true;
            }

            /// <summary>
            /// Maps every virtual disk listed on the server to the target, stopping at the first
            /// one that fails or on cancellation.
            /// </summary>
            private bool MountAllVHDs()
            {
                displayDetails("\nMounting VHDs...");
                displayStepProgress(4, 0);
                ManagementObjectCollection vhdsOC = m_conf.Query(@"WMI", "SELECT * FROM WT_Disk");
                if (vhdsOC == null) return false;
                int c = 0;
                foreach (ManagementObject vhd in vhdsOC)
                {
                    if (m_setupCanceled)
                    {
                        displayDetails("Action has been canceled by user.");
                        return false;
                    }
                    displayDetails("Mounting VHD " + vhd["DevicePath"] + ".");
                    // WTD is the disk's identifier that the target's AddWTDisk method takes.
                    if (!MountVHD((uint)vhd["WTD"]))
                        return false;
                    c++;
                    displayStepProgress(4, 100 * c / vhdsOC.Count);
                }
                displayDetails("All VHDs mounted.");
                return true;
            }

            /// <summary>
            /// Looks up the target by its fixed host name and adds the given disk to it, reporting
            /// any error text, including the inner exception's, in the details view.
            /// </summary>
            private bool MountVHD(uint wtd)
            {
                try
                {
                    ManagementScope scope = m_conf.Connect(@"WMI");
                    ManagementPath path = new ManagementPath("WT_HOST.HOSTNAME='" + BOSCHHOSTNAME + "'");
                    ManagementObject host = new ManagementObject(scope, path, null);
                    ManagementBaseObject p = host.GetMethodParameters("ADDWTDisk");
                    p["WTD"] = wtd;
                    ManagementBaseObject o = host.InvokeMethod("AddWTDisk", p, null);

                    return true;
                }
                catch (Exception e)
                {
                    string msg = e.Message;
                    if (e.InnerException != null && !String.IsNullOrEmpty(e.InnerException.Message))
                        msg += " " + e.InnerException.Message;
                    displayDetails("Error while mounting VHD: " + msg);
                    return false;
                }
            }
        }
        //--------------- end of inner class MSS2008SetupReader

        protected override CapacityReader createCapacityReader(Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration.StorageValidation validator)
        {
            // The capacity reader gets this config so it can share its scopes and credentials.
            return new MSS2008CapacityReader(this,validator);
        }

        /// <summary>
        /// Copies the reader's result into this config before the base handler runs, so anything
        /// the base handler triggers reads the new storage data and success flag.
        /// </summary>
        protected override void m_reader_DataChanged(object sender, ValueType type, object dataSet)
        {
            m_storage = (sender as MSS2008CapacityReader).Storage;
            m_connectSuccess = (sender as MSS2008CapacityReader).ConnectSuccess;
            base.m_reader_DataChanged(sender, type, dataSet);
        }

        /// <summary>
        /// RAID type and spare count are not used by this server type.
        /// </summary>
        protected override SetupReader createSetupReader(int lunCountOrSize,
            StorageResourceBaseConfigOutput outputWindow,
            short raidType, int targetSpareDisks, 
            Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration.StorageValidation validator)
        {
            // The LUN count is passed on as the number of virtual disks to create.
            return new MSS2008SetupReader(this, lunCountOrSize, outputWindow,validator);
        }

        /// <summary>
        /// Setup produces no data set to store.
        /// </summary>
        protected override void m_reader_DataChanged_Setup(object sender, ValueType type, object dataSet)
        {
            // nothing to do
        }

        /// <summary>
        /// Accepts a volume for LUNs only if it has a drive letter, is a local disk with a file
        /// system, is neither boot nor system volume, has more than the minimum LUN size free after
        /// scaling, and sits on fixed disk media that is not flagged as SCM or SSD.
        /// </summary>
        private bool isUsableVolume(ManagementObject vol, ManagementObjectCollection ddCol, ManagementObjectCollection pdCol, out ulong freeSpace)
        {
            // Set up front so callers get zero on an early reject or exception; after the size
            // check fails it keeps the scaled value even though false is returned.
            freeSpace = 0;
            try
            {
                string driveLetter = (string)vol["DriveLetter"];
                if (driveLetter == null)
                {
                    return false;
                }
                UInt32 driveType = (UInt32)vol["DriveType"];
                if (driveType != 3) // local disk
                {
                    return false;
                }
                if ((string)vol["FileSystem"] == null)
                {
                    return false;
                }
                if ((bool)vol["BootVolume"] || (bool)vol["SystemVolume"])
                {
                    return false;
                }

                // Scaled by the factor just below 1, so a volume with 100 GB free counts as
                // slightly less than 100 GB.
                freeSpace = (ulong)vol["FreeSpace"];
                freeSpace = (ulong)(freeSpace * c_unusableFreeSpaceFactor);
                if (freeSpace <= c_minLunCapacityGB * GB)
                {
                    return false;
                }

                // Finds the partitions under this logical disk; each partition's DiskIndex links
                // it to a Win32_DiskDrive with the same Index.
                string mapQuery = "ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + driveLetter + "'} WHERE ResultRole=Antecedent";
                // A null result makes the foreach throw, which the outer catch turns into false.
                ManagementObjectCollection mapToDisksOC = Query(@"CIMV2", mapQuery);
                foreach (ManagementObject mapToDisk in mapToDisksOC)
                {
                    uint diskIndex = (uint)mapToDisk["DiskIndex"];
                    foreach (ManagementObject diskDrive in ddCol)
                    {
                        if ((uint)diskDrive["Index"] == diskIndex)
                        {
                            string mt = (string)diskDrive["MediaType"];
                            if (mt != "Fixed hard disk media")
                            {
                                return false;
                            }
                            // The serial number links the disk drive to the storage namespace's
                            // physical disk, which carries the media type.
                            string serialNumber = (string)diskDrive["SerialNumber"];
                            try
                            {
                                foreach (ManagementObject physDisk in pdCol)
                                {
                                    // Only the first physical disk with a matching serial decides;
                                    // if none matches, the drive is accepted.
                                    if (serialNumber == (string)physDisk["SerialNumber"])
                                    {
                                        UInt16 mediaType = (UInt16)physDisk["MediaType"];
                                        if (mediaType == 4 /*SCM*/ || mediaType == 5 /*SSD*/)
                                        {
                                            return false;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception) { }
                            // The first matching disk drive decides, so other partitions of the
                            // volume are not checked.
                            return true;
                        }
                    }
                }
                // A volume whose partitions match no listed disk drive is accepted.
                return true;
            }
            catch (Exception) { }
            // Reached when any property is missing or of an unexpected type, or a query result is
            // null, so such volumes are rejected.
            return false;
        }

        /// <summary>
        /// Reports whether the setup's target has a non-empty CHAP secret; a failed query is
        /// reported as access denied instead of false.
        /// </summary>
        public bool IsChapPassword()
        {
            ManagementObjectCollection targetsOC = Query(@"WMI", "SELECT * FROM WT_Host");
            if (targetsOC == null)
                throw new Exception(tr("Access denied"));
            foreach (ManagementObject target in targetsOC)
            {
                // Other targets on the server are ignored.
                if (isIxdalinTarget(target) && target["CHAPSecret"] != null && target["CHAPSecret"].ToString().Length > 0)
                    return true;
            }
            return false;
        }

        public override void SetChapPassword(System.Security.SecureString password)
        {
            // Passes the plain-text form to the string overload through the helper's callback.
            Britetec.VidosLite.ConfigManager.Utility.SecureStringTools.Use(password, p => this.SetChapPassword(p));
        }

        /// <summary>
        /// Enables CHAP with a fixed user name when the password is 12 to 16 characters, or
        /// disables it and clears both fields when the password is empty; other lengths are
        /// rejected before any WMI call.
        /// </summary>
        public void SetChapPassword(string password)
        {
            if (password.Length > 0 && (password.Length < 12 || password.Length > 16))
            {
                throw new Exception("Password length incorrect. Must be 12-16 bytes or no password.");
            }
            // Unlike IsChapPassword, a null result here throws NullReferenceException in the
            // foreach rather than the access denied message.
            ManagementObjectCollection targetsOC = Query(@"WMI", "SELECT * FROM WT_Host");
            foreach (ManagementObject target in targetsOC)
            {
                if (isIxdalinTarget(target))
                {
                    if (password.Length > 0)
                    {
                        target["EnableCHAP"] = true;
                        target["CHAPUserName"] = "user";
                        target["CHAPSecret"] = password;
                        target.Put();
                    }
                    else
                    {
                        target["EnableCHAP"] = false;
                        target["CHAPUserName"] = "";
                        target["CHAPSecret"] = "";
                        target.Put();
                    }
                    // Only the first matching target is updated.
                    return;
                }
            }
            // Reached when no target has the setup's host name, meaning setup has not created it.
            throw new Exception("iSCSI target was not created. CHAP password not set.");
        }

        /// <summary>
        /// Compares the target's host name case-insensitively by upper-casing it against the
        /// upper-case constant; a target without a HostName throws NullReferenceException.
        /// </summary>
        private bool isIxdalinTarget(ManagementObject target)
        {
            return ((string)target["HostName"]).ToUpper() == BOSCHHOSTNAME;
        }

        public override void StopThread()
        {
            // nothing to do
        }

        public override void Reset()
        {  // nothing to do
        }

        /// <summary>
        /// Adds one row per setup step, numbered 1 to 5, at positions 0 to 4; DoBaseSetup marks
        /// rows by those positions, so the order here must match its steps.
        /// </summary>
        public override void AddSteps(StorageResourceBaseConfigOutput output)
        {
            TreeNode node = new TreeNode("1" + "\t" + tr("Deleting existing targets") + "\t" + output.m_text_pending);
            output.AddTreeNode(0, node);
            node = new TreeNode("2" + "\t" + tr("Deleting existing VHDs") + "\t" + output.m_text_pending);
            output.AddTreeNode(1, node);
            node = new TreeNode("3" + "\t" + tr("Creating target") + "\t" + output.m_text_pending);
            output.AddTreeNode(2, node);
            node = new TreeNode("4" + "\t" + tr("Creating VHDs") + "\t" + output.m_text_pending);
            output.AddTreeNode(3, node);
            node = new TreeNode("5" + "\t" + tr("Mounting VHDs") + "\t" + output.m_text_pending);
            output.AddTreeNode(4, node);
        }

        //--------------- begin of inner class MSS2008StorageTarget
        private class MSS2008StorageTarget : IscsiStorageLogicalDrive
        {
            /// <summary>
            /// Total usable bytes found by the capacity scan.
            /// </summary>
            private ulong m_capacity;
            /// <summary>
            /// Count of existing enabled virtual disks counted in the scan.
            /// </summary>
            private int m_lunCount;
            /// <summary>
            /// Smallest LUN count setup would need so no LUN exceeds 2000 GB, summed over drive
            /// letters.
            /// </summary>
            private int m_minNrLuns;
            private ArrayList m_diskDrives = new ArrayList();

            public int InitializingProgress { get { return 100; } }
            /// <summary>
            /// RAID level and spares do not affect the result; capacity is converted from bytes to
            /// whole megabytes and then cast to int.
            /// </summary>
            public int AvailableCapacityDisksMB(int raidLevel, int spares) { return (int)(m_capacity / MB); }
            public string InfoText { get { return ""; } }
            public int NumberOfLuns
            {
                get { return m_lunCount; }
                set { m_lunCount = value; }
            }

            public int getMinNumberOfLuns()
            {
                return m_minNrLuns;
            }
            public void setMinNumberOfLuns(int minNrLuns) 
            { 
                m_minNrLuns = minNrLuns; 
            }
            public int NumberOfSpares { get { return 0; } }
            public int MaximumNumberOfSpares { get { return 0; } }
            public ArrayList DiskDrives { get { return m_diskDrives; } }
            public ulong Capacity
            {
                get { return m_capacity; }
                set { m_capacity = value; }
            }
            public void AddDisk(MSS2008DiskDrive disk)
            {
                m_diskDrives.Add(disk);
                // Keeps the capacity equal to the sum of added disk sizes when disks are added
                // through this method.
                m_capacity += disk.Size;
            }
        }
        //--------------- end of inner class MSS2008StorageTarget

        //--------------- begin of inner class MSS2008DiskDrive
        private class MSS2008DiskDrive
        {
            private ulong m_size;
            private UInt32 m_index;
            private string m_status = "";
            private bool m_mediaLoaded;

            public ulong Size
            {
                get { return m_size; }
                set { m_size = value; }
            }
            public UInt32 Index
            {
                get { return m_index; }
                set { m_index = value; }
            }
            public string Status
            {
                get { return m_status; }
                set { m_status = value; }
            }
            public bool MediaLoaded
            {
                get { return m_mediaLoaded; }
                set { m_mediaLoaded = value; }
            }
        }
        //--------------- end of inner class MSS2008DiskDrive

        #region WMI enums
        public enum WorkingStep
        {
            /// <summary>
            /// Order matches the step indices 0 to 4 used by DoBaseSetup and AddSteps, so casting a
            /// member to int gives its row.
            /// </summary>
            deleteTargets, deleteVHDs, createTarget, createVHDs, mountVHDs
        }

        /// <summary>
        /// Members take the values 0 to 6 in order, so LocalDisk is 3, the value the volume filter
        /// compares against.
        /// </summary>
        private enum DriveType
        {
            Unknown, NoRootDirectory, RemovableDisk, LocalDisk, NetworkDrive, CompactDisk, RAMDisk
        }
        #endregion

        #region private members
        
        /// <summary>
        /// Host name of the one target setup creates; target lookups, mounting and CHAP updates all
        /// find it by this name.
        /// </summary>
        private static string BOSCHHOSTNAME = "TG0";
        /// <summary>
        /// Prefix for virtual disk file names and descriptions, followed by a running number.
        /// </summary>
        private static string BOSCHVHDNAME = "VHD";
        private const bool largeLunSupport = false;
        /// <summary>
        /// Chooses the logical sector size passed when creating newer virtual disks.
        /// </summary>
        private const bool physicalSectorSize4k = false;

        /// <summary>
        /// Floor for usable volumes, LUN sizes and the shrink-and-retry loop, in gigabytes.
        /// </summary>
        private static ulong c_minLunCapacityGB = 10;

        private ConnectionOptions m_co;
        private MSS2008Config.MSS2008StorageTarget m_storage;
        /// <summary>
        /// Connected scopes keyed by namespace string such as "WMI" or "CIMV2"; also the lock
        /// object for credential changes.
        /// </summary>
        private Dictionary<string,ManagementScope> m_scopes = new Dictionary<string,ManagementScope>();
        private string m_rootScopeString = "";
        /// <summary>
        /// 2^20 bytes; GB below is 2^30.
        /// </summary>
        private static ulong MB = 1048576;
        private static ulong GB = 1024 * MB;
        /// <summary>
        /// Applied to every free space value before it is compared or split, so LUN sizes stay just
        /// below the reported free space.
        /// </summary>
        private static double c_unusableFreeSpaceFactor = 0.999998;

        #endregion
    }
}

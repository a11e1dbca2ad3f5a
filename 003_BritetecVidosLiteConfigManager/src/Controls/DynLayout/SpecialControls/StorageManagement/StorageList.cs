/*
 * Reads, parses, caches and writes a device's list of recording storage destinations, and keeps
 * matching iSCSI entries in a server system configuration. StorageList sends read and write
 * requests through its device. OnValueResponse routes each reply by opcode to ParseConfStorageList
 * or ParseConfStorageMediumAvail, which turn 20-byte records or 4-byte type codes into
 * StorageDescriptor objects or StorageType values and report them through events. Parsing a list
 * either updates the cached descriptors in place, raising ManagedStorageChanged for each one that
 * changed, or replaces the cache and raises ManagedStorageReadDone. The nested StorageDescriptor
 * holds one record and converts it to and from bytes and display text. Its static helpers read the
 * XML under "/system/storage" into flat StorageInfo rows, which are used to add, find and remove
 * iSCSI, target and lun nodes.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Net;
using System.Xml;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    /// <summary>
    /// Owns the cached descriptor array for one device. The array is null until the first parse or
    /// Add, and ToString, Remove, ToByteArray, HasStorage and GetTotalSize read it directly.
    /// </summary>
    public class StorageList
    {
    // ---------------------------------------------------------------------------
    // StorageDescriptor with help functions
    #region StorageDescriptor

        /// <summary>
        /// This class represents a storage instance.
        /// The values are read and written by the device.
        /// No string values are allowed.
        /// </summary>
        public class StorageDescriptor : IValueView, IReflectionAware
        {
            #region public Enums

            /// <summary>
            /// Span manager mode, carried in byte 13 of a descriptor record; CreateLocal and
            /// CreateMicroVrmDescriptor both set ON.
            /// </summary>
            public enum SpanManager : byte
            {
                OFF             = 0,
                ON              = 1,
                FORMAT_AND_START= 2,
                MIGRATE_AND_START=3,
                /// <summary>
                /// this value is not available with RCT-commanding 
                /// </summary>
                READ_ONLY_MODE  =4
            }

            /// <summary>
            /// Storage kind, read from the first four bytes of a record. Each numeric value is the
            /// bit index of the same kind in StorageMap, so 1 &lt;&lt; (int)type yields its mask
            /// bit; for example SD = 0x0b gives 1 &lt;&lt; 11 = StorageMap.SD. Keep this pairing
            /// when adding members, because IsLocal, IsSecondSD and HasStorage depend on it.
            /// </summary>
            public enum StorageType : int
            {
                FILE                       = 0x02,    //RCT2 device
                RAM                        = 0x03,    //RCT2 device
                ISCSI                      = 0x04,    //RCT2 & RCT3
                USB                        = 0x05,    //RCT2 device
                IDE                        = 0x08,    //RCT2 & RCT3 device
                CF                         = 0x09,    //RCT2 & RCT3 device
                SD                         = 0x0b,    //RCT3 device
                SD_NOT_INSERTED            = 0x0e,    //RCT3 device
                SPAN_FILES         = 0x0c,    //RCT2 span-managr device
                SECOND_SD          = 0x12,    //RCT3 VIP600 device
                SECOND_SD_NOT_INSERTED = 0x13, //RCT3 VIP600 device
                /// <summary>
                /// Set only by CreateMicroVrmDescriptor in this code. As a shift count it reduces
                /// to 30, because C# masks int shift counts to five bits, and no StorageMap mask
                /// uses bit 30.
                /// </summary>
                _MICRO_VRM                 = 0xFE, // not the local device, micro vrm at remote device
                _UNKNOWN                   = 0xFF
            }

            /// <summary>
            /// Span manager state from byte 14 of a record. ToStatusString maps each value to
            /// display text, and HasStorage treats OFFLINE and ERROR as unavailable.
            /// </summary>
            public enum ManagerStatus : byte
            {
                INACTIVE        =       0,
                STARTING        =       1,
                FORMATING       =       2,
                MIGRATING       =       3,
                OFFLINE         =       4,
                ONLINE          =       5,
                STOPPING        =       6,
                ERROR           =       7,
                WRITE_PROTECTION =       8,
                /// <summary>
                /// Paired with StorageType._MICRO_VRM by CreateMicroVrmDescriptor and shown as
                /// "Remote access".
                /// </summary>
                _MICRO_VRM      =       255 // not the local device, micro vrm at remote device
            }

            /// <summary>
            /// Byte 12 of a record. ENABLED entries advance the export counter in FromByteArray and
            /// the local target numbering in ParseConfStorageList.
            /// </summary>
            public enum iSCSIExport : byte
            {
                LOCAL_ONLY      =       0,
                iSCSI_ENABLED   =       1
            }

            /// <summary>
            /// Migration state decoded from bytes 16 to 18 of a record; Update compares it field by
            /// field and copies it as a whole.
            /// </summary>
            public struct MigrationStatus
            {
                /// <summary>
                /// The number of stages, five here, is the denominator of the step shown while
                /// migrating, and the step shown is the stage value plus one.
                /// </summary>
                public enum Stage : byte
                // order is important ####!!!!
                // see .\vrm\span_device\shared\include\ipc\mgr_comm_int.h::SpanMgrMigrState
                {
                    INIT        = 0,
                    FORMAT_SPANS= 1,
                    UPDATE_HEADER=2,
                    COPY_DATA   = 3,
                    DONE        = 4
                };

                public Stage 	stage;
                public byte    progress; // in percent
                public byte    error;
            }

            /// <summary>
            /// Bit masks indexed by StorageType values. Combined masks are passed to HasStorage;
            /// for example FIRST_LOCAL tests USB, IDE, CF, SD, span files and SD over USD at once.
            /// </summary>
            [Flags]
            // order is important ####!!!!
            // see .\vrm\span_device\shared\include\ipc\mgr_comm_int.h::StorageDeviceBitmask
            public enum StorageMap : int
            {
                FILE                       = 1 << 2,
                RAM                        = 1 << 3,
                ISCSI                      = 1 << 4,
                USB                        = 1 << 5,
                IDE                        = 1 << 8,
                CF                         = 1 << 9,
                SD                         = 1 << 11,
                SD_NOT_INSERTED            = 1 << 14,
                SPAN_FILES                 = 1 << 12,
                SECOND_SD                        = 1 << 18,
                SECOND_SD_NOT_INSERTED            = 1 << 19,
                SD_OVER_USD                      = 1 << 22,
                FIRST_LOCAL = USB | IDE | CF | SD | SPAN_FILES | SD_OVER_USD,
                /// <summary>
                /// ALL covers bits 0 through 23, which includes every single-type bit defined
                /// above.
                /// </summary>
                ALL = 0xFFFFFF,
            }
            #endregion

            #region public Member variables
            /// <summary>
            /// I: Type of this device
            /// </summary>
            public StorageType      type;

            /// <summary>
            /// I: Inet address of iSCSI server (0 = local)
            /// </summary>
            public uint    ipAddress;

            /// <summary>
            /// I: Target Idx of the iSCSI storage
            /// (Number of exported iSCSI destinations this \n
            /// destination added to. First added destination \n
            /// has index 0, second index 1 and so on.
            /// RCT does not accept indices greater 1 as iSCSI server.)
            /// </summary>
            public byte             targetIdx;

            /// <summary>
            /// I: LUN in the addressed iSCSI server.
            /// RCT doesn't accept luns greater 1
            /// as iSCSI server.
            /// </summary>
            public byte             lun;


            /// <summary>
            /// O: Some spans addressed to this span (in iSCSI mode with iSCSI server)
            /// </summary>
            public iSCSIExport  export;

            /// <summary>
            /// O: Auto-mode of the span manager
            /// </summary>
            public SpanManager  spanManager;

            /// <summary>
            /// O: Die Stellung des Span-Managers (Managers an oder aus usw.)
            /// </summary>
            public ManagerStatus    mgrStatus;

            /// <summary>
            /// O / K: Fehler des mgr, Busy, etc
            /// </summary>
            public byte             mgrError;

            /// <summary>
            /// O / F: Flags of the state of the storage destination.
            /// If in migration, the bits were set indicating the source type.
            /// </summary>
            public byte             flags;

            /// <summary>
            /// Storage threshold for predructive maintenance alarm
            /// </summary>
            public byte             storageThreshold;

            /// <summary>
            /// Status of storage migration. Locked for recording.
            /// </summary>
            public MigrationStatus  migrationStatus;


            /// <summary>
            /// O: Format Progress 0...100 %
            /// </summary>
            public byte             fmtProgress;

            /// <summary>
            /// utilization 0...100% inklusive reservierter Daten
            /// </summary>
            public byte             utilization;

            /// <summary>
            /// Interne Variable
            /// Gibt den Index an, an dem dieser Span im VRM exportiert ist.
            /// Wird alleine in der Klasse StorageList benutzt.
            /// </summary>
            internal static byte     _num_exported;

            /// <summary>
            /// Position of this descriptor among the exported entries of the same parsed list,
            /// taken from the static counter in FromByteArray. An entry that is not exported gets
            /// the index the next exported entry will take.
            /// </summary>
            internal byte _discoveryIdx;

            // property for the arithmetic of target/lun e.g. for NVRs
            // this is a micro VRM;
            // the device on which the micro VRM runs;
            // if ip is not the (sub-)device ip then exped NVR, server-vrm etc.
            //
            internal uint	_microVrmIp;
            #endregion

            #region public Helperfunctions

            /// <summary>
            /// span config information for KDD disabling encryption
            /// </summary>
            public FsSpanReader.FsSpan fsSpan;

            /// <summary>
            /// Set to true by CreateLocal; FromByteArray and CreateMicroVrmDescriptor leave it
            /// false.
            /// </summary>
            public bool newlyAdd;

            /// <summary>
            /// I: Creates the string representaion of the iSCSI server for the address range
            /// </summary>
            public string IpAddress
            {
                // Converts between the packed 32-bit address and its text form through NetUtil.
                // Elsewhere in this class a zero address denotes local storage.
                get { return NetUtil.GetIpAddressString(ipAddress); }
                set { ipAddress = NetUtil.GetIpAddressInt(value); }
            }

            /// <summary>
            /// Creates the string representation of iSCSI ip address with target and lun
            /// </summary>
            public string FullStorageAddress
            {
                // Joins address, target and lun with backslashes. Remove uses this string as the
                // identity of a descriptor, so the type is not part of that match.
                get { return IpAddress + "\\" + targetIdx.ToString() + "\\"
                    + lun.ToString();}
            }

            /// <summary>
            /// True if the storage type is a local medium
            /// </summary>
            public bool IsLocal
            {
                // Shifts 1 by the type value and tests the result against the local-media bits.
                // For USB (5) the shift gives 1 << 5, which is in the mask, while ISCSI (4) and
                // RAM (3) give bits outside it.
                get { return ( (1<<(int)type) & (int)(StorageMap.USB|StorageMap.IDE|StorageMap.CF|StorageMap.SD|
                                    StorageMap.SPAN_FILES| StorageMap.SD_OVER_USD| StorageMap.SECOND_SD )) != 0 ; }
            }

            public bool IsSecondSD
            {
                // True only for SECOND_SD (0x12), whose shift gives 1 << 18. The not-inserted
                // variant maps to bit 19 and is excluded.
                get { return ( (1<<(int)type) & (int)(StorageMap.SECOND_SD) ) != 0 ; }
            }

            /// <summary>
            /// Evaluated per instance at construction. With the five Stage members it is 5, and
            /// ToStatusString uses it as the total step count.
            /// </summary>
            private int m_numSteps = Enum.GetValues(typeof(MigrationStatus.Stage)).Length;

            #endregion

            #region public class StorageInfo
            /// <summary>
            /// One row per lun that GetDbStorageInfo finds in the XML. It carries the ids needed to
            /// build removal paths, plus counters shared with its sibling rows.
            /// </summary>
            public class StorageInfo
            {
                public string iscsiId;
                public string targetId;
                public string lundId;
                public string lunOwner;
                public string type;
                public bool   unmanaged;
                /// <summary>
                /// Shared by every row of the same target; holds how many of that target's luns
                /// were read.
                /// </summary>
                public StorageInfo.Counter luns;
                /// <summary>
                /// Shared by every row of the same iSCSI node; holds how many target elements were
                /// read under it, including targets without an id or without luns.
                /// </summary>
                public StorageInfo.Counter targets;

                /// <summary>
                /// A class rather than an int, so that several rows hold one counter by reference
                /// and a decrement made while removing one row is seen by the others.
                /// </summary>
                public class Counter
                {
                    public int number;
                }
            }
            #endregion

            #region IValueView-Implementation
            /// <summary>
            /// Label and member-name pairs for the value view. The second column names fields or
            /// properties of this class as text, so renaming a member requires changing its entry
            /// here.
            /// </summary>
            public string[,] VVItems
            {
                get
                {
                    return new string[,]{
                        {"StorageType",     "type"},
                        {"IP-Address",      "IpAddress"},
                        {"Target index",    "targetIdx"},
                        {"Lun",             "lun"},
                        {"Fmt progress",    "fmtProgress"},
                        {"Utilization",     "utilization"},
                        {"iSCSI export",    "export"},
                        {"Span manager",    "spanManager"},
                        {"Mgr status",      "mgrStatus"},
                        {"Mgr error",       "mgrError"},
                        {"Flags",           "flags"},
                        {"Storage threshold", "storageThreshold"}
                        };
                }
            }
            #endregion

            #region Special Constructors
            public StorageDescriptor()
            {
            }

            public StorageDescriptor(StorageType _type)
            {
                type = _type;
            }

            /// <summary>
            /// Builds a new local destination with target 0, lun 1, exporting enabled and span
            /// manager ON, marked as newly added. The address stays 0, which this class treats as
            /// local.
            /// </summary>
            public static StorageDescriptor CreateLocal(StorageType _type)
            {
                StorageDescriptor d = new StorageDescriptor(_type);
                d.newlyAdd = true;
                d.targetIdx = 0;
                d.lun = 1;
                d.export = iSCSIExport.iSCSI_ENABLED;
                d.spanManager = SpanManager.ON;
                return d;
            }

            /// <summary>
            /// Decodes one 20-byte record starting at offset: bytes 0 to 3 type, 4 to 7 address, 8
            /// target, 9 lun, 10 format progress, 11 utilization, 12 export, 13 span manager mode,
            /// 14 manager status, 15 manager error, 16 and 17 migration stage and progress, 18
            /// flags, 19 threshold. The array must hold at least offset + 20 bytes.
            /// </summary>
            public static StorageDescriptor FromByteArray(byte[] data, short offset)
            {
                StorageDescriptor storageDescriptor = new StorageDescriptor();

                storageDescriptor.type            = (StorageType)ConvertArray.ToUInt32(data, offset + 0);
                storageDescriptor.ipAddress        = ConvertArray.ToUInt32(data, offset + 4);
                storageDescriptor.targetIdx        = data[offset + 8];
                storageDescriptor.lun            = data[offset + 9];
                storageDescriptor.fmtProgress    = data[offset + 10];
                storageDescriptor.utilization    = data[offset + 11];
                storageDescriptor.export        = (iSCSIExport)data[offset + 12];
                storageDescriptor.spanManager    = (SpanManager)data[offset + 13];
                storageDescriptor.mgrStatus        = (ManagerStatus)data[offset + 14];
                storageDescriptor.mgrError        = data[offset + 15];
                storageDescriptor.flags            = data[offset +18];
                storageDescriptor.storageThreshold = data[offset + 19];

                // Starts the span details at UNKNOWN rather than at the enum's zero value;
                // CreateMicroVrmDescriptor does the same.
                storageDescriptor.fsSpan.internalError = FsSpanReader.FsSpan.InternalErrorType.UNKNOWN;

                storageDescriptor.migrationStatus =new MigrationStatus();
                storageDescriptor.migrationStatus.stage    = (MigrationStatus.Stage)data[offset + 16];
                storageDescriptor.migrationStatus.progress = data[offset + 17];
                storageDescriptor.migrationStatus.error    = data[offset + 18];

                // A record at offset 0 starts a new list, so the static export counter is reset
                // here. Records of one list must therefore be decoded in order from the first one;
                // interleaving two lists would mix their counts.
                if(offset == 0)
                {
                    _num_exported = 0;
                }
                // Example: export bytes 1, 0, 1 give indexes 0, 1, 1 and leave the counter at 2.
                storageDescriptor._discoveryIdx = _num_exported;
                if(storageDescriptor.export == iSCSIExport.iSCSI_ENABLED)
                {
                    _num_exported++;
                }

                return storageDescriptor;
            }

            /// <summary>
            /// Creates a micro VRM storage desriptor
            /// </summary>
            /// <param name="span"></param>
            /// <returns></returns>
            public static StorageDescriptor CreateMicroVrmDescriptor(RecSpanManager.RecSpanMgrData span)
            {
                // Describes storage reached through another device's span manager. The storage
                // address comes from storageIp, spanMgrIp is kept for ToString, and both type and
                // status are set to the _MICRO_VRM markers.
                StorageDescriptor sd = new StorageDescriptor();

                sd.ipAddress        = span.storageIp;
                sd._microVrmIp	    = span.spanMgrIp;
                sd.spanManager      = SpanManager.ON;
                sd.lun              = span.lun;
                sd.targetIdx        = span.targetIdx;

                sd.type             = StorageType._MICRO_VRM;
                sd.mgrStatus        = ManagerStatus._MICRO_VRM;

                sd.fsSpan.internalError = FsSpanReader.FsSpan.InternalErrorType.UNKNOWN;

                return sd;
            }
            #endregion

            #region CompareAndUpdate
            /// <summary>
            /// Identity test on address, lun, target and type only. Status fields do not affect it,
            /// which lets ParseConfStorageList match a fresh record to its cached counterpart.
            /// </summary>
            public bool CompareTo(StorageDescriptor s)
            {
                return (s.ipAddress == ipAddress &&
                    s.lun == lun &&
                    s.targetIdx == targetIdx &&
                    s.type == type);
            }

            /// <summary>
            /// Copies the status fields from s into this object and reports whether any compared
            /// field differed. spanManager, mgrError, flags and storageThreshold are neither
            /// compared nor copied, so a change in them alone returns false.
            /// </summary>
            public bool Update(StorageDescriptor s)
            {
                bool notequal = s.mgrStatus != mgrStatus;

                notequal |= s.export != export;
                notequal |= s.migrationStatus.stage != migrationStatus.stage;
                notequal |= s.migrationStatus.progress != migrationStatus.progress;
                notequal |= s.migrationStatus.error != migrationStatus.error;
                notequal |= s.fmtProgress != fmtProgress;
                notequal |= s.utilization != utilization;

                fmtProgress     = s.fmtProgress;
                utilization     = s.utilization;
                mgrStatus       = s.mgrStatus;
                export          = s.export;
                // Assigns the struct by value, so later changes to s.migrationStatus do not reach
                // this object.
                migrationStatus = s.migrationStatus;

                return notequal;
            }
            #endregion

            /// <summary>
            /// Size in bytes of one record, used both for encoding and for splitting a received
            /// list.
            /// </summary>
            public static int len = 20;

            #region IReflectionAware-Implementation
            /// <summary>
            /// Writes only type, address, target, lun, export, span manager mode and manager
            /// status. Bytes 10, 11 and 15 to 19 stay zero, so progress, utilization, errors, flags
            /// and threshold are not carried in the buffer.
            /// </summary>
            public byte[] ToByteArray()
            {
                byte[] buffer = new byte[len];

                ConvertArray.ToUInt32Arr((uint)type).CopyTo(buffer, 0);
                ConvertArray.ToUInt32Arr(ipAddress).CopyTo(buffer, 4);
                buffer[8] = targetIdx;
                buffer[9] = lun;
                buffer[12] = (byte)export;
                buffer[13] = (byte)spanManager;
                buffer[14] = (byte)mgrStatus;

                return buffer;
            }
            #endregion

            #region Object-Implementation
            /// <summary>
            /// Display name by type. CF, RAM and USB are not translated, and types without a case,
            /// such as span files or the SD variants other than SD, fall back to the default object
            /// text.
            /// </summary>
            public override string ToString()
            {
                switch(type)
                {
                    case StorageType.IDE: return tr("IDE hard disk");
                    case StorageType.CF: return "Compact Flash";
                    case StorageType.SD: return tr("SD card");
                    case StorageType.FILE: return tr("File");
                    // ISCSI shows the storage address, while the _MICRO_VRM case below shows the
                    // span manager's address instead.
                    case StorageType.ISCSI: return "iSCSI " + IpAddress + "\\" + targetIdx.ToString()
                        + "\\" + lun.ToString();
                    case StorageType.RAM: return "RAM";
                    case StorageType.USB: return "USB";
                    case StorageType._MICRO_VRM: return "BVIP iSCSI " + 
                        NetUtil.GetIpAddressString(_microVrmIp) + "\\" + targetIdx.ToString()
                        + "\\" + lun.ToString();
                    default: return base.ToString();
                }
            }

            /// <summary>
            /// Status text chosen by manager status, filling in format progress, migration step or
            /// free space as each state needs.
            /// </summary>
            public string ToStatusString()
            {
                switch(mgrStatus)
                {
                    case ManagerStatus.INACTIVE:    return tr("Inactive");
                    case ManagerStatus.STARTING:    return tr("Starting");
                    case ManagerStatus.FORMATING:   return string.Format(tr("Formatting: {0}%"), fmtProgress);
                    // With no migration error, shows stage + 1 out of the stage count; for example
                    // COPY_DATA (3) at 40 percent gives "Migrating: (4/5) 40%". Any nonzero error
                    // replaces the whole text with an untranslated message.
                    case ManagerStatus.MIGRATING:
                    {
                        string s = "";
                        if (migrationStatus.error == 0) 
                        {
                            s = tr("Migrating:") + " ";
                            s += "(" + ((byte)((byte)migrationStatus.stage + 1)).ToString() + "/" 
                                + m_numSteps.ToString() + ") ";
                            s += migrationStatus.progress + "%";
                        } 
                        else 
                        {
                            s = "migration error"; 
                        }
                        return s;
                    }
                    case ManagerStatus.OFFLINE:     return tr("Offline");
                    // Free space is 100 minus utilization, so utilization 30 shows "Online (free
                    // 70%)".
                    case ManagerStatus.ONLINE:      return string.Format(tr("Online (free {0}%)"), 100-utilization);
                    case ManagerStatus.STOPPING:    return tr("Stopping");
                    case ManagerStatus.ERROR:
                    {
                        // A nonzero span error code gives a specific message from StorageStatus;
                        // otherwise the generic error text is used.
                        if(fsSpan.error != 0)
                        {
                           return StorageStatus.GetErrorString(fsSpan.error);
                        }
                        return tr("Error");
                    }
                    case ManagerStatus._MICRO_VRM:  return tr("Remote access");
                    default:                        return tr("Unknown");
                }
            }

            /// <summary>
            /// Picks a unit by magnitude and divides to match. Values above 1048576 MB (1024 *
            /// 1024) are shown in TB, values above 1024 MB in GB, and smaller values stay in MB.
            /// For example 1536 gives 1.5 with "GB", while exactly 1024 stays 1024 "MB" because the
            /// tests are strict.
            /// </summary>
            private static double ScaleSize(double megabytes, out string units)
            {
                if (megabytes > 1048576.0)
                {
                    units = "TB";
                    megabytes = (megabytes / 1024.0) / 1024.0;

                }
                else if (megabytes > 1024.0)
                {
                    units = "GB";
                    megabytes = megabytes / 1024.0;
                }
                else
                {
                        units = "MB";
                }
                return megabytes;
            }

            public static string MegaBytesToString(double megabytes)
            {
                string units;
                double newValue;
                newValue = ScaleSize(megabytes, out units);

                // Prints at most two decimals without trailing zeros, so 1536 MB becomes "1.5 GB";
                // the decimal separator follows the current culture.
                return String.Format("{0:0.##} {1}", newValue, units);
            }

            /// <summary>
            /// When the manager is online and the span size is nonzero, reports usage against the
            /// scaled total; for example utilization 25 with a size of 2048 gives "25% of 2 GB in
            /// use". Otherwise it falls back to ToStatusString.
            /// </summary>
            public string ToSingleStatusString()
            {
                if (mgrStatus == ManagerStatus.ONLINE && fsSpan.Size != 0)
                {
                    string units;
                    double newValue;
                    newValue = ScaleSize(fsSpan.Size, out units);
                    return String.Format(tr("{0}% of {1:0.##} {2} in use"), utilization, newValue, units);

                }
                return ToStatusString();
            }

            /// <summary>
            /// Type name without address details. Unlisted values print their low byte in hex; for
            /// example _UNKNOWN gives "Unknown (0xff)".
            /// </summary>
            public static string ToShortString(StorageType type)
            {
                switch(type)
                {
                    case StorageType.IDE:
                            return tr("IDE hard disk");
                    case StorageType.CF:
                            return "Compact Flash";
                    case StorageType.SD:
                            return tr("SD card");
                    case StorageType.FILE:
                            return tr("File");
                    case StorageType.ISCSI: 
                            return "iSCSI";
                    case StorageType.RAM: 
                            return "RAM";
                    case StorageType.USB: 
                            return "USB";
                    case StorageType._MICRO_VRM:
                            return "BVIP iSCSI";
                    default:
                        return String.Format("Unknown (0x{0:x})", (byte)type);
                }
            }

            #endregion

            #region DBStorageContainer

            /// <summary>
            /// read info from systemconfig
            /// </summary>
            /// <param name="onlyUnmanaged">onlyUnmanaged</param>
            /// <param name="systemConfig"> config instance </param>
            /// <returns></returns>
            public static List<StorageInfo> GetDbStorageInfo(bool onlyUnmanaged,
                ISystemConfig systemConfig)
            {
                // Returns null when the config is not a SystemConfigServer. Any exception is
                // swallowed: a failure before the list is created also yields null, while a
                // failure during the walk yields the rows read so far.
                List<StorageInfo> storages = null;

                try
                {
                    if(systemConfig is SystemConfigServer)
                    {
                        string strStorage = systemConfig.GetValue("/system/storage", "");
                        XmlDocument doc = new XmlDocument();
                        // Wraps the stored fragment in a root element so that several sibling
                        // iscsi elements parse as one document; an empty value yields an empty
                        // list.
                        doc.LoadXml("<root>" + strStorage + "</root>");

                        XmlNode node = doc.FirstChild;

                        storages = new List<StorageInfo>();

                        foreach(XmlNode iscsi in node.ChildNodes)
                        {
                            // Only iscsi elements are read. Each one must carry an id attribute,
                            // and group="unmanaged" marks it unmanaged.
                            if(iscsi.Name != "iscsi" || iscsi.Attributes == null) { continue; }

                            XmlNode xnGroup = iscsi.Attributes.GetNamedItem("group");
                            bool unmanaged = xnGroup != null && xnGroup.Value == "unmanaged";
                            // Managed nodes are skipped only when onlyUnmanaged is set; otherwise
                            // every iscsi node with an id is read.
                            if(!(onlyUnmanaged && !unmanaged))
                            {
                                StorageInfo.Counter numberOfIscsiLuns = new StorageInfo.Counter();
                                // Remembers where this node's rows begin, so its shared target
                                // counter can be attached to them after all its targets are
                                // walked.
                                int firstStorageIndex = storages.Count;

                                XmlNode xnId = iscsi.Attributes.GetNamedItem("id");
                                if(xnId == null) { continue; }
                                string iscsiId = xnId.Value;

                                foreach(XmlNode target in iscsi.ChildNodes)
                                {
                                    if(target.Name != "target") { continue; }

                                    StorageInfo.Counter numberOfTargetLuns = new StorageInfo.Counter();
                                    // Same for the target: rows from index tsi onward belong to it
                                    // and receive its lun counter.
                                    int tsi = storages.Count;

                                    xnId = target.Attributes.GetNamedItem("id");
                                    string tid = null;
                                    if(xnId != null)
                                        tid = xnId.Value;

                                    foreach(XmlNode lun in target.ChildNodes)
                                    {
                                        // Luns under a target without an id are skipped, as are
                                        // luns without an id, but such a target still counts
                                        // toward the node's target counter.
                                        if(lun.Name != "lun" || tid == null) { continue; }

                                        xnId = lun.Attributes.GetNamedItem("id");
                                        if(xnId == null) { continue; }
                                        string lid = xnId.Value;

                                        string lunOwner = null;
                                        string lunType  = null;
                                        foreach(XmlNode nodeLun in lun.ChildNodes)
                                        {
                                            // Owner and type are optional child elements. A
                                            // missing owner leaves lunOwner null;
                                            // RemoveCompleteFromVrmDb then deletes the whole iscsi
                                            // node, and IsIscsiUnmanagedAndNotOwned treats the lun
                                            // as unowned.
                                            if(nodeLun.Name == "owner") { lunOwner = nodeLun.InnerText; }
                                            else if(nodeLun.Name == "type") { lunType = nodeLun.InnerText; }
                                        }

                                        numberOfTargetLuns.number++;
                                        StorageInfo s = new StorageInfo();
                                        s.lundId     = lid;
                                        s.iscsiId    = iscsiId;
                                        s.lunOwner   = lunOwner;
                                        s.targetId   = tid;
                                        s.unmanaged  = unmanaged;
                                        s.type       = lunType;
                                        storages.Add(s);

                                    } // for each lun

                                    // Incremented once per target element, so this counter holds
                                    // targets, not luns. Example: targets with 2 and 1 luns
                                    // produce three rows. The first two share a lun count of 2,
                                    // the third has 1, and all three share a target count of 2.
                                    numberOfIscsiLuns.number++;
                                    for(int ti = tsi; ti < storages.Count; ti++)
                                    {
                                        storages[ti].luns = numberOfTargetLuns;
                                    }

                                } // for each target

                                for(int iscsiIndex= firstStorageIndex; iscsiIndex < storages.Count; iscsiIndex++)
                                {
                                    storages[iscsiIndex].targets = numberOfIscsiLuns;
                                }

                            } // not only unmanaged or unmanaged

                        } // for each iscsi

                    }// end server

                }
                catch(Exception)
                {
                }

                return storages;
            }

            /// <summary>
            /// Removes all luns or targets of the given devices from the given systemconfigs
            /// VRM 2.5 and higher.
            /// Key of param deviceUrlIdsBySystemConfig: systemconfig id
            /// Value of param deviceUrlIdsBySystemConfig: list with device urlids in systemconfig
            /// Returns -1 on error, otherwise 0
            /// </summary>
            public static int RemoveCompleteFromVrmDb(Dictionary<string, List<string>> deviceUrlIdsBySystemConfig)
            {
                // An empty map returns -1; otherwise the method returns 0 whatever the individual
                // removals do.
                if (deviceUrlIdsBySystemConfig.Count == 0)
                {
                    return -1;
                }

                // for each system config, search strings
                foreach (var systemConfigKeyValuePair in deviceUrlIdsBySystemConfig)
                {
                    ISystemConfig systemConfig = SystemConfigCollection.Get(systemConfigKeyValuePair.Key);

                    // Only primary server configs are edited; a null config, a config of another
                    // type and a backup server are all skipped.
                    if (systemConfig?.Type != SCDBType.Server || systemConfig.IsBackupServer)
                    {
                        continue;
                    }

                    // Reads only unmanaged rows, so this method never removes managed iSCSI
                    // entries.
                    List<StorageDescriptor.StorageInfo> storages =
                        GetDbStorageInfo(true, systemConfig);

                    if (storages != null)
                    {
                        // check unmanaged entries and delete
                        foreach (StorageDescriptor.StorageInfo s in storages)
                        {
                            // A row matches when either its lun owner or its iSCSI id is one of
                            // the listed device ids.
                            if (systemConfigKeyValuePair.Value.Contains(s.lunOwner) ||
                                systemConfigKeyValuePair.Value.Contains(s.iscsiId))
                            {
                                // The path starts at the iscsi node. A row without an owner
                                // deletes this whole node, while rows with an owner may narrow the
                                // path below.
                                string selectPath = "/system/storage/iscsi[@id='" + s.iscsiId + "']";

                                // Removes the narrowest node that leaves its siblings intact, and
                                // decrements the shared counters so later rows of the same node
                                // choose correctly. With one target holding two luns and a second
                                // target holding one, the first lun deletes its lun node (luns
                                // drops to 1), the second deletes its target (targets drops to 1),
                                // and the third deletes the whole iscsi node.
                                if (s.lunOwner != null)
                                {
                                    if (s.luns.number > 1)
                                    {
                                        // more luns on target, delete this lun entry
                                        selectPath += "/target[@id='" + s.targetId + "']";
                                        selectPath += "/lun[@id='" + s.lundId + "']";
                                        s.luns.number--;
                                    }
                                    else if (s.targets.number > 1)
                                    {
                                        // more targets on iscsi, delete this target entry
                                        selectPath += "/target[@id='" + s.targetId + "']";
                                        s.targets.number--;
                                    }
                                }

                                // delete node
                                systemConfig.RemoveValue(selectPath);
                            }
                        }
                    }
                }
                return 0;
            }

            /// <summary>
            /// writes or changes target entries
            /// in database. works with VRM 2.5 and higher.
            /// </summary>
            /// <param name="systemConfig">ISystemConfig containing device</param>
            /// <param name="add">adding if true, removing if false</param>
            /// <param name="deviceIp">device that hosts the systemconfig</param>
            /// <param name="pwd">iSCSI password</param>
            /// <param name="type">Store type</param>
            /// <returns>Returns the db return type</returns>
            public int WriteToVrmDb(ISystemConfig systemConfig, bool add,
                uint deviceIp, string pwd, int type)
            {
                // Returns -1 without a config; otherwise it returns 0 in both the add and the
                // remove path.
                if (systemConfig == null)
                    return -1; //super bad

                string deviceString = NetUtil.GetIpAddressString(deviceIp);
                string targetString = IpAddress;
                // An address of 0, or one equal to the device's own address, means the device's
                // local storage. Such an entry is keyed by the device address and written without
                // an owner.
                bool local = ipAddress == 0 || ipAddress == deviceIp;

                if(local)
                {
                    targetString = deviceString;
                }

                // Example: local storage with target 0 and lun 1 is stored under iscsi[@id =
                // device address]/target[@id='0']/lun[@id='1'], with its type set to the given
                // number.
                string selectPath = "/system/storage/iscsi[@id='" + targetString + "']";

                if (add)
                {
                    // standard set values
                    systemConfig.SetValue(selectPath + "/type", "other");
                    // Added entries are always placed in the unmanaged group, which is the group
                    // GetDbStorageInfo(true, ...) later reads back for removal.
                    systemConfig.SetValue(selectPath + "/@group", "unmanaged");
                    // A null or empty password skips this write, so any stored password is left as
                    // it is.
                    if(pwd != null && pwd.Length > 0)
                    {
                        systemConfig.SetValue(selectPath + "/password", pwd);
                    }

                    selectPath = selectPath + "/target[@id='" + targetIdx.ToString() + "']";
                    selectPath = selectPath + "/lun[@id='" + lun.ToString() + "']";

                    systemConfig.SetValue(selectPath + "/type", type.ToString());

                    // Remote storage records this device as the owner of the lun, which
                    // IsIscsiUnmanagedAndNotOwned compares against.
                    if(!local)
                    {
                        systemConfig.SetValue(selectPath + "/owner", deviceString);
                    }
                }
                else
                {
                    // remove one target
                    List<StorageDescriptor.StorageInfo> storages =
                        GetDbStorageInfo(true, systemConfig);

                    // Only unmanaged rows are searched. The matching row is removed with the same
                    // lun, target or whole-node narrowing as in RemoveCompleteFromVrmDb, but the
                    // shared counters are not decremented here.
                    if (storages != null)
                    {
                        foreach (StorageDescriptor.StorageInfo s in storages)
                        {
                            if (s.iscsiId == targetString &&
                                s.targetId == targetIdx.ToString() &&
                                s.lundId == lun.ToString())
                            {
                                selectPath = "/system/storage/iscsi[@id='" + s.iscsiId + "']";
                                if (s.luns.number > 1)
                                {
                                    selectPath = selectPath + "/target[@id='" + s.targetId + "']";
                                    selectPath = selectPath + "/lun[@id='" + s.lundId + "']";
                                }
                                else if (s.targets.number > 1)
                                {
                                    selectPath = selectPath + "/target[@id='" + s.targetId + "']";
                                }

                                systemConfig.RemoveValue(selectPath);
                            }

                        }
                    }
                }

                return 0;
            }

            /// <summary>
            /// Tests, if the device is configured to the given iSCSI server
            /// </summary>
            /// <param name="iscsiId">iscsi identifier</param>
            /// <returns></returns>
            public static bool IsIscsiInSystem(string iscsiId, IDevice device)
            {
                // Collects every system config tied to the device; if there are none, the iSCSI
                // server is reported as not configured.
                var systemConfigs = SystemConfigCollection.GetSystemConfigAndSCDevice(device.URL.ID);
                if (systemConfigs.Count == 0)
                {
                    return false;
                }

                // load storage whether exists
                foreach (var systemConfigData in systemConfigs)
                {
                    ISystemConfig systemConfig = systemConfigData.Value1; // cast of vrm db

                    // A null config entry ends the search with false, even if a later config would
                    // match.
                    if (systemConfig == null)
                    {
                        return false;
                    }

                    List<StorageInfo> storages = GetDbStorageInfo(false, systemConfig);
                    if (storages != null && storages.Count > 0)
                    {
                        // check unmanaged entries
                        foreach (StorageInfo s in storages)
                        {
                            if (s.iscsiId == iscsiId)
                            {
                                // The first row with this iSCSI id decides: a managed row gives
                                // true, an unmanaged row gives false.
                                return s.unmanaged ? false : true;
                            }
                        }
                    }
                }

                return false;
            }


            /// <summary>
            /// flags a device lun as owned in unmanaged-case
            /// </summary>
            /// <param name="systemConfig">ISystemConfig containing device</param>
            /// <param name="desc">lun descriptor</param>
            /// <param name="device_ip">device that hosts the systemconfig</param>
            /// <returns>Returns false if the lun is managed or owned by another device</returns>
            public static bool IsIscsiUnmanagedAndNotOwned(ISystemConfig systemConfig, SM_IscsiDevice.IscsiLun desc, string device_ip)
            {
                // Without a config there is no entry that could claim the lun, so it counts as
                // usable.
                if (systemConfig == null)
                    return true;

                List<StorageInfo> storages = GetDbStorageInfo(false, systemConfig);
                string iscsiId = desc.IpAddressString;
                string lunId = desc.LunId.ToString();
                string targetId = desc.TargetIdx.ToString();

                if(storages != null && storages.Count > 0)
                {
                    foreach (var s in storages)
                    {
                        // The first row matching address, target and lun decides. The result is
                        // true only when that row is unmanaged and either has no owner or is owned
                        // by device_ip; otherwise it is false. With no matching row the method
                        // returns true.
                        if (s.iscsiId == iscsiId &&
                            lunId == s.lundId &&
                            targetId == s.targetId)
                        {
                            if (s.unmanaged)
                            {
                                if (s.lunOwner == null || s.lunOwner == device_ip)
                                {
                                    return true;
                                }
                            }
                            return false;

                        }
                    }
                }

                return true;
            }

            #endregion

        }
        #endregion

    // ---------------------------------------------------------------------------
    // StorageList
    #region StorageList
        public enum ManagementMode : byte
        {
            MANUAL      = 0,
            VRM         = 1,
            VRM_ANR     = 2,
            ONLY_LOCAL  = 3,
            DUAL_VRM    = 4
        }
        #region Member variables
            /// <summary>
            /// Device that all requests go through; it is null in the instance GetValueViewItems
            /// creates, which only parses.
            /// </summary>
            private IDevice             m_device;
            private StorageDescriptor[] m_storage;

        public IDevice	 Device
        {
            get { return m_device; }
        }

        public StorageDescriptor[] Storage
        {
            get { return m_storage; }
        }
            #endregion

        #region Events
        /// <summary>
        /// Raised with true and the new array when a read replaces the cache, and with false and
        /// null when the span list read fails.
        /// </summary>
        public delegate void ManagedStorageReadHandler(StorageList sender, bool success, StorageDescriptor[] storage);
        public event ManagedStorageReadHandler ManagedStorageReadDone;

        /// <summary>
        /// Raised with the recognised types after a successful read, and with an empty array on
        /// failure.
        /// </summary>
        public delegate void AvailableStorageReadHandler(StorageList sender, bool success, StorageDescriptor.StorageType[] storage);
        public event AvailableStorageReadHandler AvailableStorageReadDone;

        /// <summary>
        /// Raised once for each cached descriptor whose compared status fields changed during an
        /// in-place update.
        /// </summary>
        public delegate void ManagedStorageChangedHandler(StorageList sender, StorageDescriptor storage);
        public event ManagedStorageChangedHandler ManagedStorageChanged;

        /// <summary>
        /// Returns true on success.
        /// </summary>
        public delegate void ManagedStorageWriteHandler(StorageList sender, bool success);
        /// <summary>
        /// Raised with the write result; a successful write does not trigger a reread here.
        /// </summary>
        public event ManagedStorageWriteHandler ManagedStorageWriteDone;

        #endregion

        #region public member-functions
        /// <summary>
        /// Looks up display text in the "StorageManagement" translation context; the descriptor's
        /// display methods use it as well.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("StorageManagement", text);
        }

        public StorageList(IDevice device)
        {
            m_device = device;
        }
        #endregion

        #region IValueView-Implementation

        /// <summary>
        /// Decodes a raw span list value with a StorageList that has no device, and wraps each
        /// descriptor in a numbered node ("Descriptor 1", "Descriptor 2", ...) filled from VVItems.
        /// </summary>
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            StorageList storageList = new StorageList(null);
            storageList.ParseConfStorageList(value);

            if (storageList.Storage == null) { return null; }

            List<ValueViewItem> items = new List<ValueViewItem>();
            for (int i = 0; i < storageList.Storage.Length; i++)
            {
                ValueViewItem vvitem = new ValueViewItem("Descriptor " + (i + 1).ToString());
                vvitem.Nodes = RcppValueView.Get(typeof(StorageDescriptor), storageList.Storage[i]);
                items.Add(vvitem);
            }

            return items;
        }
        #endregion

        #region Member functions
        /// <summary>
        /// Asynchronous. The reply arrives in OnValueResponse, which parses it and raises
        /// ManagedStorageReadDone or ManagedStorageChanged.
        /// </summary>
        public void UpdateManagedStorageList()
        {
            m_device.ReadDeviceValue(
                RcpOpCodes.OPC_JPEG_SPAN_LIST,
                0,
                new ValueOptions(new Resources.Devices.Device.ValueResponseEvent(OnValueResponse), this));
        }

        public void WriteManagedStorageList(StorageDescriptor[] newlist)
        {
            // Concatenates one 20-byte record per descriptor; three descriptors give a 60-byte
            // buffer with records at offsets 0, 20 and 40. The outcome is reported by
            // ManagedStorageWriteDone.
            byte[] data = new byte[StorageDescriptor.len * newlist.Length];

            for (int i = 0; i < newlist.Length; i++)
            {
                newlist[i].ToByteArray().CopyTo(data, i * StorageDescriptor.len);
            }

            m_device.WriteDeviceValue(
                RcpOpCodes.OPC_WRITE_SPAN_LIST,
                0,
                data,
                new ValueOptions(new Resources.Devices.Device.ValueResponseEvent(OnValueResponse), null));
        }

        /// <summary>
        /// The reply is decoded by ParseConfStorageMediumAvail and reported through
        /// AvailableStorageReadDone.
        /// </summary>
        public void ReadAvailableStorageList()
        {
            m_device.ReadDeviceValue(
                RcpOpCodes.OPC_JPEG_AVAIL_STORAGEMEDIA,
                0,
                new ValueOptions(new Resources.Devices.Device.ValueResponseEvent(OnValueResponse), this));
        }

        private StorageDescriptor.StorageType[] AvailableStorageFromByteArray(byte[] data)
        {
            List <StorageDescriptor.StorageType> types = new List<StorageDescriptor.StorageType>();

            // Reads one 32-bit type code per four bytes and keeps only values defined in
            // StorageType; for example 0x0b is kept as SD, while 0x07 is dropped.
            for (int i = 0; i < data.Length; i += 4)
            {
                uint value = ConvertArray.ToUInt32(data, i);
                if (Enum.IsDefined(typeof(StorageDescriptor.StorageType), (StorageDescriptor.StorageType)value))
                {
                    types.Add((StorageDescriptor.StorageType)value);
                }
            }

            return types.ToArray();
        }
        #endregion

        #region Value response handler
        private void OnValueResponse(string id, object val, ValueOptions vo)
        {
            // Errors are reported by opcode with a failure flag, successful writes only report
            // completion, and successful reads are parsed when data is present. A reply for any
            // other opcode, or a read with null data, raises nothing.
            if(vo.Error)
            {
                if(RcppUtil.IsEqualTag(id, RcpOpCodes.OPC_JPEG_SPAN_LIST))
                {
                    if(ManagedStorageReadDone != null)
                        ManagedStorageReadDone(this, false, null);
                }
                else if(RcppUtil.IsEqualTag(id, RcpOpCodes.OPC_JPEG_AVAIL_STORAGEMEDIA))
                {
                    if(AvailableStorageReadDone != null)
                        AvailableStorageReadDone(this, false, new StorageDescriptor.StorageType[0]);
                }
                else if(RcppUtil.IsEqualTag(id, RcpOpCodes.OPC_WRITE_SPAN_LIST))
                {
                    if(ManagedStorageWriteDone != null)
                        ManagedStorageWriteDone(this, false);
                }
            }
            else if(!(vo.IsReadOperation))
            {
                if(RcppUtil.IsEqualTag(id, RcpOpCodes.OPC_WRITE_SPAN_LIST))
                {
                    if(ManagedStorageWriteDone != null)
                        ManagedStorageWriteDone(this, true);
                }
            }
            else
            {
                byte[] data = (byte[])val;
                if(data != null)
                {
                    if(RcppUtil.IsEqualTag(id, RcpOpCodes.OPC_JPEG_SPAN_LIST))
                    {
                        ParseConfStorageList(data);
                    }
                    else if(RcppUtil.IsEqualTag(id, RcpOpCodes.OPC_JPEG_AVAIL_STORAGEMEDIA))
                    {
                        ParseConfStorageMediumAvail(data);
                    }
                }
            }
        }

        /// <summary>
        /// Parses diff data
        /// </summary>
        /// <param name="data"></param>
        public void ParseConfStorageList(byte[] data)
        {
            // Trailing bytes beyond a whole number of 20-byte records are ignored.
            int storageCount = data.Length / StorageDescriptor.len;
            StorageDescriptor[] storages = new StorageDescriptor[storageCount];
            byte numberOfLocalStorages = 0; // without exported iSCSI storages
            for(int i = 0; i < storageCount; i++)
            {
                storages[i] = StorageDescriptor.FromByteArray(data, (short)(i* StorageDescriptor.len));
                // Local entries (address 0) get their numbering adjusted here: a lun of 0 is
                // replaced by 1, and the target index by the number of exported local entries
                // before it. For example, exported local records with luns 0 and 0 become target 0
                // lun 1 and target 1 lun 1.
                if(storages[i].ipAddress == 0)	// local storage
                {
                    if(storages[i].lun == 0)//if NOR is not mounted...
                    {//RCT3 devices report following like NOR:
                       // H0x0000002 T0x03 L0x0000 and export:1
                       //=> fake this entry to avoid showing an lun 0 item in the device tree UI...
                        storages[i].lun = 1;//...-->set lun to 1
                        storages[i].targetIdx = numberOfLocalStorages;//...-->increment by next step
                    }

                    if (storages[i].export == StorageDescriptor.iSCSIExport.iSCSI_ENABLED)
                    {
                        numberOfLocalStorages++;
                    }
                }
            }

            // update (or init) m_storage

            bool isFound = false;
            // The cache is updated in place only when the new list has the same length. Each new
            // record is then matched by CompareTo, and its changes are pushed through Update.
            if (m_storage != null && storageCount == m_storage.Length)
            {
                if (storageCount == 0)
                {
                    // Two empty lists count as unchanged, so neither event is raised.
                    isFound = true;
                }
                else
                { 
                    // iterate throug all read devices 
                    for (int i = 0; i < storageCount; i++)
                    {
                        StorageDescriptor item = storages[i];
                        isFound = false;

                        // search this device in in ca
                        for (int j = 0; j < storageCount; j++)
                        {
                            if (m_storage[j].CompareTo(item))
                            {
                                isFound = true;
                                if (m_storage[j].Update(item))
                                {
                                    if (ManagedStorageChanged != null)
                                    {
                                        ManagedStorageChanged(this, m_storage[j]);
                                    }
                                }
                            }
                        }

                        // if current read storage is not in cached storage list - m_storage - update cached list
                        if (!isFound)
                        {
                            // The first new record without a cached match stops the scan and
                            // forces the whole cache to be replaced below. Descriptors updated
                            // before that point have already raised their change events.
                            break;
                        }

                    }
                }
            }

            // update storage list
            if (!isFound || m_storage == null)
            {
                // Replacement installs the newly parsed array, so references to the old
                // descriptors no longer reflect the cache. When every record matched, the cached
                // objects stay and ManagedStorageReadDone is not raised.
                m_storage = storages;
                if (ManagedStorageReadDone != null)
                {
                    ManagedStorageReadDone(this, true, m_storage);
                }
            }
        }

        /// <summary>
        /// Parses
        /// </summary>
        /// <param name="data"></param>
        public void ParseConfStorageMediumAvail(byte[] data)
        {
            // Completes ReadAvailableStorageList with success set to true, even when no recognised
            // type was found.
            StorageDescriptor.StorageType[] available = AvailableStorageFromByteArray(data);
            if (AvailableStorageReadDone != null)
                AvailableStorageReadDone(this, true, available);
        }
        #endregion

        #region User functions
        /// <summary>
        /// Appends to the local cache only; nothing reaches the device until the list is written
        /// through WriteManagedStorageList.
        /// </summary>
        public void Add(StorageDescriptor sd)
        {
            if(m_storage == null)
                m_storage = new StorageDescriptor[0];

            int i = m_storage.Length;
            Array.Resize(ref m_storage, i + 1);

            m_storage[i] = sd;
        }

        /// <summary>
        /// Keeps every descriptor whose address, target and lun string differs, so all entries
        /// sharing that key are removed regardless of type.
        /// </summary>
        public void Remove(StorageDescriptor sd)
        {
            List<StorageDescriptor> newSD = new List<StorageDescriptor>();

            for (int i = 0; i < m_storage.Length; i++)
            {
                if (m_storage[i].FullStorageAddress != sd.FullStorageAddress)
                    newSD.Add(m_storage[i]);
            }

            m_storage = newSD.ToArray();
        }

        /// <summary>
        /// Comma-separated display names of the cached descriptors, in array order.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            for(int i = 0; i < m_storage.Length; i++)
            {
                if(builder.Length > 0)
                    builder.Append(", ");

                builder.Append(m_storage[i].ToString());
            }

            return builder.ToString();
        }
        #endregion

        #region Special Reflection Support

        /// <summary>
        /// Same 20-byte record encoding as WriteManagedStorageList, applied to the cache.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] data = new byte[StorageDescriptor.len * m_storage.Length];
            for (int i = 0; i < m_storage.Length; i++)
            {
                m_storage[i].ToByteArray().CopyTo(data, i * StorageDescriptor.len);
            }
            return data;
        }
        #endregion

        /// <summary>
        /// True when any cached descriptor that is neither OFFLINE nor ERROR has its type bit in
        /// the mask; for example an ONLINE SD card satisfies FIRST_LOCAL, while an OFFLINE one does
        /// not.
        /// </summary>
        public bool HasStorage(StorageDescriptor.StorageMap type)
        {
            foreach (StorageDescriptor s in m_storage)
                if (s.mgrStatus != StorageDescriptor.ManagerStatus.OFFLINE &&
                    s.mgrStatus != StorageDescriptor.ManagerStatus.ERROR &&
                    (((1 << (int)(s.type))) & (int)type) != 0)
                    return true;
            return false;
        }

        /// <summary>
        /// Sums the span sizes of all cached descriptors regardless of their status; descriptors
        /// with a zero size add nothing.
        /// </summary>
        public UInt64 GetTotalSize()
        {
            UInt64 total = 0;
            foreach (StorageDescriptor s in m_storage)
                total += s.fsSpan.Size;

            return total;
        }
        #endregion
    }
}

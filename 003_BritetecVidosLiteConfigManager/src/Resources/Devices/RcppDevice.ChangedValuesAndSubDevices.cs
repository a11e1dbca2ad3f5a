/*
 * Handles RCP+ values that arrive from a device and builds the objects that hang off it.
 * ProcessChangedRcpPlusValue switches on each value's tag code and does one of several things: it
 * updates cached fields, syncs the VDB, forwards raw data to a parser, or raises property-change
 * events. For tag 0xE21D it calls CreateDevices, which picks one sub-device builder by device
 * type: VRM proxy cameras, decoder group members, transcoder remote devices, or a linked device.
 * CreateDevices then replaces m_devices and notifies subscribers only when the set of devices
 * differs. GetErrorString turns numeric error ids into display text, using the opcode for some
 * ids. The reset and defaults methods clear the capability caches, mark the device unreachable,
 * and register a one-shot error handler that stops automatic reloads.
 */
#pragma warning disable CS1911
namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    using RcpPlus;
    using static RcpPlus.OpCodes;
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
    using Britetec.VidosLite.ConfigManager.DBControls;
    using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
    using Britetec.VidosLite.ConfigManager.Net;
    using Britetec.VidosLite.ConfigManager.RcppTools;
    using Britetec.VidosLite.ConfigManager.SystemConfig;
    using Britetec.VidosLite.ConfigManager.Utility;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Windows.Forms.VisualStyles;

    public partial class RcppDevice : Device
    {
        #region Process changed value

        /// <summary>
        /// Processes the changed rcpplus value. For example: Trigers device update or notifies subscribers.
        /// </summary>
        /// <param name="rcppValue">Reply value causing value changes</param>
        /// <param name="numDesc">Number of descriptor</param>
        /// <param name="isWrite">read or write</param>
        private void ProcessChangedRcpPlusValue(RcpPlusValue rcppValue, ushort numDesc, bool isWrite)
        {
            // Once m_shutdown is set, every reply is ignored, so a device being shut down never
            // syncs the VDB or raises events.
            if (m_shutdown)
            {
                return;
            }
            switch (rcppValue.TagCode)
            {
                case 0x0024: // name
                    {
                        // The VDB name is synced first, and then TrySetName(false) runs. Unlike
                        // most cases, this one does not check CheckChanged, so every name reply
                        // does both steps.
                        SCUtil.SynchronizeVDBDeviceName(this, isWrite);
                        TrySetName(false);
                        break;
                    }
                case 0x002e: // hardware version
                    {
                        // The HWVersion event is raised only when CheckChanged returns true, so
                        // reading the same value again stays silent.
                        if (CheckChanged(rcppValue, numDesc, true))
                        {
                            SendPropertyChangedEvent(new DBProperty[] { DBProperty.HWVersion });
                        }
                        break;
                    }
                case 0x002f: // software version
                    {
                        // Parsing also runs when m_swVersionInt is still 0, either because it was
                        // never set or because an earlier parse failed. An unchanged reply can
                        // therefore still fill it in.
                        if (CheckChanged(rcppValue, numDesc, false) || m_swVersionInt == 0)
                        {
                            string stringValue = rcppValue.GetString(numDesc);
                            try
                            {
                                // The string is read as hex and only the low 16 bits are kept. For
                                // example, "12345678" gives 0x12345678 & 0xFFFF = 0x5678.
                                m_swVersionInt = Convert.ToUInt32(stringValue, 16) & 0xFFFF;
                            }
                            catch
                            {
                                // Text that is not hex, or more than eight hex digits, makes
                                // Convert throw. The fallback value of 0 makes the next reply of
                                // this tag try again.
                                m_swVersionInt = 0;
                            }
                            // The VDB sync and the SWVersion event run even when the parse fell
                            // back to 0.
                            SCUtil.SynchronizeVDB(this, SCUtil.Mode.FW, SWVersion);
                            SendPropertyChangedEvent(new DBProperty[] { DBProperty.SWVersion });
                        }
                        break;
                    }
                case 0x0BB2: // END_OF_INITIALIZATION
                    {
                        // This tag only resets the initial-values state to Off. It raises no
                        // event.
                        m_initialValuesState = InitialValuesState.Off;
                        break;
                    }
                case 0x007C: // service password
                    {
                        string password;
                        if (CheckChanged(rcppValue, numDesc, false, out password))
                        {
                            SendPropertyChangedEvent(new DBProperty[] { DBProperty.Name });
                        }
                        break;
                    }
                case 0x0B06: // user name
                    {
                        string name;
                        if (CheckChanged(rcppValue, numDesc, false, out name))
                        {
                            SendPropertyChangedEvent(new DBProperty[] { DBProperty.Name });
                        }
                        break;
                    }
                case 0x00BC: // MAC
                    {
                        ParseMacAddress(rcppValue);
                        break;
                    }
                case 0x0019: // camera name
                    {
                        // A descriptor of 0 is treated as camera 1. The name is then read at
                        // descriptor 1, not 0, and camera 1 is the number passed to the VDB sync
                        // and to the event.
                        ushort cameraNumber = numDesc;
                        if (cameraNumber == 0)
                        {
                            cameraNumber = 1;
                        }
                        SCUtil.SynchronizeVDBDeviceCameraName(this, cameraNumber, rcppValue.GetString(cameraNumber), isWrite);
                        SendCameraPropertyChangedEvent(rcppValue, cameraNumber);
                        break;
                    }
                case 0xFF10:  // device capability
                    {
                        ParseDeviceCapability(rcppValue);
                        break;
                    }
                case 0xD105: // CPPM: Load encoder config
                    {
                        // The cameras of a switching group, which its initial load reads: another device takes its
                        // cameras from its capabilities, and a failed read of D105 would leave it none.
                        if (Type == DeviceType.VirtualSwitchingGroup)
                        {
                            LoadVSGConfig();
                        }
                        break;
                    }
                case 0xE21D: // CTD Load channel config
                    {
                        CreateDevices();
                        break;
                    }
                case 0x0B52: //Add remote device
                    {
                        ParseAddRemoteDevice(rcppValue, numDesc);
                        break;
                    }
                case 0x0B60: // Device capabilities
                    {
                        ParseDeviceCapabilities(rcppValue);
                        break;
                    }
                case 0x0C7F: // Device F/W type capabilities
                    {
                        // ConfDeviceCapabilities is created here if it does not exist yet, so this
                        // flag can be stored even before any capabilities reply has been parsed.
                        if (ConfDeviceCapabilities == null)
                        {
                            ConfDeviceCapabilities = new ConfDeviceCapabilities();
                        }
                        // Only bit 0 of byte 0 is tested. A byte of 0x03 gives true and 0x02 gives
                        // false.
                        ConfDeviceCapabilities.IsInForcePwdMode = (rcppValue.GetByte(0) & 0x01) > 0;
                        break;
                    }
                case 0x0AA5: //CPP5: BI Monitor/Monitor (Subcomponents)
                    {
                        ParseBiComSubcomponentsList(rcppValue, numDesc);
                        break;
                    }
                case 0x090D: // CPP5: HDPartitionGeo
                    {
                        // This case and the recording-settings cases below it parse only while
                        // m_recordingSettingsDump exists. Without it, their replies are dropped.
                        if (m_recordingSettingsDump != null)
                        {
                            m_recordingSettingsDump.ParseHDPartitionGeo(rcppValue.GetByteArray(numDesc));
                        }
                        break;
                    }
                case 0x0901: // CPP_5: HDPartitionFileInfo
                    {
                        if (m_recordingSettingsDump != null)
                        {
                            m_recordingSettingsDump.ParseHDPartitionFileInfo(rcppValue, numDesc);
                        }
                        break;
                    }
                case 0x090B: // CPP5: HDPartitionProp
                    {
                        if (m_recordingSettingsDump != null)
                        {
                            m_recordingSettingsDump.ParseHDPartitionProp(rcppValue, numDesc);
                        }
                        break;
                    }
                case 0x0A4E: // CPP5: HDPartitionPropSecondary
                    {
                        if (m_recordingSettingsDump != null)
                        {
                            m_recordingSettingsDump.ParseHDPartitionPropSecondary(rcppValue, numDesc);
                        }
                        break;
                    }
                case 0x090E: // CPP5: HDRecorderTimetable
                    {
                        if (m_recordingSettingsDump != null)
                        {
                            m_recordingSettingsDump.ParseHDRecorderTimetable(rcppValue, numDesc);
                        }
                        break;
                    }
                case 0x0910: //CPP5: HDAlarmTimetable
                    {
                        if (m_recordingSettingsDump != null)
                        {
                            m_recordingSettingsDump.ParseHDAlarmTimetable(rcppValue, numDesc);
                        }
                        break;
                    }
                case 0x09FB: // CPP5: SpanPartitionProp(Alarm)
                    {
                        if (m_recordingSettingsDump != null)
                        {
                            m_recordingSettingsDump.ParseSpanPartitionPropAlarm(rcppValue, numDesc);
                        }
                        break;
                    }
                case 0x09CA: //CPP5: VRMClusterGroupSettings
                    {
                        byte[] byteArr = rcppValue.GetByteArray(numDesc);
                        // A null byte array leaves the previous m_clusterGroupSettings in place
                        // instead of clearing it.
                        if (byteArr != null)
                        {
                            m_clusterGroupSettings = new ClusterGroupSettings(byteArr);
                        }
                        break;
                    }
                case 0x09CB: //CPP5: VRMClusterID
                    {
                        // The ID is always read at descriptor 0, whatever numDesc is.
                        UInt32 cid = rcppValue.GetUInt32(0);
                        ClusterID =  cid;
                        break;
                    }
                case 0x09CF: //CPP5: StorageReport
                    {
                        ParseStorageReport(rcppValue, numDesc);
                        break;
                    }
                // Both tags go to the same parser with the same arguments. The case pairs that
                // follow work the same way.
                case 0x0A0D:
                case 0x0AD0:
                    {
                        ParseHDRecordProfiles(rcppValue, numDesc);
                        break;
                    }
                case 0x0A91:
                case 0x0AD1:
                    {
                        ParseHDRecordProfilesSecondary(rcppValue, numDesc);
                        break;
                    }
                case 0x0A0B:
                    {
                        ParseHDRecordSchedule(rcppValue, numDesc);
                        break;
                    }
                case 0x0A49:
                    {
                        ParseHDRecordScheduleSecondary(rcppValue, numDesc);
                        break;
                    }
                case 0x0A0C:
                    {
                        ParseHDRecordHolidays(rcppValue, numDesc);
                        break;
                    }
                #region HTTPS Port
                case 0x0954: //Local http port 
                    {
                        ParseLocalHttpPort(rcppValue, numDesc);
                        break;
                    }
                case 0x0A0E: //Local https port
                    {
                        ParseLocalHttpsPort(rcppValue, numDesc);
                        break;
                    }
                #endregion

                #region XMLDeviceDetails/TypeGUI

                case 0xD040: //XMLDeviceDetails
                    {
                        // Three cases are handled here. A GUI equal to the stored one is skipped.
                        // An empty GUI is ignored, so it never wipes a known one. Only a new
                        // non-empty GUI is stored and raises the Type event.
                        if (XmlDeviceDetails != null && XmlDeviceDetails.DeviceTypeGUI == rcppValue.GetString(0))
                        {
                            // Data already known
                            break;
                        }
                        if (rcppValue.GetString(0).Length == 0)
                        {
                            break;
                        }
                        if (XmlDeviceDetails == null)
                        {
                            XmlDeviceDetails = new XmlDeviceDetails();
                        }
                        XmlDeviceDetails.DeviceTypeGUI = rcppValue.GetString(0);
                        SendPropertyChangedEvent(new DBProperty[] { DBProperty.Type });
                        break;
                    }
                case 0x0BE7: // CTN
                    {
                        // As with the software version, the value is also stored when m_ctn is
                        // still null. The first reply always fills it in, even when CheckChanged
                        // returns false.
                        if (CheckChanged(rcppValue, numDesc, false) || m_ctn == null)
                        {
                            m_ctn = rcppValue.GetString(numDesc);
                            SCUtil.SynchronizeVDB(this, SCUtil.Mode.CTN, m_ctn);
                            SendPropertyChangedEvent(new DBProperty[] { DBProperty.CTN });
                        }
                        break;
                    }
                #endregion

                #region RCPPlusManagedInstances

                case 0xD01F: //enabled managed instances
                    {
                        byte[] mri = rcppValue.GetByteArray(0);
                        // At least 4 bytes are required, but only byte 1 is stored. For example,
                        // {0, 2, 0, 0} sets ManagedRecordingInstance to 2.
                        if (mri == null || mri.Length < 4)
                        {
                            break;
                        }

                        if (XmlDeviceDetails == null)
                        {
                            XmlDeviceDetails = new XmlDeviceDetails();
                        }
                        XmlDeviceDetails.ManagedRecordingInstance = mri[1];
                        break;
                    }
                #endregion
                #region LinedVirtual protection
                case 0x0BF4://virtual lined cameras
                    {
                        // The virtual-line data is always stored. The camera flags are updated
                        // only when there is at least one line and at least one camera.
                        m_confVirtualLines.Set(rcppValue.GetByteArray(0));
                        if (m_confVirtualLines.LinesCount > 0 && m_cameras.Count > 0)
                        {
                            foreach (KeyValuePair<int, ISubDevice> item in m_cameras)
                            {
                                // Each camera's key in m_cameras is the index passed to
                                // IsVirtualLine. When LinesCount is 0, the cameras keep whatever
                                // flag they had before.
                                item.Value.VirtualLine = m_confVirtualLines.IsVirtualLine(item.Key);
                            }
                        }
                        break;
                    }
                #endregion
                case 0x0C8A: //Seal mode
                    {
                        if (CheckChanged(rcppValue, numDesc, false))
                        {
                            // CheckSeal runs only when CheckChanged returns true.
                            CheckSeal(rcppValue);
                        }
                        break;
                    }
                case 0x0B07: //operation mode register 
                    {
                        // A reply for tag 0x0B07 does not use rcppValue itself. It reads the
                        // cached device value stored under the full opcode.
                        RcpPlusValue value = GetDeviceValue((RcpPlus.OpCode)0x0B070C30);//operation mode
                        if (value != null)
                        {
                            byte[] byteArr = value.GetByteArray(0);
                            // Bytes 8 to 11 are read as a uint, so the array needs at least 12
                            // bytes. A shorter or missing array skips the check and sets no
                            // warning.
                            if (byteArr != null && byteArr.Length >= 12)
                            {
                                uint omReg1 = Utility.ConvertArray.ToUInt32(byteArr, 8);
                                if (omReg1 == 0)//OM_RECORDING_BIT is not active
                                {
                                    SetMessage(MessageType.Warning, MSG_CameraFrontendNotAvailable);
                                }
                            }
                        }
                        break;
                    }
            }
        }

        #endregion

        #region Error Strings

        /// <summary>
        /// Maps an error id to display text. Ids in the 0xF000 to 0xF008 range depend on opCode.
        /// Any id that is not matched, including such ids when opCode is 0 or unrecognised, falls
        /// through to the generic "Unknown error" text.
        /// </summary>
        public static string GetErrorString(int id, uint opCode = 0)
        {
            switch (id)
            {
                // RCP
                case 16: // Invalid version
                    return "RcpPlus:\"Invalid version\"";
                case 32: // not registerd
                    return "RcpPlus:\"Not registered\"";
                case 33: // inavlid client ID
                    return "RcpPlus:\"Invalid client id\"";
                case 48: // invalid method
                    return "RcpPlus:\"Invalid method\"";
                case 64: // invalid command
                    return "RcpPlus:\"Invalid cmd\"";
                case 80: // invalid access type
                    return "RcpPlus:\"Invalid access type\"";
                case 96: // invalid data type
                    return "RcpPlus:\"Invalid data type\"";
                case 112: // Write error
                    return "RcpPlus:\"Write error\"";
                case 128: // packet size too big
                    return "RcpPlus:\"Packet size\"";
                case 144: // read not supported
                    return "RcpPlus:\"Read not supported\"";
                case 160:
                    // Invalid authorisation level
                    return InvalidAuthorizationLevel;
                case 176:
                    // Invalid session id
                    return "RcpPlus:\"Invalid session id\"";
                case 192:
                    // Try again later
                    return "RcpPlus:\"Try later\"";
                case 208:
                    // Timeout
                    return "RcpPlus:\"Timeout\"";
                case 224:
                    // no licence available -- no local recording possible
                    return "RcpPlus:\"No licence\"";
                case 240:
                    // command specific error
                    return "RcpPlus:\"Command specific\"";
                case 241:
                    // invalid adress format
                    return "RcpPlus:\"Address format\"";
                // LibRcpP
                case 257:
                    // Response timeout
                    return "RcppSDK:\"Response timeout\"";
                case 258:
                    // Bad parameter
                    return "RcppSDK:\"Bad parameter\"";
                case 259:
                    // Registration failed
                    return "RcppSDK:\"Registration failed\"";
                case 260:
                    // Invalid adress
                    return "RcppSDK:\"Invalid address\"";
                case 261:
                    // Adress not found
                    return "RcppSDK:\"Address not found\"";
                case 262:
                    // Extension mismatch
                    return "RcppSDK:\"Extension mismatch\"";
                case 263:
                    // Connection reset / peer closed connection
                    return "RcppSDK:\"Connection reset\"";
                case 264:
                    // Connection Error
                    return "RcppSDK:\"Connection error\"";
                case 265:
                    // socket virtualized to non-blocking
                    return "RcppSDK:\"Would block\"";
                case 272:
                    // Certificate validation failed
                    return "RcppSDK:\"Certificate validation failed\"";
                case 289:
                    // session end (internal)
                    return "RcppSDK:\"I session end\"";
                case 290:
                    // session end by application disconnect (internal)
                    return "RcppSDK:\"I application disconnect\"";
                case 291:
                    // connection release (internal)
                    return "RcppSDK:\"I connection release\"";
                case 292:
                    // session timeout (internal)
                    return "RcppSDK:\"I session timeout\"";
                case 293:
                    // connection suspend
                    return "RcppSDK:\"I connection suspend\"";
                case 305:
                    // Socket error (internal)
                    return "RcppSDK:\"Socket error\"";
                case 306:
                    // TPTK mismatch detected
                    return "RcppSDK:\"TPTK mismatch\"";
                case 320:
                    return "RcppSDK:\"TLS handshake\"";
                case 321:
                    return "RcppSDK:\"TLS temporary key\"";
                case 322:
                    return "RcppSDK:\"TLS no common cipher spec\"";
                case 323:
                    return "RcppSDK:\"TLS client certificate not found\"";
                case 324:
                    return "RcppSDK:\"TLS invalid client certificate\"";

                // Cplusplus types
                case 513:
                    // Repository read error
                    return "\"Repository read error\"";
                case 514:
                    //  Repository write error
                    return "\"Repository write error\"";
                case 528:
                    // Value is not sufficent
                    return "\"Value is null\"";
                case 529:
                    // Device locked
                    return "\"Device locked\"";
                case 576:
                    // Invalid command
                    return "\"Invalid cmd\"";

                #region TLS

                // firmware specific error messages;
                case 592:
                    return "\"Connection not encrypted\"";

                #endregion TLS
                case 0xF000:
                case 0xF001:
                case 0xF002:
                case 0xF003:
                case 0xF004:
                case 0xF005:
                case 0xF006:
                case 0xF007:
                case 0xF008:
                    // This takes the upper 16 bits of opCode as the tag. For example, 0x0BE91234
                    // gives 0x0BE9.
                    switch ((ushort)((opCode & 0xFFFF0000) >> 16))
                    {
                        // Example: id 0xF002 gives the "already exists" text here, but "Invalid
                        // connection parameters" under 0xD0A4. Ids 0xF007 and 0xF008 have no text
                        // here and fall through to the generic message.
                        case 0x0BE9:
                            { // SubType is EXTERNAL_CERT_HANDLE
                                switch (id)
                                {
                                    case 0xF000:
                                        return "CERTIFICATE_CMD_ERROR_FAIL";
                                    case 0xF001:
                                        return "CERTIFICATE_CMD_ERROR_INV_ARGS";
                                    case 0xF002:
                                        return tr("The certificate or key already exists.");
                                    case 0xF003:
                                        return tr("The format of the certificate or key is invalid.");
                                    case 0xF004:
                                        return tr("No matching certificate was found for the uploaded key. Please upload the certificate before the key.");
                                    case 0xF005:
                                        return tr("No more keys can be added to the list.");
                                    case 0xF006:
                                        return tr("There is no certificate storage space available.");
                                }
                                // Leaving an inner switch without a match ends at the generic
                                // message below.
                                break;
                            }
                        // Under this tag only 0xF001 to 0xF008 have texts. Id 0xF000 falls through
                        // to the generic message.
                        case 0xD0A4:
                            switch (id)
                            { 
                                case 0xF001: return tr("Provided invalid credentials for device");
                                case 0xF002: return tr("Invalid connection parameters");
                                case 0xF003: return tr("Device not found");
                                case 0xF004: return tr("Device RCP error");
                                case 0xF005: return tr("Insufficient license channels available");
                                case 0xF006: return tr("Device is already managed by VRM");
                                case 0xF007: return tr("Adding device to database failed");
                                case 0xF008: return tr("Incompatible device type");
                            }
                            break;
                    }
                    break;
            }

            // The id is printed as hex with at least four digits. For example, 5 becomes "0x0005"
            // and 0xF000 becomes "0xF000".
            return "Unknown error. Err. ID: " + string.Format("0x{0:X4}", id);
        }

        #endregion

        /// <summary>
        /// Clears both capability caches, marks the device unreachable and resets the
        /// initial-values state. Unlike ResetHardware, it sends no command, leaves the virtual
        /// lines alone and registers no handler.
        /// </summary>
        public override void ResetCapabilities()
        {
            //reset capabilities
            ConfDeviceCapabilities = null;
            m_deviceCapability = null;
            Status = DeviceStatus.Unreachable;
            m_initialValuesState = InitialValuesState.Off;
        }

        /// <summary>
        /// Resets a cpp hardware device
        /// </summary>
        override public void ResetHardware(bool sendCommand = true)
        {
            //reset capabilities
            ConfDeviceCapabilities = null;
            m_deviceCapability = null;
            // A fresh ConfVirtualLines object is set, so no line data from before the reset is
            // kept.
            m_confVirtualLines = new ConfVirtualLines();

            // Removing the handler before adding it keeps exactly one subscription, even if
            // ResetHardware runs several times. Removing a handler that is not subscribed does
            // nothing.
            propertiesChanged -= OnProprtyChangedAfterReset;
            propertiesChanged += OnProprtyChangedAfterReset;

            ZombieTTL = 1; // zombie after one circle
            Status = DeviceStatus.Unreachable;
            m_initialValuesState = InitialValuesState.Off;
            if (sendCommand)
            {
                // The board reset command is written only when sendCommand is true. SetDefaults
                // passes false because it has already written its own defaults command.
                WriteDeviceValue(RcppOpCodes.CONF_BOARD_RESET, 0, true, new Utility.ValueOptions());
            }

            NotifyDeviceIsOnline(true, true); //must to run; it will not do anything, if the device is already in Zombie state
        }

        /// <summary>
        /// Runs after a reset. It acts only when this device reports an Error property change and
        /// Error is non-empty. It then turns off reload on reconnect and unsubscribes itself, so it
        /// acts at most once for each reset.
        /// </summary>
        private void OnProprtyChangedAfterReset(IDeviceBase target, DBProperty[] properties)
        {
            if (target == this && properties.Contains(DBProperty.Error) && !string.IsNullOrEmpty(Error))
            {
                m_reloadWhenOnline = false; // stop auto reconnection
                propertiesChanged -= OnProprtyChangedAfterReset;
            }
        }


        /// <summary>
        /// Sets cpp hard and software to factory defaults
        /// </summary>
        /// <param name="factory">true=soft and true=hardware factory</param>
        private void SetDefaults(bool factory)
        {
            // The upper 16 bits of this opcode, 0x0024, are the tag that the switch above handles
            // as the name.
            AddRcppValue((RcpPlus.OpCode)0x00241430, 0, null, null, true);

            if (TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera))
            {
                // The camera name in the VDB is cleared only for camera devices with exactly one
                // video input. Devices with more inputs keep their VDB camera names.
                if (Capabilities.VideoInputCount == 1) //reset single camera unit
                {
                    SCUtil.SynchronizeVDBDeviceCameraName(this, 1, string.Empty, true);
                }
            }
            //if decoder
            if (DeviceTools.AndFeatures(new ArrayList { this }).HasFlag(DeviceFeature.Decoder))
            {
                // Decoders get their own opcode, written with !factory. A factory reset therefore
                // writes false and a soft reset writes true.
                WriteDeviceValue((RcpPlus.OpCode)0xE2500031, 0, !factory, new Utility.ValueOptions());
            }
            else
            {
                // Devices that are not decoders choose between the factory-defaults and the
                // soft-defaults command according to factory.
                WriteDeviceValue(factory ? RcppOpCodes.CONF_FACTORY_DEFAULTS : RcppOpCodes.CONF_DEFAULTS, 0, true, new Utility.ValueOptions());
            }

            // The defaults command has already been sent, so ResetHardware is called with false.
            // It then only clears the caches, registers the error handler and marks the device
            // offline.
            ResetHardware(false);
        }

        /// <summary>
        /// Sets cpp hardware to software defaults
        /// </summary>
        override public void SetHardwareToDefaults()
        {
            SetDefaults(false);
        }

        /// <summary>
        /// Sets cpp hardware to factory defaults
        /// </summary>
        override public void SetHardwareToFactoryDefaults()
        {
            SetDefaults(true);
        }

        /// <summary>
        /// Feeds an empty input stream to the normal read or write callback, so a failed request
        /// goes through the same path as a real reply.
        /// </summary>
        private void ReplayRWError(bool read, RcpPlus.OpCode opCode, ushort numDescr,
            RcpPlus.RcpHeader hdr, Utility.ValueOptions vo)
        {
            if (read)
            {//simuate read error
                TimerRcpCallbackRead(vo, hdr, new RTRcpInputStream());
            }
            else
            {//simulate write error
                // The pending-write counter is raised before the write callback runs.
                m_pendingWriteProcesses++;
                TimerRcpCallbackWrite(vo, hdr, new RTRcpInputStream());
            }
        }

        /// <summary>
        /// Rebuilds m_devices from one source chosen by type. The VRM proxy branch needs
        /// m_deviceCapability. The decoder branch matches the four exact combined type values. The
        /// linked-device branch is tried last. If no branch applies, the new list is empty, so any
        /// existing sub-devices are dropped.
        /// </summary>
        public void CreateDevices()
        {
            var devices = new SortedList<int, IDevice>();
            if (this.Type == DeviceType.CPPM && m_deviceCapability != null)
            {
                //VRMProxy
                devices = GetVRMProxySubDevices();
            }
            else if (this.Type == (DeviceType.CPP6 | DeviceType.Decoder) ||
                     this.Type == (DeviceType.CPP7 | DeviceType.Decoder) ||
                     this.Type == (DeviceType.CPP7_3 | DeviceType.Decoder) ||
                     this.Type == (DeviceType.CPP8_3 | DeviceType.Decoder))
            {
                //Decoder
                devices = GetDecoderSubDevices();
            }
            else if (this.Type == DeviceType.CPP5TX || this.Type == DeviceType.CPP5TXIVA)
            {
                //Transcoder
                devices = GetTranscoderSubDevices();
            }
            else if (LinkedDeviceConnected)
            {
                devices = GetLinkedSubDevice();
            }

            bool generateEvent = false;
            // Only membership is compared, not keys. For example, an old list {1:A, 2:B} and a new
            // list {1:B, 2:A} have the same count and the same devices, so no event is raised and
            // the old list is kept.
            if (m_devices.Count != devices.Count || !m_devices.All(d => devices.ContainsValue(d.Value)))
            {
                generateEvent = true;
            }

            if (generateEvent)
            {
                // The list is replaced before subDeviceListChanged fires, so subscribers read the
                // new list.
                m_devices = devices;
                subDeviceListChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Gets url of device object.
        /// </summary>
        /// <param name="subDevice">Sub-device (camera) contained in the m_devices list</param>
        /// <returns></returns>
        public Url GetSubDeviceURL(IDevice subDevice)
        {
            //special handling for vrm proxies. Get URL with specific profile token.
            if (Type == DeviceType.CPPM && m_devices != null && m_vsgCameraCollection != null)
            {
                // FirstOrDefault on the sorted list returns a default pair with a null Value when
                // nothing matches, which is why device.Value is checked before the key is used as
                // a camera ID.
                var device = m_devices.FirstOrDefault(x => x.Value == subDevice ||
                    (x.Value.URL).Equals(subDevice.URL.ID));
                CameraItem item = null;
                if (device.Value != null && m_vsgCameraCollection.CameraByID.TryGetValue((ushort)device.Key, out item))
                {
                    return item.Url;
                }
            }
            // Null is returned for any device that is not a VRM proxy, before the camera
            // collection exists, or when no camera matches.
            return null;
        }

        /// <summary>
        /// Builds the VRM proxy's cameras from cached values: the video input list, the input names
        /// and the monitoring mask. Existing devices are reused by URL ID, and only new ones are
        /// added to DeviceManager.
        /// </summary>
        private SortedList<int, IDevice> GetVRMProxySubDevices()
        {
            CameraItemCollection camCol = new CameraItemCollection();

            // The maximum camera count is set only when the capability is known. Otherwise it is
            // left at the collection's default.
            if (m_deviceCapability != null)
            {
                camCol.MaxCameraCount = m_deviceCapability.HighestVideoInputNo;
            }

            /// Can't generate list of subdevices without these two properties
            RcpPlusValue videoInputList = GetDeviceValue((ushort)0xB24); //VT_VIDEO_INPUT
            RcpPlusValue inputNameProps = GetDeviceValue((ushort)0x19); //VT_VIDEO_INPUT_NAME

            SortedList<int, IDevice> list = new SortedList<int, IDevice>();

            // If either cached value is missing, or the camera update fails, the method returns
            // early. In those cases m_vsgCameraCollection keeps its previous value.
            if (videoInputList == null || inputNameProps == null)
            {
                return list;
            }

            if (camCol.updateCameras(videoInputList) == false)
            {
                return list;
            }

            camCol.updateCameraNames(inputNameProps);

            /// Apply the VRM's monitoring settings of its "analog cameras"
            /// to sort out those, which are disabled.
            uint monitoringMask = 0;
            // Without a cached monitoring value the mask stays 0, so the loop below skips every
            // camera and the list comes back empty.
            RcpPlusValue monitoringSetting = GetDeviceValue((ushort)0xD105); //VRM.VIDEO_INPUT_MONITOR
            if (monitoringSetting != null)
            {
                monitoringMask = monitoringSetting.GetUInt32(0);
            }

            foreach (KeyValuePair<ushort, CameraItem> camEntry in camCol.CameraByID)
            {
                // Camera N is kept only when bit N-1 of the mask is set. For example, mask 0x5
                // keeps cameras 1 and 3 and skips camera 2.
                if (((monitoringMask >> (camEntry.Key - 1)) & 0x00000001) == 0)
                {
                    continue;
                }

                CameraItem camItem = camEntry.Value;

                //check, whether the list already contains a device object that
                //fits the url of the current list entry
                IDevice dev = DeviceManager.GetDeviceByUrlID(camItem.Url.ID);
                bool addDevice = false;

                // A camera with a non-empty profile token becomes an OnvifDevice. Any other camera
                // becomes an RcppDevice of its reported type, named after the camera. In both
                // cases the device is built from the item URL with an empty suffix.
                if (dev == null)
                {
                    //not found; so add a new sub device object
                    bool isOnvifDevice = false;
                    if (!string.IsNullOrEmpty(camItem.ProfileToken))
                    {
                        isOnvifDevice = true;
                    }
                    Url itemUrl = camItem.Url.Clone();
                    itemUrl.Suffix = string.Empty;
                    if (isOnvifDevice)
                    {
                        dev = new OnvifDevice(DeviceType.VSG_NEUTRAL, camItem.DeviceTypeGUI, itemUrl);
                    }
                    else
                    {
                        dev = new RcppDevice(DeviceTypes.GetType(camItem.DeviceType), camItem.CameraName, itemUrl);
                    }
                    dev.KeepDeviceInDeviceManagerWhileUnreachable = true;
                    addDevice = true;
                }

                if (addDevice)
                {
                    // Only newly created devices are added to DeviceManager. Devices found by URL
                    // ID are placed in the list as they are.
                    DeviceManager.Add(dev);
                }
                list.Add(camEntry.Key, dev);
            }
            //m_deviceCapability has been read, store collection in this device
            m_vsgCameraCollection = camCol;

            return list;
        }
        /// <summary>
        /// Reads the cached 0xE21D group and numbers its entries from 1. The list is filled only
        /// when this device is the first entry. That first entry is itself never listed, because
        /// its URL ID equals this device's.
        /// </summary>
        private SortedList<int, IDevice> GetDecoderSubDevices()
        {
            SortedList<int, IDevice> list = new SortedList<int, IDevice>();

            RcpPlusValue decGroupValue = GetDeviceValue((ushort)0xE21D);
            if (decGroupValue == null)
            {
                return list;
            }

            byte[] buffer = decGroupValue.GetByteArray(0);
            if (buffer == null || buffer.Length == 0)
            {
                return list;
            }

            int currentItemNo = 0;

            var decGroup = new ConfDecoderGroup(buffer);
            foreach (ConfDecoderGroupItem currentItem in decGroup.Items)
            {
                currentItemNo++;

                if (string.IsNullOrEmpty(currentItem.IP) || currentItem.IP == "0.0.0.0")
                {
                    // should have been removed from group
                    if (currentItemNo != 1)
                    {
                        continue;
                    }
                    break;
                }
                //check, whether the list already contains a device object that
                //fits the url of the current list entry

                bool addDevice = false;
                IDevice dev = DeviceManager.GetDeviceByUrlID(currentItem.IP);

                if (dev == null)
                {
                    //not found; so add a new sub device object
                    addDevice = true;
                    // A decoder that is not yet known is created as CPP6|Decoder, using its IP as
                    // both name and URL.
                    dev = new RcppDevice(DeviceType.CPP6 | DeviceType.Decoder, currentItem.IP, new Url(currentItem.IP));
                    dev.KeepDeviceInDeviceManagerWhileUnreachable = true;
                }
                // If the first entry is another device, this device does not build the group and
                // the list stays empty. A device created for that entry is not added to
                // DeviceManager.
                if (currentItemNo == 1 && dev.URL.ID != URL.ID)
                {
                    break;
                }

                if (dev.URL.ID != URL.ID)
                {
                    if (addDevice == true)
                    {
                        DeviceManager.Add(dev);
                    }
                    list.Add(currentItemNo, dev);
                }
            }

            return list;
        }

        /// <summary>
        /// Builds transcoder sub-devices from the remote-device collection. Each entry gets a
        /// number, counting skipped entries too. The forwarder port for this device's own protocol
        /// is used to find the device by URL ID, then by IP, then by MAC. If none is found, a
        /// GenericRcpp device is created.
        /// </summary>
        private SortedList<int, IDevice> GetTranscoderSubDevices()
        {
            // Any protocol other than "https" is treated as HTTP.
            ProtocolEn protocol = URL.Protocol == "https" ? ProtocolEn.HTTPS : ProtocolEn.HTTP;

            List<IDevice> newDeviceList = new List<IDevice>();

            int currentItemNo = 0;

            SortedList<int, IDevice> list = new SortedList<int, IDevice>();

            //ConfAddRemoteDeviceCollection CONFIGURATION SETTINGS
            if (ConfAddRemoteDeviceCollection != null)
            {
                foreach (KeyValuePair<ushort, ConfAddRemoteDevice> currentItem in ConfAddRemoteDeviceCollection.Items)
                {
                    currentItemNo++;

                    // Entries with an empty URL or MAC are skipped, but they still use up their
                    // number.
                    if (currentItem.Value.URL.Length == 0 || currentItem.Value.MAC.Length == 0)
                    {
                        continue;
                    }
                    bool urlRequested = true;
                    string url = URL.Host;

                    // The lookup key is this device's host plus the forwarder port. For example,
                    // HTTPS port 8443 gives Host + ":8443". An entry with port 0 for the active
                    // protocol is not listed.
                    if (protocol == ProtocolEn.HTTPS)
                    {
                        if (currentItem.Value.HttpsForwarderPort > 0)
                        {
                            url += ":" + currentItem.Value.HttpsForwarderPort;
                        }
                        else
                        {
                            urlRequested = false;
                        }
                    }
                    else if (currentItem.Value.HttpForwarderPort > 0)
                    {
                        url += ":" + currentItem.Value.HttpForwarderPort;
                    }
                    else
                    {
                        urlRequested = false;
                    }

                    if (urlRequested)
                    {
                        IDevice dev = DeviceManager.GetDeviceByUrlID(url);

                        if (dev == null)
                        {
                            dev = DeviceManager.GetDeviceByIpAddress(currentItem.Value.URL);
                        }

                        if (dev == null)
                        {
                            dev = DeviceManager.GetDeviceByMacAddress(currentItem.Value.MAC);
                        }

                        if (dev == null)
                        {
                            // The new device's URL is a clone of this one, with the port set for
                            // its protocol. A protocol that is neither http nor https keeps the
                            // cloned port.
                            Url currentUrl = URL.Clone();
                            switch (currentUrl.Protocol)
                            {
                                case "http":
                                    currentUrl.Port = currentItem.Value.HttpForwarderPort;
                                    break;
                                case "https":
                                    currentUrl.Port = currentItem.Value.HttpsForwarderPort;
                                    break;
                            }

                            dev = Create(DeviceType.GenericRcpp, currentItem.Value.DeviceName, currentUrl);
                            dev.MacAddress = currentItem.Value.MAC;
                            dev.KeepDeviceInDeviceManagerWhileUnreachable = true;

                            if (dev.XmlDeviceDetails == null)
                            {
                                dev.XmlDeviceDetails = new XmlDeviceDetails();
                            }
                            dev.XmlDeviceDetails.HTTPPort = currentItem.Value.HttpForwarderPort;
                            dev.XmlDeviceDetails.HTTPSPort = currentItem.Value.HttpsForwarderPort;
                            dev.RcppDeviceClass.LoadLocalHttpPort = false;

                            // Each created device starts with a single camera numbered 1 before it
                            // is added to DeviceManager.
                            SortedList<int, ISubDevice> camList = new SortedList<int, ISubDevice>();
                            camList.Add(1, new Camera(1, dev));
                            dev.UpdateCameras(camList);

                            DeviceManager.Add(dev);

                            // Created devices whose initial values are not Complete are gathered
                            // and loaded together after the loop.
                            if (dev.InitialValuesState != InitialValuesState.Complete)
                            {
                                newDeviceList.Add(dev);
                            }
                        }
                        else
                        {
                            //replace password
                            if (URL.Username.Length > 0)
                            {
                                dev.URL.Username = URL.Username;
                            }
                            dev.URL.SecurePassword = URL.SecurePassword;
                        }

                        list.Add(currentItemNo, dev);
                    }
                }
            }
            if (newDeviceList.Count > 0)
            {
                DeviceManager.LoadInitialValues(newDeviceList, LoadInitialValuesMode.NewDevicesOlny);
            }

            return list;
        }

        /// <summary>
        /// Returns the linked device under key 0, or an empty list when the cached IP is missing,
        /// empty or 0.0.0.0. A device found by IP is reused as it is. A new one gets an https URL
        /// and this device's credentials, is added to DeviceManager, and starts loading all of its
        /// values at once.
        /// </summary>
        private SortedList<int, IDevice> GetLinkedSubDevice()
        {
            SortedList<int, IDevice> list = new SortedList<int, IDevice>();

            RcpPlusValue value = GetDeviceValue(RcppOpCodes.CONF_LINKED_DEVICE_IP_STRING_r); //Linked IP
            if (value != null)
            {
                string ipAddress = value.GetString(0);

                if (!string.IsNullOrEmpty(ipAddress) && ipAddress != "0.0.0.0")
                {
                    IDevice dev = DeviceManager.GetDeviceByIpAddress(ipAddress);

                    if (dev != null)
                    {
                        list.Add(0, dev);
                    }
                    else
                    {
                        dev = new RcppDevice(DeviceType.GenericRcpp, ipAddress, new Url("https://" + ipAddress));
                        dev.KeepDeviceInDeviceManagerWhileUnreachable = true;
                        dev.URL.Username = URL.Username;
                        dev.URL.SecurePassword = URL.SecurePassword;
                        DeviceManager.Add(dev);
                        list.Add(0, dev);
                        dev.LoadInitialValues(LoadInitialValuesMode.All);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Creates cameras
        /// </summary>
        public override void CreateCameras()
        {
            int cameraCount = Capabilities != null ? Capabilities.VideoInputCount : 0;
            if (TypeInfo.IsCPPxCamera || TypeInfo.DeviceType == DeviceType.GenericRcpp)
            {
                if (cameraCount == 0)
                {
                    cameraCount = 1;
                }
            }

            // Only the count is compared. When it already matches, the existing cameras are kept,
            // even before the type checks below.
            if (Camera.Count() == cameraCount)
            {
                return;
            }

            // VRM proxies and decoder-platform devices never get cameras built here.
            if (Type == DeviceType.CPPM) //VRM proxy
            {
                return;
            }

            if (TypeInfo.Platform == DTPlatform.DEC)
            {//Decoders dont have video input count
                return;
            }
            SortedList<int, ISubDevice> camList = new SortedList<int, ISubDevice>();
            // Cameras are numbered from 1 to cameraCount. If the count is 0, UpdateCameras
            // receives an empty list.
            for (int i = 1; i <= cameraCount; ++i)
            {
                camList.Add(i, new Camera(i, this));
            }
            UpdateCameras(camList);
        }
    }
}

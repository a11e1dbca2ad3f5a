using System;
using System.Linq;
using System.Xml.XPath;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        #region CREATED CODE - DO NOT MODIFY!

        //BEGIN CONFIGURATION
        //1000h ONVIF
        //BEGIN PGGUI 9176FED2F32D5B1DF4FBF1E720D8F813C9760CEF OnValuesReceived
        private void HK_9176FED2F32D5B1DF4FBF1E720D8F813C9760CEF__OnValuesReceived()
        {
            // When MultipleValue reports the address key as holding more than one value, the
            // handler returns before touching the checkbox or the read-only attributes, so no
            // single address decides them.
            if (MultipleValue("M_ADDRESS_I25")) return;
            
            var noMulticast = Get("M_ADDRESS_I25") == "0.0.0.0";

            Set(!noMulticast, "ENABLE_STREAMING_I25");
            // Boolean.ToString gives "True" or "False", which becomes the readonly attribute of
            // the address, port and streaming fields, so they lock exactly when the checkbox ends
            // up cleared.
            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I25", "M_PORT_I25", "CONF_VIDEO_ENC_STREAMING_I25");
        }
        //END PGGUI 9176FED2F32D5B1DF4FBF1E720D8F813C9760CEF
        //BEGIN PGGUI F4BEFCA72A110B4D7E081EF7E7506BF1EC4DC11D OnGuiAction
        private void HK_F4BEFCA72A110B4D7E081EF7E7506BF1EC4DC11D__OnGuiAction()
        {
           // Value holds the checkbox's new state; unticking it makes noMulticast true.
           var noMulticast = !ConvertToBool(Value);

            if (!noMulticast)
            {
                Set(GetResponse("M_ADDRESS_I25"), "M_ADDRESS_I25");
            }
            else
            {
                Set("0.0.0.0", "M_ADDRESS_I25");

                Set(false, "CONF_VIDEO_ENC_STREAMING_I25");
            }
            
            // The checkbox key itself is marked unchanged; the multicast state is carried by the
            // address, from which the values-received handler derives the checkbox again.
            SetChanged(false, "ENABLE_STREAMING_I25");

            // Applies the same read-only rule as on receipt, because the checkbox changed without
            // a new receive that would otherwise update the lock.
            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I25", "M_PORT_I25", "CONF_VIDEO_ENC_STREAMING_I25");
            Enable(true, "$buttonset");
        }
        //END PGGUI F4BEFCA72A110B4D7E081EF7E7506BF1EC4DC11D
        //1001h ONVIF
        //BEGIN PGGUI 2AEC3EA3552E82958E4E8B5C3057FA9693A4AA6E OnValuesReceived
        private void HK_2AEC3EA3552E82958E4E8B5C3057FA9693A4AA6E__OnValuesReceived()
        {
            // Same logic as the I25 handler, for stream I26: it returns on mixed values, otherwise
            // it derives the checkbox and the read-only state from 0.0.0.0.
            if (MultipleValue("M_ADDRESS_I26")) return;

            var noMulticast = Get("M_ADDRESS_I26") == "0.0.0.0";

            Set(!noMulticast, "ENABLE_STREAMING_I26");
            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I26", "M_PORT_I26", "CONF_VIDEO_ENC_STREAMING_I26");
        }
        //END PGGUI 2AEC3EA3552E82958E4E8B5C3057FA9693A4AA6E
        //BEGIN PGGUI 66B8D883420B32FBB1AE6CDD8B4210C9C33B7C85 OnGuiAction
        private void HK_66B8D883420B32FBB1AE6CDD8B4210C9C33B7C85__OnGuiAction()
        {
            // Mirrors the I25 action for I26: it restores or blanks the address, clears streaming
            // when unticked, resets the checkbox's changed flag and relocks the fields.
            var noMulticast = !ConvertToBool(Value);

            if (!noMulticast)
            {
                Set(GetResponse("M_ADDRESS_I26"), "M_ADDRESS_I26");
            }
            else
            {
                Set("0.0.0.0", "M_ADDRESS_I26");

                Set(false, "CONF_VIDEO_ENC_STREAMING_I26");
            }

            SetChanged(false, "ENABLE_STREAMING_I26");

            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I26", "M_PORT_I26", "CONF_VIDEO_ENC_STREAMING_I26");
            Enable(true, "$buttonset");
        }
        //END PGGUI 66B8D883420B32FBB1AE6CDD8B4210C9C33B7C85
        //1002h ONVIF
        //BEGIN PGGUI 308CDF01E961B44F063C7B72F86DE3177E5D4D8E OnValuesReceived
        private void HK_308CDF01E961B44F063C7B72F86DE3177E5D4D8E__OnValuesReceived()
        {
            // Same pattern for stream I27; the address, port and streaming keys must all carry the
            // I27 suffix for the lock to match the checkbox.
            if (MultipleValue("M_ADDRESS_I27")) return;

            var noMulticast = Get("M_ADDRESS_I27") == "0.0.0.0";

            Set(!noMulticast, "ENABLE_STREAMING_I27");
            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I27", "M_PORT_I27", "CONF_VIDEO_ENC_STREAMING_I27");
        }
        //END PGGUI 308CDF01E961B44F063C7B72F86DE3177E5D4D8E
        //BEGIN PGGUI 75570639FAA6BD41351D9AAF1A3532DA25B63DA0 OnGuiAction
        private void HK_75570639FAA6BD41351D9AAF1A3532DA25B63DA0__OnGuiAction()
        {
            var noMulticast = !ConvertToBool(Value);

            if (!noMulticast)
            {
                Set(GetResponse("M_ADDRESS_I27"), "M_ADDRESS_I27");
            }
            else
            {
                Set("0.0.0.0", "M_ADDRESS_I27");

                Set(false, "CONF_VIDEO_ENC_STREAMING_I27");
            }

            SetChanged(false, "ENABLE_STREAMING_I27");

            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I27", "M_PORT_I27", "CONF_VIDEO_ENC_STREAMING_I27");
            Enable(true, "$buttonset");
        }
        //END PGGUI 75570639FAA6BD41351D9AAF1A3532DA25B63DA0
        //1003h ONVIF
        //BEGIN PGGUI 8D32FDAFDB0E9400C8A6A8EC7D74AB80CD6A1072 OnValuesReceived
        private void HK_8D32FDAFDB0E9400C8A6A8EC7D74AB80CD6A1072__OnValuesReceived()
        {
            // Same pattern for stream I28.
            if (MultipleValue("M_ADDRESS_I28")) return;

            var noMulticast = Get("M_ADDRESS_I28") == "0.0.0.0";

            Set(!noMulticast, "ENABLE_STREAMING_I28");
            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I28", "M_PORT_I28", "CONF_VIDEO_ENC_STREAMING_I28");
        }
        //END PGGUI 8D32FDAFDB0E9400C8A6A8EC7D74AB80CD6A1072
        //BEGIN PGGUI 21FD50B37003C69FF1E08EEEC6E8EAFD176EF4F1 OnGuiAction
        private void HK_21FD50B37003C69FF1E08EEEC6E8EAFD176EF4F1__OnGuiAction()
        {
            // I28 copy of the checkbox action, with the same restore-or-blank order.
            var noMulticast = !ConvertToBool(Value);

            if (!noMulticast)
            {
                Set(GetResponse("M_ADDRESS_I28"), "M_ADDRESS_I28");
            }
            else
            {
                Set("0.0.0.0", "M_ADDRESS_I28");

                Set(false, "CONF_VIDEO_ENC_STREAMING_I28");
            }

            SetChanged(false, "ENABLE_STREAMING_I28");

            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I28", "M_PORT_I28", "CONF_VIDEO_ENC_STREAMING_I28");
            Enable(true, "$buttonset");
        }
        //END PGGUI 21FD50B37003C69FF1E08EEEC6E8EAFD176EF4F1
        //1004h ONVIF
        //BEGIN PGGUI AF9F6EEA81233F7095C6C9B0D979AADF7BE4A497 OnValuesReceived
        private void HK_AF9F6EEA81233F7095C6C9B0D979AADF7BE4A497__OnValuesReceived()
        {
            // Same pattern for stream I29.
            if (MultipleValue("M_ADDRESS_I29")) return;

            var noMulticast = Get("M_ADDRESS_I29") == "0.0.0.0";

            Set(!noMulticast, "ENABLE_STREAMING_I29");
            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I29", "M_PORT_I29", "CONF_VIDEO_ENC_STREAMING_I29");
        }
        //END PGGUI AF9F6EEA81233F7095C6C9B0D979AADF7BE4A497
        //BEGIN PGGUI 7F76CA7A9C3D5B49ED0AE306F8998154E7ED8841 OnGuiAction
        private void HK_7F76CA7A9C3D5B49ED0AE306F8998154E7ED8841__OnGuiAction()
        {
            // I29 copy of the checkbox action.
            var noMulticast = !ConvertToBool(Value);

            if (!noMulticast)
            {
                Set(GetResponse("M_ADDRESS_I29"), "M_ADDRESS_I29");
            }
            else
            {
                Set("0.0.0.0", "M_ADDRESS_I29");

                Set(false, "CONF_VIDEO_ENC_STREAMING_I29");
            }

            SetChanged(false, "ENABLE_STREAMING_I29");

            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I29", "M_PORT_I29", "CONF_VIDEO_ENC_STREAMING_I29");
            Enable(true, "$buttonset");
        }
        //END PGGUI 7F76CA7A9C3D5B49ED0AE306F8998154E7ED8841
        //1005h ONVIF
        //BEGIN PGGUI 8B4070D1E8A5BCABF82B3ADA2CDC7591B250A736 OnValuesReceived
        private void HK_8B4070D1E8A5BCABF82B3ADA2CDC7591B250A736__OnValuesReceived()
        {
            // Same pattern for stream I30.
            if (MultipleValue("M_ADDRESS_I30")) return;

            var noMulticast = Get("M_ADDRESS_I30") == "0.0.0.0";

            Set(!noMulticast, "ENABLE_STREAMING_I30");
            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I30", "M_PORT_I30", "CONF_VIDEO_ENC_STREAMING_I30");
        }
        //END PGGUI 8B4070D1E8A5BCABF82B3ADA2CDC7591B250A736
        //BEGIN PGGUI 563A0A2EDB729711DEA99E97DBC82036878C4267 OnGuiAction
        private void HK_563A0A2EDB729711DEA99E97DBC82036878C4267__OnGuiAction()
        {
            // I30 copy of the checkbox action.
            var noMulticast = !ConvertToBool(Value);

            if (!noMulticast)
            {
                Set(GetResponse("M_ADDRESS_I30"), "M_ADDRESS_I30");
            }
            else
            {
                Set("0.0.0.0", "M_ADDRESS_I30");

                Set(false, "CONF_VIDEO_ENC_STREAMING_I30");
            }

            SetChanged(false, "ENABLE_STREAMING_I30");

            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I30", "M_PORT_I30", "CONF_VIDEO_ENC_STREAMING_I30");
            Enable(true, "$buttonset");
        }
        //END PGGUI 563A0A2EDB729711DEA99E97DBC82036878C4267
        //1006h ONVIF
        //BEGIN PGGUI 8DECDA4F19187298F7707FBA54698B8D80BFE667 OnValuesReceived
        private void HK_8DECDA4F19187298F7707FBA54698B8D80BFE667__OnValuesReceived()
        {
            // Same pattern for stream I31.
            if (MultipleValue("M_ADDRESS_I31")) return;

            var noMulticast = Get("M_ADDRESS_I31") == "0.0.0.0";

            Set(!noMulticast, "ENABLE_STREAMING_I31");
            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I31", "M_PORT_I31", "CONF_VIDEO_ENC_STREAMING_I31");
        }
        //END PGGUI 8DECDA4F19187298F7707FBA54698B8D80BFE667
        //BEGIN PGGUI E4B18DFFDA7A8E6D8D8FA4B9222942D6EC04C1F5 OnGuiAction
        private void HK_E4B18DFFDA7A8E6D8D8FA4B9222942D6EC04C1F5__OnGuiAction()
        {
            // I31 copy of the checkbox action.
            var noMulticast = !ConvertToBool(Value);

            if (!noMulticast)
            {
                Set(GetResponse("M_ADDRESS_I31"), "M_ADDRESS_I31");
            }
            else
            {
                Set("0.0.0.0", "M_ADDRESS_I31");

                Set(false, "CONF_VIDEO_ENC_STREAMING_I31");
            }

            SetChanged(false, "ENABLE_STREAMING_I31");

            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I31", "M_PORT_I31", "CONF_VIDEO_ENC_STREAMING_I31");
            Enable(true, "$buttonset");
        }
        //END PGGUI E4B18DFFDA7A8E6D8D8FA4B9222942D6EC04C1F5
        //1007h ONVIF
        //BEGIN PGGUI E3CF53B69C63A454133B384AD25BE565E62293FD OnValuesReceived
        private void HK_E3CF53B69C63A454133B384AD25BE565E62293FD__OnValuesReceived()
        {
            // Same pattern for stream I32, the last of the eight streams handled here.
            if (MultipleValue("M_ADDRESS_I32")) return;

            var noMulticast = Get("M_ADDRESS_I32") == "0.0.0.0";

            Set(!noMulticast, "ENABLE_STREAMING_I32");
            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I32", "M_PORT_I32", "CONF_VIDEO_ENC_STREAMING_I32");
        }
        //END PGGUI E3CF53B69C63A454133B384AD25BE565E62293FD
        //BEGIN PGGUI 9D5466FF73116018B43CCBBDA60996ABF473AD87 OnGuiAction
        private void HK_9D5466FF73116018B43CCBBDA60996ABF473AD87__OnGuiAction()
        {
            // I32 copy of the checkbox action.
            var noMulticast = !ConvertToBool(Value);

            if (!noMulticast)
            {
                Set(GetResponse("M_ADDRESS_I32"), "M_ADDRESS_I32");
            }
            else
            {
                Set("0.0.0.0", "M_ADDRESS_I32");

                Set(false, "CONF_VIDEO_ENC_STREAMING_I32");
            }

            SetChanged(false, "ENABLE_STREAMING_I32");

            SetAttribute(noMulticast.ToString(), "readonly", "M_ADDRESS_I32", "M_PORT_I32", "CONF_VIDEO_ENC_STREAMING_I32");
            Enable(true, "$buttonset");
        }
        //END PGGUI 9D5466FF73116018B43CCBBDA60996ABF473AD87

        //1108h header
        //BEGIN PGGUI 2F621EDEA2E6004DCEC93E7A9F02F7D1460F9BCA OnValuesReceivedCtrl
        private void HK_2F621EDEA2E6004DCEC93E7A9F02F7D1460F9BCA__OnValuesReceivedCtrl()
        {
            // For mixed values across devices, the port key is shown as multiple and the telnet
            // checkbox is left as it is.
            if (MultipleValue("CONF_TELNET_PORT")) 
            {
                SetMultipleValue("CONF_TELNET_PORT");
            }
            else
            {
                // Any port of zero or below counts as telnet off; for example 0 clears the
                // checkbox and 23 sets it.
                var noPort = GetInt("CONF_TELNET_PORT") <= 0;

                if (!noPort)
                {
                    Set(true, "/Network/Access/Port/Telnet");
                }
                else
                {
                    Set(false, "/Network/Access/Port/Telnet");
                }
            }
        }
        //END PGGUI 2F621EDEA2E6004DCEC93E7A9F02F7D1460F9BCA
        //BEGIN PGGUI 1A6584B1527610BDA81BC668528A3584873418FB OnGuiAction
        private void HK_1A6584B1527610BDA81BC668528A3584873418FB__OnGuiAction()
        {
            //using telnet port will be enabled/disabled by /Network/Access/Port/Telnet
            if (GetBool(CID))
            {
                // The port is 0x1F56 plus the device's cluster_id, so cluster_id 3 yields 0x1F56 +
                // 3 and devices with different ids get different ports; int.Parse throws
                // FormatException if cluster_id is not an integer string, and a null GetDevVal
                // result would throw on ToString.
                Set(0x1F56 + int.Parse(GetDevVal("$device", "cluster_id").ToString()), "CONF_TELNET_PORT");
            }
            else
            {
                // Zero is a value the values-received handler reads as telnet off, so unticking
                // round-trips.
                Set(0, "CONF_TELNET_PORT");
            }

            // Here the derived port, not the checkbox, is flagged as changed, which is the reverse
            // of the multicast handlers.
            SetChanged(true, "CONF_TELNET_PORT");
            Enable(true, "$buttonset");
        }
        //END PGGUI 1A6584B1527610BDA81BC668528A3584873418FB
        //BEGIN PGGUI 1FB5CD25B9A511BEB017BEB99272E95DBFADC414 OnValuesSaved
        private void HK_1FB5CD25B9A511BEB017BEB99272E95DBFADC414__OnValuesSaved()
        {
            // After values are saved, the SEL_DEVICES key is reloaded.
            Reload("SEL_DEVICES");
        }
        //END PGGUI 1FB5CD25B9A511BEB017BEB99272E95DBFADC414
        //END CONFIGURATION
        //BEGIN CONFIGURATION
        //BEGIN PGGUI 61F028FB925AF2A4618095DA1C74EEBA9B22B84B OnSave
        private void HK_61F028FB925AF2A4618095DA1C74EEBA9B22B84B__OnSave()
        {
            // A master address equal to this device's own $device_url_id is refused: the warning
            // is shown and Abort cancels the SAVE, so the same machine cannot be entered as both
            // master and failover.
            if (Get("Master/Address") == GetSysVal("$device_url_id"))
            {
                ShowDialog("MessageBox", tr("IP address belongs to failover server.\n\nEnter valid master server IP address."), tr("Warning"), "OK", "Exclamation");
                Abort("SAVE");
            }
        }
        //END PGGUI 61F028FB925AF2A4618095DA1C74EEBA9B22B84B
        //BEGIN PGGUI FEA68403DD03AE5B5FC668D198B3109B23E5212D OnLoad
        private void HK_FEA68403DD03AE5B5FC668D198B3109B23E5212D__OnLoad()
        {
            // On load, the master address and password fields are enabled only while the Enabled
            // checkbox is set.
            Boolean enabled = GetBool("Enabled");

            Enable(enabled, "Master/Address", "Master/Password");
        }
        //END PGGUI FEA68403DD03AE5B5FC668D198B3109B23E5212D
        //BEGIN PGGUI 99CFED30ABF13C8AE548F0D48A1D1E2CAA4A4BFC OnValuesSaved
        private void HK_99CFED30ABF13C8AE548F0D48A1D1E2CAA4A4BFC__OnValuesSaved()
        {
            // VC_RELOAD_DATABASE works as a one-shot flag: it is cleared before
            // ReconnectRootServer, so a later save reconnects only if an action has set it again.
            if (Changed("VC_RELOAD_DATABASE"))
            {
                SetChanged(false, "VC_RELOAD_DATABASE");
                ReconnectRootServer();
            }
        }
        //END PGGUI 99CFED30ABF13C8AE548F0D48A1D1E2CAA4A4BFC
        //BEGIN PGGUI 60CA66A4F193104C097AF5E512E93F327D57F69B OnValuesReceivedCtrl
        private void HK_60CA66A4F193104C097AF5E512E93F327D57F69B__OnValuesReceivedCtrl()
        {
            // The value GetByte returns for SERVER_STATUS selects one of four status texts, 0 for
            // master and 1 to 3 for failover states; any other value leaves Status as it was.
            switch (ConvertToInt32(GetByte("SERVER_STATUS", 0)))
            {
                case 0:
                    Set(tr("Master server"), "Status");
                    break;
                case 1:
                    Set(tr("Failover server trying to connect to master server."), "Status");
                    break;
                case 2:
                    Set(tr("Failover server connected to master server."), "Status");
                    break;
                case 3:
                    Set(tr("Failover server is currently active because no connection to the master server could be established."), "Status");
                    break;
            }
            // Reload with 3000 is called on every pass, whatever the status value.
            Reload(3000, "SERVER_STATUS");
        }
        //END PGGUI 60CA66A4F193104C097AF5E512E93F327D57F69B
        //BEGIN PGGUI 73103368D431F4292C39048940852AAC82FBE6CA OnGuiAction
        private void HK_73103368D431F4292C39048940852AAC82FBE6CA__OnGuiAction()
        {
            bool enabled = GetBool(CID);

            Enable(enabled, "Master/Address", "Master/Password");

            if (!enabled)
            {
                Set("0.0.0.0", "Master/Address");
                SetByKey("", "Value", "Master/Password");
            }

            // Flagging VC_RELOAD_DATABASE here makes the values-saved handler call
            // ReconnectRootServer after this save.
            SetChanged(true, "Master/Address", "VC_RELOAD_DATABASE");
            Enable(true, "$buttonset");
        }
        //END PGGUI 73103368D431F4292C39048940852AAC82FBE6CA
        //BEGIN PGGUI 18CDB7DA869FCABEF3E71D2C0EED774CBE5514AE OnLoad
        private void HK_18CDB7DA869FCABEF3E71D2C0EED774CBE5514AE__OnLoad()
        {
            // The $dbserver system value becomes the popuplistfilter of the master address field.
            SetAttribute(GetSysVal("$dbserver"), "popuplistfilter", "Master/Address");
        }
        //END PGGUI 18CDB7DA869FCABEF3E71D2C0EED774CBE5514AE
        //BEGIN PGGUI B1FE8BA1996E6E4D55D2A6706D401EAF3DB71CC0 OnGuiAction
        private void HK_B1FE8BA1996E6E4D55D2A6706D401EAF3DB71CC0__OnGuiAction()
        {
            // Any edit on this control sets VC_RELOAD_DATABASE, which triggers the reconnect in
            // the values-saved handler.
            SetChanged(true, "VC_RELOAD_DATABASE");
            Enable(true, "$buttonset");
        }
        //END PGGUI B1FE8BA1996E6E4D55D2A6706D401EAF3DB71CC0
        //BEGIN PGGUI 4EAD866EA22F3B40FB4865CA971175E6C78F55D3 OnValuesReceivedCtrl
        private void HK_4EAD866EA22F3B40FB4865CA971175E6C78F55D3__OnValuesReceivedCtrl()
        {
            var disableService = Get("Master/Address") == "0.0.0.0";
            Set(!disableService, "Enabled");

            Boolean enabled = !disableService;
            Enable(enabled, "Master/Address", "Master/Password");
        }
        //END PGGUI 4EAD866EA22F3B40FB4865CA971175E6C78F55D3
        //BEGIN PGGUI A09783227BB55E0EECF03C1BEA2B347D833664D0 OnValuesReceived
        private void HK_A09783227BB55E0EECF03C1BEA2B347D833664D0__OnValuesReceived()
        {
            // RecordingMode 0 disables SanityCheckPeriod, and every other value enables it.
            if (ConvertToInt32(Get("RecordingMode")) == 0) //if skip disk mode is enabled
            {
                Enable(false, "SanityCheckPeriod"); //disable sanity check
            }
            else
            {
                Enable(true, "SanityCheckPeriod");
            }
        }
        //END PGGUI A09783227BB55E0EECF03C1BEA2B347D833664D0
        //BEGIN PGGUI AB8F08FF46FDB353F5C860B46E4324CDB74CFF58 OnValuesReceivedCtrl
        private void HK_AB8F08FF46FDB353F5C860B46E4324CDB74CFF58__OnValuesReceivedCtrl()
        {
            // Only a MinTlsVersion of exactly 0xFFFF shows the label; any other value hides it.
            bool CustomTlsVersion = GetInt("MinTlsVersion") == unchecked((int)0xFFFF);
            Visible(CustomTlsVersion, "MinTlsVersionLabel");
        }
        //END PGGUI AB8F08FF46FDB353F5C860B46E4324CDB74CFF58
        //BEGIN PGGUI 925B39AC71B56121D53A14762A793414F5ED681D OnValuesReceived
        private void HK_925B39AC71B56121D53A14762A793414F5ED681D__OnValuesReceived()
        {
            //we display a warning when any logging item was selected
            SetAttribute(tr("Extensive logging requires considerable CPU power and HDD capacity.\n\nDo not use extensive logging in continuous operation."), "msg", "INFO");
        }
        //END PGGUI 925B39AC71B56121D53A14762A793414F5ED681D
        //BEGIN PGGUI 5035B0674E5A47A67B2DF15493D49375F3354F3D OnValuesReceived
        private void HK_5035B0674E5A47A67B2DF15493D49375F3354F3D__OnValuesReceived()
        {
            // A received RetentionTime below CTRL_MAXIMUM_OF_MN_RETENTION_TIME_DAYS is raised to
            // that value; for example 10 against 30 becomes 30, while 45 is left as it is.
            if (ConvertToInt32(Get("RetentionTime")) < ConvertToInt32(Get("CTRL_MAXIMUM_OF_MN_RETENTION_TIME_DAYS")))
            {
                Set(Get("CTRL_MAXIMUM_OF_MN_RETENTION_TIME_DAYS"), "RetentionTime");
            }
        }
        //END PGGUI 5035B0674E5A47A67B2DF15493D49375F3354F3D
        //BEGIN PGGUI 0791DDBE7D4927BB86268D4446EECD6704C6AF59 OnGuiAction
        private void HK_0791DDBE7D4927BB86268D4446EECD6704C6AF59__OnGuiAction()
        {
            // The action only warns: a Value below the limit stays as entered, unlike on receipt
            // where it is raised; for example 10 against 30 shows the dialog and keeps 10.
            if (ConvertToInt32(Value) < ConvertToInt32(Get("CTRL_MAXIMUM_OF_MN_RETENTION_TIME_DAYS")))
            {
                ShowDialog("MessageBox", tr("Retention time of the logging is less than retention time for recordings.\n\nLogs will not be retained as long as the corresponding recordings."), tr("Warning"), "OK", "Warning");
            }
            Enable(true,"$buttonset");
        }
        //END PGGUI 0791DDBE7D4927BB86268D4446EECD6704C6AF59
        //BEGIN PGGUI DB7CE92121C6860D536AA7D74DB59FBE3AD294CE OnLoad
        private void HK_DB7CE92121C6860D536AA7D74DB59FBE3AD294CE__OnLoad()
        {
            // The info line starts hidden and Enabled starts disabled until the values-received
            // handler has counted certificates and keys.
            Visible(false, "InfoLine");
            
            Enable(false, "Enabled");
        }
        //END PGGUI DB7CE92121C6860D536AA7D74DB59FBE3AD294CE
        //BEGIN PGGUI DD49B1950C447D279535C20EB72B97A585C42CFF OnValuesReceived
        private void HK_DD49B1950C447D279535C20EB72B97A585C42CFF__OnValuesReceived()
        {
            //this logic is only relevant when VRM recording is enabled. Otherwise we
            //do not require a certificate(s).
            int numCert;
            // Both counts come from the count attribute of a table element; a count that is
            // missing or not a number fails TryParse and is treated the same as zero.
            int numKey;

            // Encryption stays enabled only if both checks pass; each failed check appends its own
            // message, so both messages can show together.
            bool enableCryptoMode = true;
            string infoLineText = String.Empty;

            //check if a certificate is available
            if (!(int.TryParse(Get("../Certificates/TableCertificates", "count"), out numCert) && numCert != 0))
            {
                //tell the user to configure a certificate!
                enableCryptoMode = false;
                // The trailing line break keeps this message apart from the redundancy-key message
                // when both checks fail.
                infoLineText += tr("Recording encryption cannot be enabled without certificate!\r\n");
            }

            //check if a redundancy key is available
            if (!(int.TryParse(Get("../Backup/TableCertificates", "count"), out numKey) && numKey != 0))
            {
                //tell the user to configure a certificate!
                enableCryptoMode = false;
                infoLineText += tr("Recording encryption cannot be enabled without redundancy key!");
            }

            // Enabled, the info text and its visibility all come from the same flag, so the info
            // line shows exactly when Enabled is disabled.
            Enable(enableCryptoMode, "Enabled");
            SetAttribute(infoLineText, "msg", "InfoLine");
            Visible(!enableCryptoMode, "InfoLine");
        }
        //END PGGUI DD49B1950C447D279535C20EB72B97A585C42CFF
        //BEGIN PGGUI 0B966B9D048A79AB0FAA29E6E4D8A719A5C38CFB OnGuiAction
        private void HK_0B966B9D048A79AB0FAA29E6E4D8A719A5C38CFB__OnGuiAction()
        {
            // Answering No reloads PAGE instead of enabling $buttonset; answering Yes enables
            // $buttonset.
            if (ShowDialog("MessageBox", tr("The change of global encryption configuration will affect all supported cameras in system. Do you want to continue?"), tr("Question"), "YesNo", "Question") == DialogResult.No)
            {
                Reload("PAGE");
            }
            else
            {
                Enable(true, "$buttonset");
            }
        }
        //END PGGUI 0B966B9D048A79AB0FAA29E6E4D8A719A5C38CFB
        //BEGIN PGGUI 5CB8061CED1272A29F8B86A0A30366196F687593 OnGuiAction
        private void HK_5CB8061CED1272A29F8B86A0A30366196F687593__OnGuiAction()
        {
            // Opens the logbook export page at the device's HTTP URL plus a fixed path; unlike the
            // other actions, this one enables no buttons.
            OpenInBrowser(GetSysVal("$device_http_url") + "/monitoringsite/index.html#/export_logbook");
        }
        //END PGGUI 5CB8061CED1272A29F8B86A0A30366196F687593
        //BEGIN PGGUI 5DBA77D6A5AD4FAC0F92C86D869F1C90054D5089 OnGuiAction
        private void HK_5DBA77D6A5AD4FAC0F92C86D869F1C90054D5089__OnGuiAction()
        {
            //because cluster VRM set takes the flags from a set CTRL IP1
            //and not from CTRL ISCSI_PORTS_CB/IP1, we have to also change the flag for
            //the main controller!
            SetChanged(true, "IP1");
            // Flags both IP1 and the key held in CID as changed.
            SetChanged(true, CID);
            Enable(true, "$buttonset");
        }
        //END PGGUI 5DBA77D6A5AD4FAC0F92C86D869F1C90054D5089
        //BEGIN PGGUI 7196DAB7AAACDB490A96DA068AF39A0B5A10DF25 OnGuiAction
        private void HK_7196DAB7AAACDB490A96DA068AF39A0B5A10DF25__OnGuiAction()
        {
            //because cluster VRM set takes the flags from a set CTRL IP1
            //and not from CTRL ISCSI_PORTS_CB/IP1, we have to also change the flag for
            //the main controller!
            SetChanged(true, "IP2");
            // Same as the IP1 handler, for IP2.
            SetChanged(true, CID);
            Enable(true, "$buttonset");
        }
        //END PGGUI 7196DAB7AAACDB490A96DA068AF39A0B5A10DF25
        //BEGIN PGGUI BD1C2C9C4D5C257B34B2528E972C4EE2A707176C OnSave
        private void HK_BD1C2C9C4D5C257B34B2528E972C4EE2A707176C__OnSave()
        {
            //we have to check it twice because the main or subserver setting
            //may be changed solely
            bool ChangedLocal = Changed("IP1") || Changed("IP2") || Changed("IP3") || Changed("IP4");
            // Each cluster key is checked with Exists first, and && short-circuits, so a page
            // without the ../ISCSI_PORTS_CB section counts as no cluster change and Changed is
            // never called on a missing key.
            bool ChangedCluster = (Exists("../ISCSI_PORTS_CB/IP1") && Changed("../ISCSI_PORTS_CB/IP1")) || (Exists("../ISCSI_PORTS_CB/IP2") && Changed("../ISCSI_PORTS_CB/IP2")) || (Exists("../ISCSI_PORTS_CB/IP3") && Changed("../ISCSI_PORTS_CB/IP3")) || (Exists("../ISCSI_PORTS_CB/IP4") && Changed("../ISCSI_PORTS_CB/IP4"));

            // A change to any local or cluster iSCSI address requires confirmation before the save
            // can go on.
            if (ChangedLocal || ChangedCluster)
            {
                //check if we are allowed to write the change!
                DialogResult r = ShowDialog("MessageBox", tr("Changing an iSCSI IP address that is in use may cause disruption and loss of recordings.\n\nFor every iSCSI port which is associated to a VRM and where the master or alternate IP address was changed, complete the following actions:\n\n1. Write the affected master iSCSI and a management IP address down.\n2. Remove and add again the iSCSI storage.\n3. If recording preference mode failover is used, ensure that the recording preferences of all devices which should record on the iSCSI storage are updated correctly.\n\nDo you really want to continue?"), tr("Warning"), "YesNo", "Warning");

                // On No, the changed flags are cleared for the IP and MaxSpeed keys on each side
                // that changed, $buttonset is disabled and the save is aborted; MaxSpeed flags are
                // cleared too, although a MaxSpeed change alone never raises this prompt.
                if (r == DialogResult.No)
                {
                    if (ChangedLocal)
                    {
                        SetChanged(false, "IP1", "IP2", "IP3", "IP4", "MaxSpeed1", "MaxSpeed2", "MaxSpeed3", "MaxSpeed4");
                    }

                    if (ChangedCluster)
                    {
                        SetChanged(false, "../ISCSI_PORTS_CB/IP1", "../ISCSI_PORTS_CB/IP2", "../ISCSI_PORTS_CB/IP3", "../ISCSI_PORTS_CB/IP4", "../ISCSI_PORTS_CB/MaxSpeed1", "../ISCSI_PORTS_CB/MaxSpeed2", "../ISCSI_PORTS_CB/MaxSpeed3", "../ISCSI_PORTS_CB/MaxSpeed4");
                    }

                    // Disabling $buttonset before Abort leaves the page with no pending save once
                    // the flags above are cleared.
                    Enable(false, "$buttonset");
                    Abort("SAVE");
                }
            }
        }
        //END PGGUI BD1C2C9C4D5C257B34B2528E972C4EE2A707176C
        //END CONFIGURATION

        #endregion
    }
    //END CREATED CODE
}

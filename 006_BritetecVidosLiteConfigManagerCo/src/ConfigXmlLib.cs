/*
 * Handles events for a settings page. Methods ending in OnValuesReceived shape the controls when
 * values arrive, those ending in OnGuiAction react to edits and buttons, and those ending in
 * OnSave or OnValuesSaved run around saving. Controls are addressed by path strings, either
 * relative or reaching into a sibling group through "../", and are shown, hidden, enabled or made
 * readonly based on current values. Several GUI handlers use ExecMethod to rerun a values-received
 * or helper method, so each visibility rule is written once and applies both on load and on edit.
 * Edits usually also enable "$buttonset". Options that need a restart ask for confirmation, then
 * either reload the page or save one key and call RestartApp(3).
 */
using Garnerex.DormeTra.ConfigManager;
using System.Windows.Forms;
using System.Text;
using System;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public class ConfigXmlLib : ConfigXmlLibBase
    {
        public override string Signature { get { return "A7EE80382B25658117425954E28CB29C9A700B0D"; } }
        //Constructor
        public ConfigXmlLib()
        {
        }

        private void HK_FEAD90DBE6783842ABA2D826A94CD7B500A754CA__OnGuiAction()
        {
            this.ShowDialog("AppPasswordDialog", "main");
        }

        private void HK_AB77A3309E86EC6DAD40BBCC192B71E7E302157B__OnGuiAction() // password manager dialog
        {
            this.ShowDialog("PasswordManagementDialog", "main");
        }

        /// <summary>
        /// Derives three flags from stored integers and sets every dependent control explicitly,
        /// both on and off, so a later mode change never leaves a stale control showing. Example:
        /// DBMode 1, ConfigType 0, AuthType 1 shows ConfigType, ColumnPassword, ServerName,
        /// Database, AuthType, Encryption, Login and Password, and hides SdbVdbPath and
        /// ConnectionString.
        /// </summary>
        private void HK_0BAA5645C29EFECF13F7F31A3D96D1147C407EE7__SetControlsVisible()
        {
            
            // Only DBMode 0 counts as file mode; any other value takes the database branch.
            bool file = 0 == this.GetInt("DBMode");
            bool mssql = 1 == this.GetInt("ConfigType");
            bool user = 1 == this.GetInt("AuthType");

            Visible(file, "SdbVdbPath");
            Visible(!file, "ConfigType", "ColumnPassword");

            // ConnectionString and the separate server fields are mutually exclusive, because one
            // depends on mssql and the other on !mssql.
            Visible(!file && mssql , "ConnectionString");
            Visible(!file && !mssql, "ServerName", "Database", "AuthType", "Encryption");
            // Credentials appear only when AuthType is 1, and only in the non-file,
            // non-connection-string branch.
            Visible(!file && !mssql && user, "Login", "Password");
        }

        private void HK_290842A3B14AC3E6D0BC778BD391D48387D936A0__OnValuesReceived()
        {
            ExecMethod("", "SetControlsVisible");
        }

        /// <summary>
        /// Recomputes visibility after an edit, then enables the button set so the change can be
        /// saved.
        /// </summary>
        private void HK_A2EC0A994B9A3869ADE065CB3A5BA95A03A22C2A__OnGuiAction()
        {
            ExecMethod("", "SetControlsVisible");
            Enable(true, "$buttonset");
        }

        /// <summary>
        /// Cancel reloads the page and drops the pending choice; OK saves only the "encryption" key
        /// before restarting, so other unsaved edits on the page are not part of that save.
        /// </summary>
        private void HK_13BA87C906D9D2A465B4D307818A7A16FCCD65CC__OnGuiAction()
        {
            DialogResult dr = ShowDialog("MessageBox", this.tr("The application will be restarted now."), this.tr("Warning"), "OKCancel", "Warning");

            if (DialogResult.Cancel == dr)
            {
                Reload("PAGE");
            }
            else
            {
                Save("encryption");
                RestartApp(3);
            }
        }

        private void HK_BC1C6A457D4B1DF11AB6BF2380CF2A2FDD23526D__OnValuesReceived()
        {
            ExecMethod("InitCheckTime");
        }

        /// <summary>
        /// CheckMode is compared as a string. "0" hides CheckTime, "1" makes it an hour from 0 to
        /// 23, and "2" makes it a day interval from 1 to 99. Any other value leaves the control
        /// exactly as it was.
        /// </summary>
        private void HK_60DBE322CD7E8CA68294FEC7A82534EED2E11275__InitCheckTime()
        {
            string mode = this.Get("CheckMode");
            switch (mode)
            {
                case "0":
                    Visible(false, "CheckTime");
                    break;

                case "1":
                    SetMin(0, "CheckTime");
                    SetMax(23, "CheckTime");
                    SetLabel(tr("Time of day [hour]"), "CheckTime");
                    Visible(true, "CheckTime");
                    break;

                case "2":
                    SetMin(1, "CheckTime");
                    SetMax(99, "CheckTime");
                    SetLabel(tr("Interval [days]"), "CheckTime");
                    Visible(true, "CheckTime");
                    break;
                default:
                    break;
            }
        }

        private void HK_324DADE83A5C6D30D93571225C7226CFED442DAF__OnGuiAction()
        {
            // Writing "1" first keeps CheckTime inside the range of either mode, because 1 lies
            // within both 0–23 and 1–99, before InitCheckTime applies the new limits.
            this.Set("1", "CheckTime");
            ExecMethod("", "InitCheckTime");
        }

        private void HK_46219BCF4F56447B980FC2C15E776CF3E35EE6C6__OnGuiAction() // CheckForUpdate
        {
            CheckForUpdate();
        }

        private void HK_C453EDB48439B371E8F1F527DEB69589916444CB__OnValuesReceived()
        {
            // Without the RcppNsEnabled value the sibling ONVIF option keeps its current state.
            if (this.Exists("RcppNsEnabled"))
            {
                if (GetBool("RcppNsEnabled"))
                {
                    Enable(false, "../NetworkScanONVIF/ONVIFNsEnabledDetectBoshDevices");
                }
                else
                {
                    Enable(true, "../NetworkScanONVIF/ONVIFNsEnabledDetectBoshDevices");
                }
            }
        }

        /// <summary>
        /// On edit, turning the option on also clears the sibling ONVIF option to false so it is
        /// not left checked while disabled. The load handler above only disables it and does not
        /// clear it.
        /// </summary>
        private void HK_6BF2C50584303606FCDB847ECEBB3C62F070E644__OnGuiAction()
        {
            Enable(true, "$buttonset");

            if (ConvertToBool(this.Value))
            {
                Set(false, "../NetworkScanONVIF/ONVIFNsEnabledDetectBoshDevices");
                Enable(false, "../NetworkScanONVIF/ONVIFNsEnabledDetectBoshDevices");
            }
            else
            {
                Enable(true, "../NetworkScanONVIF/ONVIFNsEnabledDetectBoshDevices");
            }
        }

        private void HK_BC1E1BB67D6425CA3D7656C3F2E5DED63B49E715__OnValuesReceived()
        {
            // The four sub-options follow the stored VsdkNsEnabled value on load; the edit handler
            // below applies the same rule using the freshly edited value.
            Enable(GetBool("VsdkNsEnabled"), "VsdkNsEnabledDivar600",
                "VsdkNsEnabledDivar700", "VsdkNsEnabledONVIF", "DivarAN3k5kNsEnabled");
        }

        private void HK_BD0D4C070CAFA3544003A8BDB69C28E47B40D566__OnGuiAction()
        {
            Enable(true, "$buttonset");
            Enable(ConvertToBool(this.Value), "VsdkNsEnabledDivar600",
                "VsdkNsEnabledDivar700", "VsdkNsEnabledONVIF", "DivarAN3k5kNsEnabled");
        }

        private void HK_00041DBEF754182521C13FB108F0238AB5A16E1F__OnValuesSaved()
        {
            ShowDialog("MessageBox", tr("You have to restart the application after changing 'Alternate licensing server'."),
                                    tr("Warning"), "OK", "Warning");
        }

        /// <summary>
        /// Checks the mode and all fifteen fields of ranges 1 to 5 twice. The first check lets the
        /// user cancel, which aborts the save, reloads the group and returns early so no restart
        /// notice appears. When the user confirms, the second check shows the restart notice.
        /// </summary>
        private void HK_EB27B56A15ED62D7B34FA01CB703A3C77D315DDA__OnSave()
        {
            DialogResult dr;
            if (Changed("Mode",
                        "Range/1/From", "Range/1/To", "Range/1/Protocol",
                        "Range/2/From", "Range/2/To", "Range/2/Protocol",
                        "Range/3/From", "Range/3/To", "Range/3/Protocol",
                        "Range/4/From", "Range/4/To", "Range/4/Protocol",
                        "Range/5/From", "Range/5/To", "Range/5/Protocol"))
            {
                ///value changed, show msgbox...
                dr = ShowDialog("MessageBox", tr("Activating the IP filter hides affected devices for this application."),
                                            tr("Warning"), "OKCancel", "Warning");
                if (DialogResult.Cancel == dr)
                {
                    ///back to origin view
                    Abort("SAVE");
                    Reload("GROUP");
                    return;
                }
            }

            if (Changed("Mode",
                        "Range/1/From", "Range/1/To", "Range/1/Protocol",
                        "Range/2/From", "Range/2/To", "Range/2/Protocol",
                        "Range/3/From", "Range/3/To", "Range/3/Protocol",
                        "Range/4/From", "Range/4/To", "Range/4/Protocol",
                        "Range/5/From", "Range/5/To", "Range/5/Protocol"))
            {
                ShowDialog("MessageBox", tr("You have to restart the application after changing 'IP address range'."),
                                        tr("Warning"), "OK", "Warning");
            }
        }

        private void HK_99510ACB5E8617EDF1CF78C3F788A22E759D9371__OnValuesReceived()
        {
            // A mode value of 0 makes all fifteen range fields readonly; any other value makes
            // them editable again.
            if (0 == ConvertToInt32(this.Value))
            {
                SetAttribute("true", "readonly", "Range/1/From", "Range/1/To", "Range/1/Protocol",
                                                "Range/2/From", "Range/2/To", "Range/2/Protocol",
                                                "Range/3/From", "Range/3/To", "Range/3/Protocol",
                                                "Range/4/From", "Range/4/To", "Range/4/Protocol",
                                                "Range/5/From", "Range/5/To", "Range/5/Protocol");
            }
            else
            {
                SetAttribute("false", "readonly", "Range/1/From", "Range/1/To", "Range/1/Protocol",
                                                 "Range/2/From", "Range/2/To", "Range/2/Protocol",
                                                 "Range/3/From", "Range/3/To", "Range/3/Protocol",
                                                 "Range/4/From", "Range/4/To", "Range/4/Protocol",
                                                 "Range/5/From", "Range/5/To", "Range/5/Protocol");
            }
        }

        private void HK_F59019C991C1AB1741DD7AF60FB6F15858EA1B5D__OnGuiAction()
        {
            // Reruns the values-received handler of Mode so the readonly state follows the edit
            // immediately.
            ExecMethod("Mode", "OnValuesReceived");
            Enable(true, "$buttonset");
        }

        private void HK_27383F914FB73E5658FBE13D86EFC999F55A5168__OnValuesReceived()
        {
            // Mode 1 shows only the domain, user and password fields. Mode 2 adds server, port and
            // exceptions. Mode 3 shows only the auto-configuration URL. Every other value,
            // including 0, hides all seven fields.
            switch (ConvertToInt32(this.Value))
            {
                case 1:
                    Visible(true, "HTTPProxyDomian", "HTTPProxyUser", "HTTPProxyPass");
                    Visible(false, "HTTPProxy", "HTTPProxyPort", "HTTPProxyAutoURL", "HTTPProxyExceptions");
                    break;
                case 2: //Proxy with authentication
                    Visible(true, "HTTPProxyDomian", "HTTPProxyUser", "HTTPProxyPass");
                    Visible(true, "HTTPProxy", "HTTPProxyPort", "HTTPProxyExceptions");
                    Visible(false, "HTTPProxyAutoURL");
                    break;
                case 3: //Proxy auto detection
                    Visible(false, "HTTPProxyDomian", "HTTPProxyUser", "HTTPProxyPass", "HTTPProxy", "HTTPProxyPort", "HTTPProxyExceptions");
                    Visible(true, "HTTPProxyAutoURL");
                    break;
                default:
                    Visible(false, "HTTPProxyDomian", "HTTPProxyUser", "HTTPProxyPass", "HTTPProxy", "HTTPProxyPort", "HTTPProxyAutoURL", "HTTPProxyExceptions");
                    break;
            }
        }

        private void HK_44F6AD8411CA778EA56EF99242CEFC0312D55F03__OnGuiAction()
        {
            // Reapplies the NetworkProxyMode visibility rules after an edit, so this handler and
            // the values-received handler never disagree.
            ExecMethod("NetworkProxyMode", "OnValuesReceived");
            Enable(true, "$buttonset");
        }

        private void HK_B148D53C1F99B6443F864C08D549D8B65F7E6A98__OnValuesReceived()
        {
            // Encoder 1 shows RefreshInterval and hides DefaultStream; every other encoder value
            // does the reverse.
            bool refrestAllowed = (ConvertToInt32(Get("Encoder")) == 1);
            Visible(refrestAllowed,"RefreshInterval");
            Visible(!refrestAllowed, "DefaultStream");
        }

        private void HK_FF3B0D52904A4D13F4DEF6419138615FB39C28E2__OnGuiAction()
        {
            // Repeats the load-time rule with the current Encoder value, then enables saving.
            bool refrestAllowed = (ConvertToInt32(Get("Encoder")) == 1);
            Visible(refrestAllowed, "RefreshInterval");
            Visible(!refrestAllowed, "DefaultStream");
            Enable(true, "$buttonset");
        }

        private void HK_51F948BBD2F21A720869ABD0233430757A673559__OnGuiAction()
        {
            ShowTelemetryFile();
        }

        private void HK_9B012221D72CF3AFA205487A391674028AC0AFDF__OnGuiAction()
        {
            DialogResult dr;
            // The string comparison is exact, so only "True" triggers the warning. Switching the
            // option off saves nothing here and shows no prompt.
            if (Get(CID) == "True")
            {
                dr = ShowDialog("MessageBox", tr("This is an experimental feature. Not for production use!"),
                                            tr("Warning"), "OKCancel", "Warning");
                if (DialogResult.Cancel == dr)
                {
                    // Cancel reloads the page, which reverts the checkbox; OK saves the "AutoSave"
                    // key right away.
                    Reload("PAGE");
                }
                else
                {
                    Save("AutoSave");
                }
            }
        }

        private void HK_BDB005FC1513FC1A0C20B51064353F18D63BC8C6__OnGuiAction()
        {
            // The notice appears on every edit, not only once, and saving stays possible
            // afterwards.
            ShowDialog("MessageBox", tr("You have to restart the application after changing 'custom device config files'."),
                        tr("Warning"), "OK", "Warning");
            Enable(true, "$buttonset");
        }

        private void HK_E7E7A16DB5F651CC1FDBE7EB29024A3FC7EEB55D__OnValuesSaved()
        {
            // After a save the whole layout is rebuilt, so controls that depend on the saved
            // values are recreated.
            Reload("LAYOUT");
        }

        private void HK_83D91A24DC0D33F57CFB4102D3DC083920BDFB95__OnGuiAction()
        {
            // Uses the same confirm-then-restart pattern as the encryption handler, but saves only
            // APP_LANGUAGE.
            DialogResult dr = ShowDialog("MessageBox", this.tr("The application will be restarted now."), this.tr("Warning"), "OKCancel", "Warning");

            if (DialogResult.Cancel == dr)
            {
                Reload("PAGE");
            }
            else
            {
                Save("APP_LANGUAGE");
                RestartApp(3);
            }
        }

        private void HK_68F29EAB3F4FE577EFD3E5C9903828C7E1FDCEE1__OnGuiAction()
        {
            ShowDialog("ToolbarEditorDialog", "main");
        }

        private void HK_8EA45B980AB76E41952C3688AAADD5A914B25384__OnGuiAction()
        {
            ShowDialog("ToolbarEditorDialog", "expert");
        }

        private void HK_D6E3DC90E6F50113D7683C017DE4ED9EAF4635B0__OnGuiAction()
        {
            // Saves only the Position key before the restart; Cancel reloads the page instead.
            DialogResult dr = ShowDialog("MessageBox", this.tr("The application will be restarted now."), this.tr("Warning"), "OKCancel", "Warning");

            if (DialogResult.Cancel == dr)
            {
                Reload("PAGE");
            }
            else
            {
                Save("Position");
                RestartApp(3);
            }
        }

        private void HK_FBCAC8F7AAB0ABA06CF84D4794615A01F19B00F6__OnValuesReceived()
        {
            // The IP option is editable only while Enabled converts to true.
            if (ConvertToBool(Get("Enabled")))
            {
                Enable(true, "IP");
            }
            else
            {
                Enable(false, "IP");
            }            
        }

        private void HK_82A292236EC443AD0145FF76FD688475FF669F1C__OnGuiAction()
        {
            // Reruns the DB/Update values-received handler so the IP control's enabled state
            // follows the edit.
            ExecMethod("DB/Update", "OnValuesReceived");
            Enable(true, "$buttonset");

            // When disabled, IP is forced to false and marked changed so the cleared value is
            // saved along with the rest, even though the user never touched it.
            if (!ConvertToBool(Get("Enabled")))
            {
                Set(false, "IP");
                SetChanged(true, "IP");
            }
        }

        private void HK_527275E18FF591CF0D2ADEF02D1EB29D8D56A3D7__OnGuiAction()
        {
            // Saves only UseHttpClientType before restarting; Cancel reloads the page and drops
            // the selection.
            DialogResult dr = ShowDialog("MessageBox", this.tr("The application will be restarted now."), this.tr("Warning"), "OKCancel", "Warning");

            if (DialogResult.Cancel == dr)
            {
                Reload("PAGE");
            }
            else
            {
                Save("UseHttpClientType");
                RestartApp(3);
            }
        }
    }
}

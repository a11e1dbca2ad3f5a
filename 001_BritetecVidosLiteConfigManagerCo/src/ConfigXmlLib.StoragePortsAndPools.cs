using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Garnerex.DormeTra.ConfigManager;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib {
	public partial class ConfigXmlLib : ConfigXmlLibBase {
		#region Hook code (Do not change!)
		// Hook Entry Points

		/// <summary>Callback for hook HK_D9E38E7FA90D7A19A810D1BB4EB89849AD9DDF68</summary>
		private void HK_D9E38E7FA90D7A19A810D1BB4EB89849AD9DDF68__OnValuesReceived(ConfigXmlLibBase.Status status)
		{
            // Ports 1 and 2 are mapped unconditionally, while ports 3 and 4 are mapped only when
            // their Speeds keys exist, so a two-port configuration skips them without error.
            SetValueMap(Get("Speeds1"), "Speed1");
            SetValueMap(Get("Speeds2"), "Speed2");

            if (Exists("Speeds3"))
            {
                SetValueMap(Get("Speeds3"), "Speed3");
            }

            if (Exists("Speeds4"))
            {
                SetValueMap(Get("Speeds4"), "Speed4");
            }


            // When automatic configuration is on, that port's speed field is locked. Otherwise
            // the field is enabled.
            if (GetBool("AutoConfig1"))
            {
                Enable(false, "Speed1");
            }
            else
            {
                Enable(true, "Speed1");
            }

            if (GetBool("AutoConfig2"))
            {
                Enable(false, "Speed2");
            }
            else
            {
                Enable(true, "Speed2");
            }

            // When AutoConfig3 is absent, the enabled state of Speed3 is left as it was rather
            // than forced either way.
            if (Exists("AutoConfig3"))
            {
                if (GetBool("AutoConfig3"))
                {
                    Enable(false, "Speed3");
                }
                else
                {
                    Enable(true, "Speed3");
                }
            }

            if (Exists("AutoConfig4"))
            {
                if (GetBool("AutoConfig4"))
                {
                    Enable(false, "Speed4");
                }
                else
                {
                    Enable(true, "Speed4");
                }
            }

        }

        private void HK_53B9A87A444E4B3F3AF7845C8F852953717F9584__OnSave()
		{
            // MaxSpeed1 is flagged as changed on every save, whether or not the user edited it;
            // the next three hooks do the same for ports 2 to 4.
            SetChanged(true, "MaxSpeed1");
        }

        private void HK_D782F9FF440E59D718882408A151DCE8A6BC1EBF__OnSave()
		{
            SetChanged(true, "MaxSpeed2");
		}

        private void HK_BE532FD104745CE5E4DB88CC35494148DF58DFA0__OnSave()
        {
            SetChanged(true, "MaxSpeed3");
        }

        private void HK_390E5B44DB9D997388FB9E4E420C496CF6039846__OnSave()
        {
            SetChanged(true, "MaxSpeed4");
        }

        private void HK_6FCE2D7CBD063D574627440C6C9EBEEC85982AAB__OnSave()
		{
            List<string> ips = new List<string>();
            bool breakconf = false;
            int i = 1;
            while (i <= 2)
            {
                string ipA = Get("../MGMT_PORTS_CA/IP" + i);
                string ipB = Get("../MGMT_PORTS_CB/IP" + i);

                foreach (string ip in ips)
                {
                    if (ip != "0.0.0.0" && (ip == ipA || ip == ipB))
                    {
                        breakconf = true;
                        break;
                    }
                }

                if (ipA != "0.0.0.0" && ipA == ipB)
                {
                    breakconf = true;
                }

                // Once breakconf is set, nothing more is recorded, but the loop still runs to its
                // limit; the outcome is already fixed at that point.
                if (!breakconf)
                {
                    ips.Add(ipA);
                    ips.Add(ipB);
                }
                i++;
            }

            if (breakconf)
            {
                ShowDialog("MessageBox", tr("Duplicate IP-Adresses are not allowed."), tr("Warning"), "OK", "Warning");
                // Aborting SAVE after the dialog stops the save, so the user must correct the
                // addresses before saving again.
                Abort("SAVE");
            }
		}

        private void HK_76113814529EC19A4B0EA4166339907AC60936A6__OnSave()
        {
            List<string> ips = new List<string>();
            bool breakconf = false;
            int i = 1;
            while (i <= 4)
            {
                string ipA = Get("../ISCSI_PORTS_CA/IP" + i);
                string ipB = Get("../ISCSI_PORTS_CB/IP" + i);
                // If either side of a pair is null or empty, that index is skipped entirely: its
                // addresses are neither compared nor recorded.
                if (!String.IsNullOrEmpty(ipA) && !String.IsNullOrEmpty(ipB))
                {
                    foreach (string ip in ips)
                    {
                        if (ip != "0.0.0.0" && (ip == ipA || ip == ipB))
                        {
                            breakconf = true;
                            break;
                        }
                    }

                    if (ipA != "0.0.0.0" && ipA == ipB)
                    {
                        breakconf = true;
                    }

                    if (!breakconf)
                    {
                        ips.Add(ipA);
                        ips.Add(ipB);
                    }
                }
                i++;
            }

            if (breakconf)
            {
                ShowDialog("MessageBox", tr("Duplicate IP-Adresses are not allowed."), tr("Warning"), "OK", "Warning");
                Abort("SAVE");
            }
        }

        /// <summary>
        /// Only the two CA management addresses are compared here, with no CB side involved.
        /// </summary>
        private void HK_B5E44A9E76B77AAD40E8DA66BB48ACD6B5CDB6F7__OnSave()
        {
            List<string> ips = new List<string>();
            bool breakconf = false;
            int i = 1;
            while (i <= 2)
            {
                string ipA = Get("../MGMT_PORTS_CA/IP" + i);

                foreach (string ip in ips)
                {
                    if (ip != "0.0.0.0" && (ip == ipA))
                    {
                        breakconf = true;
                        break;
                    }
                }
                if (!breakconf)
                {
                    ips.Add(ipA);
                }
                i++;
            }

            if (breakconf)
            {
                ShowDialog("MessageBox", tr("Duplicate IP-Adresses are not allowed."), tr("Warning"), "OK", "Warning");
                Abort("SAVE");
            }
        }

        private void HK_12C187AFBEF3425BE9134083440C87FC2C10CC6E__OnSave()
        {
            List<string> ips = new List<string>();
            bool breakconf = false;
            int i = 1;
            while (i <= 4)
            {
                // This checks only the four CA storage-network addresses against each other. Empty
                // slots are not counted as duplicates.
                string ipA = Get("../ISCSI_PORTS_CA/IP" + i);

                foreach (string ip in ips)
                {
                    // The empty check sits inside the inner test, so an empty CA slot is never
                    // flagged, but it is still added to ips.
                    if (!String.IsNullOrEmpty(ipA) && ip != "0.0.0.0" && (ip == ipA))
                    {
                        breakconf = true;
                        break;
                    }
                }
                if (!breakconf)
                {
                    ips.Add(ipA);
                }
                i++;
            }

            if (breakconf)
            {
                ShowDialog("MessageBox", tr("Duplicate IP-Adresses are not allowed."), tr("Warning"), "OK", "Warning");
                Abort("SAVE");
            }
        }

        private void HK_56803F0D76296E2AE669C4A47943F9722DEABC1C__OnSave()
		{
            bool breakconf = false;
            string ipA = Get("../MGMT_PORTS_CA/IP1");
            string ipB = Get("../MGMT_PORTS_CB/IP1");

            if (ipA != "0.0.0.0" && ipB != "0.0.0.0")
            {
                breakconf = (ipA == ipB);
            }

            if (breakconf)
            {
                ShowDialog("MessageBox", tr("Duplicate IP-Adresses are not allowed."), tr("Warning"), "OK", "Warning");
                Abort("SAVE");
            }
        }

        private void HK_32E6D8C59CF39A65F85CB63D2D9E9007EFAF5088__OnValuesSaved()
		{
            // Runs after the values are saved, so SEL_DEVICES is refreshed against the just-stored
            // configuration.
            Reload("SEL_DEVICES");
        }

        private void HK_298F4F6852E7C80D14D4C125947CEEDC2AADD0A2__OnValuesReceivedDone()
        {
            // A preferred mode of 0 disables VRM_ACTION, and any other parsed value enables it.
            int prefRecMode = ConvertToInt32(Get("REC_PREF_MODE"));
            if (prefRecMode == 0)
            {
                Enable(false, "VRM_ACTION");
            }
            else
            {
                Enable(true, "VRM_ACTION");
            }
        }

        private void HK_A44057990C13690BC6A09E86BA3715CABC2FAD4F__OnSave()
        {
            // An empty pool name aborts the save with a warning; any non-empty text passes this
            // check.
            if (Get("POOL_NAME").Length == 0)
            {
                ShowDialog("MessageBox", tr("Pool name is missing."), tr("Warning"), "OK", "Warning");
                Abort("SAVE");
            }
        }

        private void HK_1E017E96402A5099EE8C3CA4ED92120F281788B9__OnGuiAction()
        {
            // The pool id system value is appended to the fixed command prefix, and the result is
            // sent together with the current system config id.
            SendVal(1, "rcpp:D01E0431n" + GetSysVal("$pool_id"), GetSysVal("$curr_system_config_id"));
        }

        #endregion
        // end Hook Entry Points
    }
}

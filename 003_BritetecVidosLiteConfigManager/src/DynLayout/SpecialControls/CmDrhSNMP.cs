/*
 * Handles the SNMP trap settings for DivarAN3k5kDevice devices through CGI calls. InitGUI reads
 * each device's values into a per-device set of traps, each keyed as server + "P" + port. It
 * merges those sets into one value map that drives the trap rows and shows a warning on a trap
 * that not all devices report. OnValueChanged and AddTrap edit the shared TrapKeys list and
 * rebuild the map. SaveValues then sends each device a removeConfig request followed by one
 * addConfig request carrying the SNMP fields and the trap list.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	public class CmDrhSNMP : CmCgiDrh
	{
        #region Lokale Klassen

        /// <summary>
        /// Control IDs, or suffixes of IDs, that OnValueChanged and InitGUI match against the last
        /// dotted part of a control target or a registered key.
        /// </summary>
        public class CIDs
        {
            public const string Warning = "Warning";
            public const string TrapServer = "TrapServer";
            public const string TrapPort = "TrapPort";
            public const string Delete = "Delete";
            public const string AddTrap = "AddTrap";
            public const string AddTrapDialog = "AddTrapDialog";
            public const string AddTrapServer = "AddTrapServer";
            public const string AddTrapPort = "AddTrapPort";
            public const string AddOK = "AddOK";
            public const string AddCancel = "AddCancel";
        }

        /// <summary>
        /// TrapKeys holds the merged trap keys across all devices, and the add and delete actions
        /// rebuild the value map from it. Clear empties it together with the per-device
        /// collections.
        /// </summary>
        private class DeviceValueCollection : RcppTools.DeviceValueCollectionBase<ValueCollection>
        {
            public List<string> TrapKeys = new List<string>();

            public override void Clear()
            {
                base.Clear();
                TrapKeys.Clear();
            }

        }

        private class ValueCollection : RcppTools.ValueCollectionBase
        {
            #region public properties

            public HashSet<string> Traps { get; set; } = new HashSet<string>();

            #endregion
        }

        #endregion

        #region public method

        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);
            if(key == CIDs.AddTrapDialog)
            {
                m_addTrapDialog = iDynControl as DynDialog;
                // Removing the handler before adding it keeps a dialog that is registered twice
                // from running AddDialogShown twice.
                m_addTrapDialog.DControl.Shown -= AddDialogShown;
                m_addTrapDialog.DControl.Shown += AddDialogShown;
            }
        }

        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);
            // The handler is detached only when the dialog being deregistered is the instance that
            // was registered.
            if(key == CIDs.AddTrapDialog && m_addTrapDialog == iDynControl as DynDialog)
            {
                m_addTrapDialog.DControl.Shown -= AddDialogShown;
                m_addTrapDialog = null;
            }
        }

        protected override void OnValueChanged(IDynControl iDynControl)
		{
			iDynControl.IsValueChanged = false;
			string target = ControlManagerTools.GetTarget(iDynControl.Info.ID);
            string control = target;
			int last = target.LastIndexOf(".");
			if(last >= 0)
			{
                control = target.Substring(last + 1);
			}

			switch(control)
			{
				case CIDs.Delete:
					{
						var key = target.Substring(0, last);
						var result = TopMostMessageBox.Show(string.Format(tr("Do you want to remove trap '{0}'?"), key.Replace("P", ":")), tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
						if(result == DialogResult.Yes)
						{
							m_deviceValueCollection.TrapKeys.Remove(key);
							var valueMapCreator = new ValueMapCreator();
							foreach(var key2 in m_deviceValueCollection.TrapKeys)
							{
								valueMapCreator.Add(key2);
							}
							// The value map is rebuilt from the remaining keys, which removes the
							// deleted trap's row.
							SetValmapControls(valueMapCreator.Create());
							SetValueChanged();
						}
					}
					break;

				case CIDs.AddTrap:
					AddTrap();
					break;

				case CIDs.AddTrapServer:
					CheckAddDialogOkButton(iDynControl);
					break;

				case CIDs.AddTrapPort:
					break;

				case CIDs.AddOK:
					break;

				case CIDs.AddCancel:
					break;

				default:
					// Any other control is an SNMP field. Its new value is recorded under index 0
					// in ChangedControls.
					m_deviceValueCollection.ChangedControls.Add(0, control, iDynControl.ValueString);
					SetValueChanged();
					break;
			}
		}

		public static IDynControl CreateDynControl(Attributes a)
		{
			return new CmDrhSNMP();
		}

		public static IDynControl CreateDynControlParams()
		{
			return new CmDrhSNMP();
		}

		/// <summary>
		/// Creates one shared ClassInfo on the first call and returns it afterwards. Desktop and
		/// web creation both use CreateDynControl.
		/// </summary>
		public static ClassInfo GetClassInfo()
		{
			if(m_classInfo == null)
			{
				m_classInfo = new ClassInfo();
				m_classInfo.SetName("CmDrhSNMP");
				m_classInfo.createControl = CreateDynControl;
				m_classInfo.createWebControl = CreateDynControl;
			}
			return m_classInfo;
		}

		public override void SaveValues()
		{
			BeginSave();

			StringBuilder cgiCmd = new StringBuilder();
			foreach(IDevice d in m_devices)
			{
				if(d.GetType() == typeof(DivarAN3k5kDevice))
				{
					DivarAN3k5kDevice dev = (DivarAN3k5kDevice)d;

					var values = dev.GetValues(m_cgiParams.Action);
					if(values != null && values.Values.Count > 0)
					{
						var deviceValues = m_deviceValueCollection.GetValueCollection(d);
						cgiCmd.Clear();
						cgiCmd.Append(string.Format("{0}?action={1}",  m_cgiParams.CgiFile, "addConfig"));
						List<string> serverList = new List<string>();
						List<string> portList = new List<string>();
						
						foreach(var controlPair in m_registeredControlsByKey)
						{
							if(controlPair.Key.StartsWith("SNMP"))
							{
								IDynControl iDynControl = GetSlave(controlPair.Key);
								// If the control holds differing values across devices, each
								// device keeps its own loaded value. Otherwise the control's
								// common value is sent to all of them.
								if(iDynControl.MultipleValue)
								{
									cgiCmd.Append(string.Format("&{0}={1}", controlPair.Key, Uri.EscapeDataString(values.GetValue(controlPair.Key) ?? "")));
								}
								else
								{
									cgiCmd.Append(string.Format("&{0}={1}", controlPair.Key, Uri.EscapeDataString(iDynControl.ValueString ?? "")));
								}
							}
							else if(controlPair.Key.EndsWith(CIDs.Warning))
							{
								// A visible warning means the trap is missing on some devices, so
								// it is written only to devices whose Traps set holds it. A hidden
								// warning writes the trap to every device.
								if(GetSlave(controlPair.Key).Visible)
								{
									if(deviceValues.Traps.Contains(controlPair.Key.Substring(0, controlPair.Key.LastIndexOf("."))))
									{
										serverList.Add(GetTrapServer(controlPair.Key));
										portList.Add(GetTrapPort(controlPair.Key));
									}
								}
								else
								{
									serverList.Add(GetTrapServer(controlPair.Key));
									portList.Add(GetTrapPort(controlPair.Key));
								}
							}
						}
						// The first entry goes to the plain field and later entries go to the Ex
						// array from index 0. For example, ports 162, 163 and 164 give
						// TrapPort=162, TrapPortEx[0]=163 and TrapPortEx[1]=164, which mirrors the
						// "F" and index keys used in InitGUI.
						int i = -1;
						foreach(string p in portList)
						{
							if(i >= 0)
							{
								cgiCmd.Append(string.Format("&SNMP.TrapPortEx[{0}]={1}", i, p));
							}
							else
							{
								cgiCmd.Append(string.Format("&SNMP.TrapPort={0}", p));
							}
							i++;
						}
						i = -1;
						foreach(string s in serverList)
						{
							if(i >= 0)
							{
								cgiCmd.Append(string.Format("&SNMP.TrapServerEx[{0}]={1}", i, s));
							}
							else
							{
								cgiCmd.Append(string.Format("&SNMP.TrapServer={0}", s));
							}
							i++;
						}

						++m_requestCount;
						// The existing trap entries are removed first, so traps left out of the
						// new list disappear from the device. Each write is counted in
						// m_requestCount before it is sent.
						string removeConfigURI = "configManager.cgi?action=removeConfig&name=SNMP.TrapServerEx&name=SNMP.TrapServer";
						dev.WriteDeviceValue(removeConfigURI, GetValueOptions(removeConfigURI));
						++m_requestCount;
						dev.WriteDeviceValue(cgiCmd.ToString(), GetValueOptions(cgiCmd.ToString()));
					}
				}
			}

			EndSave();
		}

        protected override void OnValuesLoaded()
        {
            // While frozen, loaded values do not rebuild the controls.
            if (State == ControlState.Freeze)
			{
                return;
			}
            InitGUI();
        }

        public override void Reset()
		{
			// The local trap buffers are cleared before the base reset.
			m_deviceValueCollection.Clear();
            base.Reset();
		}
        #endregion

        #region private / ptotected methods

        private readonly DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();

		/// <summary>
		/// Translates text in the "CmDrhSNMP" context.
		/// </summary>
		private static string tr(string text)
		{
			return Translator.Translate("CmDrhSNMP", text);
		}

		public CmDrhSNMP()
		{
			m_control = new object();
		}

		protected override void InitGUI()
		{
			SuspendLayout();

            int deviceCount = 0;

			//
			// LokalePuffer befüllen
			foreach(IDevice d in m_devices)
			{
				if(d.GetType() == typeof(DivarAN3k5kDevice))
				{
					ValueCollection deviceValues = m_deviceValueCollection.CreateAddValueCollection(d);
					DivarAN3k5kDevice.CgiValues values = ((DivarAN3k5kDevice)d).GetValues(m_cgiParams.Action);
					if(values != null && values.Values.Count > 0)
					{
                        ++deviceCount;
						Dictionary<string, string> portIndexList = new Dictionary<string, string>();
						Dictionary<string, string> serverIndexList = new Dictionary<string, string>();
						foreach(var p in values.Values)
						{
							// The Ex prefixes are tested first because "SNMP.TrapPortEx..." also
							// starts with "SNMP.TrapPort". The plain fields are stored under index
							// "F".
							if(p.Key.StartsWith("SNMP.TrapPortEx"))
							{
								string index = GetIndex(p.Key);
								if(string.IsNullOrEmpty(index) == false)
								{
									portIndexList.Add(index, p.Value);
								}
							}
							else if(p.Key.StartsWith("SNMP.TrapPort"))
							{
								portIndexList.Add("F", p.Value);
							}
							else if(p.Key.StartsWith("SNMP.TrapServerEx"))
							{
								string index = GetIndex(p.Key);
								if(string.IsNullOrEmpty(index) == false)
								{
									serverIndexList.Add(index, p.Value);
								}
							}
							else if(p.Key.StartsWith("SNMP.TrapServer"))
							{
								serverIndexList.Add("F", p.Value);
							}
						}

						string port = null;
						foreach(var s in serverIndexList)
						{
							// A server and a port pair up only when they share an index and both
							// are non-empty.
							if(s.Value.Length > 0 && portIndexList.TryGetValue(s.Key, out port) && port.Length > 0)
							{
								deviceValues.Traps.Add(s.Value + "P" + port);
							}
						}
					}
				}
			}

			//
			// ValMap Inhalte aufbauen
			var valueMapCreator = new ValueMapCreator();
			foreach(var d in m_devices)
			{
				if(d.GetType() == typeof(DivarAN3k5kDevice))
				{
					var deviceValues = m_deviceValueCollection.GetValueCollection(d);
					foreach(var key in deviceValues.Traps)
					{
						valueMapCreator.Add(key);
					}
				}
			}
			SetValmapControls(valueMapCreator.Create());
			// The merged keys become TrapKeys, which the add and delete actions later edit.
			m_deviceValueCollection.TrapKeys = valueMapCreator.GetKeys(0);

            foreach (var rc in m_registeredControlsByKey)
            {
                if (rc.Key.EndsWith(CIDs.TrapServer) || rc.Key.EndsWith(CIDs.TrapPort))
				{
					// The server and port controls are cleared before being refilled from their
					// keys below.
					rc.Value.Reset();
				}
            }

			foreach(var it in valueMapCreator.Items)
			{
				// The text before "=" in the item key is taken as the trap key. Its warning is
				// shown when the item's count differs from the number of devices that delivered
				// values.
				if(it.Value != deviceCount)
				{
					IDynControl iDynControl = GetSlave(it.Key.Substring(0, it.Key.IndexOf("=")) + "." + CIDs.Warning);
					iDynControl.Visible = true;
				}
			}

			//
			// LokalenPuffer nochmal bearbeiten, dieses mal alle Values seten
			foreach(IDevice d in m_devices)
			{
				if(d.GetType() == typeof(DivarAN3k5kDevice))
				{
					DivarAN3k5kDevice.CgiValues values = ((DivarAN3k5kDevice)d).GetValues(m_cgiParams.Action);
					if(values != null && values.Values.Count > 0)
					{
						ValueCollection deviceValues = m_deviceValueCollection.GetValueCollection(d);
                        foreach (var rc in m_registeredControlsByKey)
						{
							if(rc.Key.StartsWith("SNMP"))
							{
								// Each device that has values adds its own value to every SNMP
								// control.
								rc.Value.AddValue("", values.GetValue(rc.Key));
							}
						}
					}
				}
			}

			foreach(var rc in m_registeredControlsByKey)
			{
				if(rc.Key.EndsWith(CIDs.TrapServer))
				{
					rc.Value.ValueString = GetTrapServer(rc.Key);
				}
				else if(rc.Key.EndsWith(CIDs.TrapPort))
				{
					rc.Value.ValueString = GetTrapPort(rc.Key);
				}
			}

			ResumeLayout();
		}

		/// <summary>
		/// Returns the text between the first "[" and the first "]", such as "2" from
		/// "SNMP.TrapPortEx[2]". It returns "" when the brackets are missing or out of order.
		/// </summary>
		private string GetIndex(string key)
		{
			int start = key.IndexOf("[");
			int end = key.IndexOf("]");
			if(start >= 0 && end > start)
			{
				return key.Substring(start + 1, end - start - 1);
			}
			return "";
		}

		private string GetTrapServer(string cid)
		{
			var p = cid.IndexOf("P");
			if(p < 0)
			{
				return "";
			}
			return cid.Substring(0, p);
		}

		private string GetTrapPort(string cid)
		{
			int p1 = cid.IndexOf("P");
			if(p1 < 0)
			{
				return "";
			}
			int p2 = cid.LastIndexOf(".");
			if(p2 < 0)
			{
				return "";
			}
			return cid.Substring(p1 + 1, p2 - p1 - 1);
		}

		/// <summary>
		/// Applies the value map to every "valuemap" attribute registered under the
		/// "ValmapControls" key. That map decides which trap rows exist.
		/// </summary>
		protected void SetValmapControls(string valueMap)
		{
			List<AttributeInfo> attribute = null;
			if(m_registredAttibutesByKey.TryGetValue("ValmapControls", out attribute))
			{
				foreach(var attr in attribute)
				{
					if(attr.AttributeName == "valuemap")
					{
						attr.TargetIDynControl.SetAttribute(attr.AttributeName, valueMap);
					}
				}
			}
		}

		private void AddTrap()
		{
            if (m_addTrapDialog == null)
            {
                return;
            }
			var result = m_addTrapDialog.Show();

			// Only an OK result adds a trap.
			if(result != DialogResult.OK)
			{
				//cancel
				return;
			}
			else
			{
				string server = GetSlave(CIDs.AddTrapServer).ValueString;
				string port = GetSlave(CIDs.AddTrapPort).ValueString;
				string key = server + "P" + port;
				// A server and port that are already listed are rejected with a message and
				// nothing changes.
				if(m_deviceValueCollection.TrapKeys.Contains(key))
				{
					TopMostMessageBox.Show(tr("Trap already exists!"), tr("Add trap failed"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else
				{
					m_deviceValueCollection.TrapKeys.Add(key);
					var valueMapCreator = new ValueMapCreator();
					foreach(var key2 in m_deviceValueCollection.TrapKeys)
					{
						valueMapCreator.Add(key2);
					}
					// The rows are rebuilt before the new row's server and port controls are
					// looked up by the new key.
					SetValmapControls(valueMapCreator.Create());

					GetSlave(key + "." + CIDs.TrapServer).ValueString = server;
					GetSlave(key + "." + CIDs.TrapPort).ValueString = port;
					SetValueChanged();
				}
			}
		}

        /// <summary>
        /// Each time the dialog opens, its fields are cleared and the port is set to 162, the
        /// standard SNMP trap port. The OK state is then checked against the empty server field.
        /// </summary>
        private void AddDialogShown(object sender, EventArgs e)
		{
			IDynControl slaveServer = GetSlave(CIDs.AddTrapServer);
			IDynControl slavePort = GetSlave(CIDs.AddTrapPort);
			slaveServer.Reset();
			slavePort.Reset();
			slaveServer.ValueString = "";
			slavePort.ValueString = "162";
			CheckAddDialogOkButton(slaveServer);
		}

		private void CheckAddDialogOkButton(IDynControl iDynControl)
		{
			var slaveDialogButton = GetSlave(CIDs.AddOK);
			// OK stays disabled while the given control, the server field, holds invalid data.
			slaveDialogButton.AlwaysDisabled = iDynControl.IsValidData() == false;
		}

        #endregion

        #region private variables

        private static ClassInfo m_classInfo;
        private DynDialog m_addTrapDialog = null;
        #endregion
    }
}

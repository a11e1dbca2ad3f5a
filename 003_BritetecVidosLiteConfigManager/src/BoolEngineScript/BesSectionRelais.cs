/*
 * Converts between the relay controls of a device's configuration page and the "relais" section of
 * its script. Load reads one control key from the section that dbes finds for the device, and
 * returns default values when the device has no such section. Save walks every control and
 * rewrites the section. Idle and High keys edit the OperationMode keyword of each relay,
 * RelayFollows and OutputFollows keys add Relay assignments or if-statements, and RelaisSelect can
 * replace the whole section with a template. After the loop, Save reorders each OperationMode's
 * params so that Idle is no longer first. The helpers all read and change the Objects list that
 * BesSection provides.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.BoolEngineScript
{
	internal class BesSectionRelais : BesSection
	{
		/// <summary>
		/// The name "relais" is the same string Load passes to GetSection, so a section built here
		/// is the one Load finds later.
		/// </summary>
		public BesSectionRelais(int version) : base(version)
		{
			m_name = "relais";
		}

		/// <summary>
		/// Returns the control value for one key, or null for any key not listed below. When no
		/// relais section exists, each key family gets its default: "open" for Idle, "0" for High
		/// and RelayFollows, and "Off" for OutputFollows.
		/// </summary>
		public static string Load(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device, DynLayout.IDynControl iDynControl, string key, DynLayout.DynBoolEngineScript dbes)
		{
			BesSectionRelais besSection = dbes.GetSection(device, "relais") as BesSectionRelais;
			// A missing section is not an error, because the defaults below stand in for every
			// lookup.
			bool BesIsMissing = (besSection == null);
			string val = null;
			switch (key)
			{
				case "relais.OperationMode[1].Idle":
				case "relais.OperationMode[2].Idle":
				case "relais.OperationMode[3].Idle":
				case "relais.OperationMode[4].Idle":
					if (device.Type != DeviceType.VS_RELAY) // Idle für VS_RELAY nicht verwenden, leaf relais hat vs.
						val = BesIsMissing ? "open" : besSection.GetOperationModeIdle(device, iDynControl, key);
					break;
				case "relais.OperationMode[1].High":
				case "relais.OperationMode[2].High":
				case "relais.OperationMode[3].High":
				case "relais.OperationMode[4].High":
					val = BesIsMissing ? "0" : besSection.GetOperationModeHigh(device, iDynControl, key);
					break;
				case "relais.$RelayFollows[1]":
				case "relais.$RelayFollows[2]":
				case "relais.$RelayFollows[3]":
				case "relais.$RelayFollows[4]":
					val = BesIsMissing ? "0" : besSection.GetRelayFollows(key);
					break;
				case "relais.$OutputFollows[1]":
					val = BesIsMissing ? "Off" : besSection.GetOutputFollows(key);
					break;
				case "relais.$OutputFollows[2]":
					val = BesIsMissing ? "Off" : besSection.GetOutputFollows(key);
					break;
			}
			return val;
		}

		#region Helper
		/// <summary>
		/// Turns the script's rule for relay n into a code from 1 to 7, where n is the index
		/// ParseIndex reads from the key. The first matching object wins. Assignments must match
		/// the whole value, while if-statements only need the expression to start with the trigger.
		/// Example: for n = 2, "Relay(2):=Motion(2)" gives "3", and "if(Input(2))then
		/// Relay(2):=true" gives "4". With no match the result stays "0".
		/// </summary>
		private string GetRelayFollows(string key)
		{
			int zAehler = ParseIndex(key);
			// The trigger's index in parentheses must equal the relay index, so
			// "Relay(2):=Motion(1)" does not match relay 2.
			string sIndexBrackets = "(" + zAehler.ToString() + ")";
			string val = "0";
			foreach (BesObject besObject in Objects)
			{
				if (besObject.Type == BesObject.BesObjectType.Assignment) // Relay(x) := ...
				{
					// All comparisons are made on lower-cased text, so "RELAY(1)" and "Relay(1)"
					// are treated the same.
					if (besObject.Name.ToLower() == "relay" + sIndexBrackets)
					{
						BesAssignment besAssignment = besObject as BesAssignment;
						if (besAssignment != null)
						{
							if (besAssignment.Value.ToLower() == "connect") { val = "1"; break; }
							else if (besAssignment.Value.ToLower() == "videoalarm" + sIndexBrackets) { val = "2"; break; }
							else if (besAssignment.Value.ToLower() == "motion" + sIndexBrackets) { val = "3"; break; }
							else if (besAssignment.Value.ToLower() == "input" + sIndexBrackets) { val = "4"; break; }
							else if (besAssignment.Value.ToLower() == "remote" + sIndexBrackets) { val = "5"; break; }
							else if (besAssignment.Value.ToLower() == "nightmode") { val = "6"; break; }
							else if (besAssignment.Value.ToLower() == "manipulationalarm" + sIndexBrackets) { val = "7"; break; }
						}
					}
				}
				else if (besObject.Type == BesObject.BesObjectType.Statement) // if(...)then Relay(x)
				{
					if (besObject.Name.ToLower() == "if")
					{
						BesStatement besStatement = besObject as BesStatement;
						if (besStatement != null && besStatement.Statement.ToLower().StartsWith("relay" + sIndexBrackets))
						{
							// Every event only counts when the statement targets this relay.
							if (besStatement.Expression.ToLower() == "connect")
							{ if (besStatement.Statement.ToLower().StartsWith("relay" + sIndexBrackets)) { val = "1"; break; } }
							else if (besStatement.Expression.ToLower().StartsWith("videoalarm" + sIndexBrackets)) { val = "2"; break; }
							else if (besStatement.Expression.ToLower().StartsWith("motion" + sIndexBrackets)) { val = "3"; break; }
							else if (besStatement.Expression.ToLower().StartsWith("input" + sIndexBrackets)) { val = "4"; break; }
							else if (besStatement.Expression.ToLower().StartsWith("remote" + sIndexBrackets)) { val = "5"; break; }
							else if (besStatement.Expression.ToLower().StartsWith("nightmode")) { val = "6"; break; }
							else if (besStatement.Expression.ToLower().StartsWith("manipulationalarm" + sIndexBrackets)) { val = "7"; break; }
						}
					}
				}
			}
			return val;
		}

		/// <summary>
		/// Works like GetRelayFollows but returns the trigger name used by the OutputFollows
		/// control, such as "Input3". It stops at the first object whose value or expression
		/// GetOutputFollowsItem recognises. Objects it does not recognise are skipped, and the scan
		/// goes on.
		/// </summary>
		private string GetOutputFollows(string key)
		{
			int zAehler = ParseIndex(key);
			string sIndexBrackets = "(" + zAehler.ToString() + ")";
			string val = "Off";
			foreach (BesObject besObject in Objects)
			{
				if (besObject.Type == BesObject.BesObjectType.Assignment) // Relay(x) := ...
				{
					if (besObject.Name.ToLower() == "relay" + sIndexBrackets)
					{
						BesAssignment besAssignment = besObject as BesAssignment;
						if (besAssignment != null)
						{
							string zRetVal = GetOutputFollowsItem(besAssignment.Value);
							if (zRetVal.Length > 0) { val = zRetVal; break; }
						}
					}
				}
				else if (besObject.Type == BesObject.BesObjectType.Statement) // if(...)then Relay(x)
				{
					if (besObject.Name.ToLower() == "if")
					{
						BesStatement besStatement = besObject as BesStatement;
						if (besStatement != null)
						{
							// Unlike GetRelayFollows, this check is case-sensitive and matches
							// "Relay(n)" anywhere in the statement text.
							if (besStatement.Statement.Contains("Relay" + sIndexBrackets))
							{
								string zRetVal = GetOutputFollowsItem(besStatement.Expression);
								if (zRetVal.Length > 0) { val = zRetVal; break; }
							}
						}
					}
				}
			}
			return val;
		}

		/// <summary>
		/// Maps exact, case-sensitive source text to a control value, for example "Remote(2)" to
		/// "Remote2". Anything not listed returns the empty string, which the caller treats as no
		/// match.
		/// </summary>
		private string GetOutputFollowsItem(string val)
		{
			switch (val)
			{
				case "Connect": return "Connect";
				case "VideoAlarm(1)": return "VideoAlarm1";
				case "Motion(1)": return "Motion1";
				case "Input(1)": return "Input1";
				case "Input(2)": return "Input2";
				case "Input(3)": return "Input3";
				case "Input(4)": return "Input4";
				case "Remote(1)": return "Remote1";
				case "Remote(2)": return "Remote2";
				case "Remote(3)": return "Remote3";
				case "Remote(4)": return "Remote4";
				case "VirtualAlarm(1)": return "VirtualAlarm1";
				case "VirtualAlarm(2)": return "VirtualAlarm2";
				case "VirtualAlarm(3)": return "VirtualAlarm3";
				case "VirtualAlarm(4)": return "VirtualAlarm4";
				case "NightMode": return "NightMode";
				case "ManipulationAlarm(1)": return "ManipulationAlarm1";
				case "ManipulationAlarm(2)": return "ManipulationAlarm2";
				case "ManipulationAlarm(3)": return "ManipulationAlarm3";
				case "ManipulationAlarm(4)": return "ManipulationAlarm4";
			}
			return "";
		}

		/// <summary>
		/// An empty stored value counts as "open". For VS_RELAY the words become the numeric modes
		/// "1" and "0"; other values, and other device types, pass through unchanged.
		/// </summary>
		private string GetOperationModeIdle(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device, DynLayout.IDynControl iDynControl, string key)
		{
			string val = GetValue(key);
			if (val.Length == 0) val = "open";
			if (device.Type == DeviceType.VS_RELAY)
			{
				switch (val) // Legacy Relay: open > Mode 1, remote > Mode 0
				{
					case "open": val = "1"; break;
					case "remote": val = "0"; break;
				}
			}
			return val;
		}

		/// <summary>
		/// An empty stored value counts as "0", the same default Load uses when the section is
		/// missing.
		/// </summary>
		private string GetOperationModeHigh(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device, DynLayout.IDynControl iDynControl, string key)
		{
			string val = GetValue(key);
			if (val.Length == 0) val = "0";
			return val;
		}

		/// <summary>
		/// Removes relay n's OperationMode keyword and the assignment of its mode, so the other
		/// relays and the rules written earlier in the same save stay in the section.
		/// </summary>
		private void RemoveOperationMode(string key)
		{
			// GetKeyword picks the OperationMode keyword by the relay index taken from the key.
			BesKeyword besKeyword = GetKeyword("operationmode", ParseIndex(key));
			Objects.Remove(besKeyword);
			// The loop runs backwards so that RemoveAt does not shift the indexes still to be
			// visited. It removes every assignment whose value equals the keyword's instance name,
			// ignoring case. Example: with InstName "modeRel1", the assignment
			// "Relay(1):=modeRel1" is removed. An empty InstName removes no assignments.
			for (int i = Objects.Count - 1; i >= 0; i--)
			{
				if (Objects[i] is BesAssignment besAssignment && besKeyword.InstName.Length > 0 && besAssignment.Value.ToLower() == besKeyword.InstName.ToLower())
					Objects.RemoveAt(i);
			}
		}

		/// <summary>
		/// "0" is the default, so it is stored by dropping the param instead of writing it; any
		/// other value is written through SetValue.
		/// </summary>
		private void SetBesOperationModeHigh(string key, string val)
		{
			if (val == "0") { RemoveParam(key); }
			else { SetValue(key, val); }
		}

		/// <summary>
		/// Replaces this relais section in the device's BesManager. It reads the
		/// "relais.$RelaisSelect" control if there is one, and otherwise the control for the given
		/// key. Nothing changes when no manager or control is found, or when the control holds
		/// multiple values.
		/// </summary>
		private void SetBesRelaisSelect(IDevice device, string key, System.Collections.Concurrent.ConcurrentDictionary<string, DynLayout.IDynControl> controls, DynLayout.DynBoolEngineScript dbes)
		{
			BesManager besManager = dbes.BesManager[device];
			if (besManager == null) return;
			BesSection besSection = this;
			controls.TryGetValue("relais.$RelaisSelect", out DynLayout.IDynControl dynControl);
			if (dynControl == null) controls.TryGetValue(key, out dynControl);
			if (dynControl == null) return;
			if (dynControl.MultipleValue) return;
			// The section is removed before any template is parsed, so for any value other than
			// "1" the device is left without a relais section.
			if (besSection != null) besManager.Sections.Remove(besSection);
			if (dynControl.ValueString == "1") // BES template
			{
				string zBesCode;
				// The template gives relay 1 an OperationMode with Idle(open), links relay 1 to
				// that mode and to Motion(1), and marks both ends with comment lines.
				zBesCode = "//{{relais_start\r\n";
				zBesCode+= "OperationMode modeRel1:={Idle(open)};\r\n";
				zBesCode+= "Relay(1):=modeRel1;\r\n";
				zBesCode+= "Relay(1):=Motion(1);\r\n";
				zBesCode+= "//}}relais_end\r\n";
				int zAehler = 4;
				besManager.ParseSection(ref zBesCode, ref zAehler);
			}
		}

		/// <summary>
		/// Adds the source line for RelayFollows code "1" to "7" on relay n. If relay n's High is
		/// active (not "0"), it adds an if-statement instead of a plain assignment. Example: code
		/// "3", n = 2 and High "0" give "Relay(2):=Motion(2);". With High "1" the result is
		/// "if(Motion(2))then Relay(2):=true;".
		/// </summary>
		private void SetRelayFollows(string key, string val, System.Collections.Concurrent.ConcurrentDictionary<string, DynLayout.IDynControl> controls)
		{
			if (val == "0") { return; } // Standard

			// For "relais.$RelayFollows[2]" the split gives "$relayfollows[2]" as the second part
			// after lower-casing, and ParseIndex reads the relay index from it.
			string[] sKeys = key.Split('.');
			int zAehler = ParseIndex(sKeys[1].ToLower());
			string sInd = zAehler.ToString();

			// Falls das überschreiben von Relay war, OperationMode.High nicht zurücksetzen!
			#region OperationMode.High Value prüfen
			DynLayout.IDynControl dynControl = controls["relais.OperationMode[" + sInd + "].High"];
			if (dynControl == null) return;
			bool bOverwriteRelay = true; // neuen Ausgang erstellen ("Relay(x):=...")
			// When several devices are edited at once, the control's text does not show one High
			// value, so the decision uses the High param already present in this script.
			if (dynControl.MultipleValue)
			{
				if (GetKeyword("operationmode", zAehler).GetParam("high") is BesParam besParam && besParam.Values.Count == 1)
				{
					if (besParam.Values[0].ToString() != "0")
					{ // Relay wurde überschrieben >> nur if(<rel>)then Relay(x) setzen!
						bOverwriteRelay = false;
					}
				}
			}
			else
			{
				if (dynControl.ValueString != "0")
				{ // Relay wurde überschrieben >> nur if(<rel>)then Relay(x) setzen!
					bOverwriteRelay = false;
				}
			}
			#endregion

			string zBesCode = "";
			// relais.$RelayFollows[x] = 1..7
			switch (val)
			{
				case "1":
					if (bOverwriteRelay) zBesCode = "Relay(" + sInd + "):=Connect;";
					else zBesCode = "if(Connect)then Relay(" + sInd + "):=true;";
					break;
				case "2":
					if (bOverwriteRelay) zBesCode = "Relay(" + sInd + "):=VideoAlarm(" + sInd + ");";
					else zBesCode = "if(VideoAlarm(" + sInd + "))then Relay(" + sInd + "):=true;";
					break;
				case "3":
					if (bOverwriteRelay) zBesCode = "Relay(" + sInd + "):=Motion(" + sInd + ");";
					else zBesCode = "if(Motion(" + sInd + "))then Relay(" + sInd + "):=true;";
					break;
				case "4":
					if (bOverwriteRelay) zBesCode = "Relay(" + sInd + "):=Input(" + sInd + ");";
					else zBesCode = "if(Input(" + sInd + "))then Relay(" + sInd + "):=true;";
					break;
				case "5":
					if (bOverwriteRelay) zBesCode = "Relay(" + sInd + "):=Remote(" + sInd + ");";
					else zBesCode = "if(Remote(" + sInd + "))then Relay(" + sInd + "):=true;";
					break;
				case "6":
					if (bOverwriteRelay) zBesCode = "Relay(" + sInd + "):=NightMode;";
					else zBesCode = "if(NightMode)then Relay(" + sInd + "):=true;";
					break;
				case "7":
					if (bOverwriteRelay) zBesCode = "Relay(" + sInd + "):=ManipulationAlarm(" + sInd + ");";
					else zBesCode = "if(ManipulationAlarm(" + sInd + "))then Relay(" + sInd + "):=true;";
					break;
			}
			// Which parser runs depends on the same flag that chose the text's form, so assignment
			// text never reaches ParseIfStatement.
			int zAehler2 = 0;
			if (bOverwriteRelay)
				ParseAssignment(zBesCode, ref zAehler2);
			else
				ParseIfStatement(zBesCode, ref zAehler2);
		}

		/// <summary>
		/// Works like SetRelayFollows, but the trigger's index comes from the control value, not
		/// from the relay index. The High control comes from bes.GetSlave. Example: "Remote3" on
		/// relay 2 with High "0" gives "Relay(2):=Remote(3);". The "X" variants leave the
		/// parentheses empty, as in "Relay(1):=Input();".
		/// </summary>
		private void SetOutputFollows(string key, string val, Britetec.VidosLite.ConfigManager.DynLayout.DynBoolEngineScript bes)
		{
			if (val == "Off") { return; } // Standard

			string[] sKeys = key.Split('.');
			int zAehler = ParseIndex(sKeys[1].ToLower());
			string sInd = zAehler.ToString();

			// Falls das überschreiben von Relay war, OperationMode.High nicht zurücksetzen!
			#region OperationMode.High Value prüfen
			DynLayout.IDynControl dynControl = bes.GetSlave("relais.OperationMode[" + sInd + "].High");
			bool bOverwriteRelay = true; // neuen Ausgang erstellen ("Relay(x):=...")
			if (dynControl.MultipleValue)
			{
				if (GetKeyword("operationmode", zAehler).GetParam("high") is BesParam besParam && besParam.Values.Count == 1)
				{
					if (besParam.Values[0].ToString() != "0")
					{ // Relay wurde überschrieben >> nur if(<rel>)then Relay(x) setzen!
						bOverwriteRelay = false;
					}
				}
			}
			else
			{
				if (dynControl.ValueString != "0")
				{ // Relay wurde überschrieben >> nur if(<rel>)then Relay(x) setzen!
					bOverwriteRelay = false;
				}
			}
			#endregion

			string zBesCode = "";
			string sAddAlias = "";
			// relais.$OutputFollows[x] = Trigger
			switch (val)
			{
				case "Connect":
					if (bOverwriteRelay) zBesCode = "Relay(" + sInd + "):=Connect;";
					else zBesCode = "if(Connect)then Relay(" + sInd + "):=true;";
					break;
				case "VideoAlarm1":
				case "VideoAlarmX":
					// sAddAlias stays empty for "VideoAlarmX", which gives "VideoAlarm()".
					if (val == "VideoAlarm1") sAddAlias = "1";
					if (bOverwriteRelay) zBesCode = "Relay(" + sInd + "):=VideoAlarm" + "(" + sAddAlias + ");";
					else zBesCode = "if(VideoAlarm" + "(" + sAddAlias + "))then Relay(" + sInd + "):=true;";
					break;
				case "Motion1":
				case "MotionX":
					if (val == "Motion1") sAddAlias = "1";
					if (bOverwriteRelay) zBesCode = "Relay(" + sInd + "):=Motion" + "(" + sAddAlias + ");";
					else zBesCode = "if(Motion" + "(" + sAddAlias + "))then Relay(" + sInd + "):=true;";
					break;
				case "Input1":
				case "Input2":
				case "InputX":
					if (val == "Input1") sAddAlias = "1";
					if (val == "Input2") sAddAlias = "2";
					if (bOverwriteRelay) zBesCode = "Relay(" + sInd + "):=Input" + "(" + sAddAlias + ");";
					else zBesCode = "if(Input" + "(" + sAddAlias + "))then Relay(" + sInd + "):=true;";
					break;
				case "Remote1":
				case "Remote2":
				case "Remote3":
				case "Remote4":
				case "RemoteX":
					if (val == "Remote1") sAddAlias = "1";
					if (val == "Remote2") sAddAlias = "2";
					if (val == "Remote3") sAddAlias = "3";
					if (val == "Remote4") sAddAlias = "4";
					if (bOverwriteRelay) zBesCode = "Relay(" + sInd + "):=Remote" + "(" + sAddAlias + ");";
					else zBesCode = "if(Remote" + "(" + sAddAlias + "))then Relay(" + sInd + "):=true;";
					break;
				case "VirtualAlarm1":
				case "VirtualAlarm2":
				case "VirtualAlarm3":
				case "VirtualAlarm4":
				case "VirtualAlarmX":
					if (val == "VirtualAlarm1") sAddAlias = "1";
					if (val == "VirtualAlarm2") sAddAlias = "2";
					if (val == "VirtualAlarm3") sAddAlias = "3";
					if (val == "VirtualAlarm4") sAddAlias = "4";
					if (bOverwriteRelay) zBesCode = "Relay(" + sInd + "):=VirtualAlarm" + "(" + sAddAlias + ");";
					else zBesCode = "if(VirtualAlarm" + "(" + sAddAlias + "))then Relay(" + sInd + "):=true;";
					break;
				case "NightMode":
					if (bOverwriteRelay) zBesCode = "Relay(" + sInd + "):=NightMode;";
					else
					{
						// In this case sAddAlias is still empty, so the text built is
						// "if(NightMode)then Relay(n):=true;".
						string sIdx = string.IsNullOrEmpty(sAddAlias) ? "" : $"({sAddAlias})";
						zBesCode = $"if(NightMode{sIdx})then Relay({sInd}):=true;";
					}
					break;
				case "ManipulationAlarm1":
				case "ManipulationAlarm2":
				case "ManipulationAlarm3":
				case "ManipulationAlarm4":
				case "ManipulationAlarmX":
					if (val == "ManipulationAlarm1") sAddAlias = "1";
					if (val == "ManipulationAlarm2") sAddAlias = "2";
					if (val == "ManipulationAlarm3") sAddAlias = "3";
					if (val == "ManipulationAlarm4") sAddAlias = "4";
					if (bOverwriteRelay) zBesCode = "Relay(" + sInd + "):=ManipulationAlarm" + "(" + sAddAlias + ");";
					else zBesCode = "if(ManipulationAlarm" + "(" + sAddAlias + "))then Relay(" + sInd + "):=true;";
					break;
			}
			int zAehler2 = 0;
			if (bOverwriteRelay)
				ParseAssignment(zBesCode, ref zAehler2);
			else
				ParseIfStatement(zBesCode, ref zAehler2);
		}
		#endregion Helper

		/// <summary>
		/// Applies every control to the section in the order the dictionary enumerates them. For a
		/// control that holds multiple values, each case uses dbes.GetBackupValue instead of the
		/// control's text. Because RemoveOperationMode, SetValue and the parse calls all change
		/// Objects, the section's final contents depend on this order.
		/// </summary>
		public void Save(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device, System.Collections.Concurrent.ConcurrentDictionary<string, DynLayout.IDynControl> controls, DynLayout.DynBoolEngineScript dbes)
		{
			foreach (System.Collections.Generic.KeyValuePair<string, DynLayout.IDynControl> kvp in controls)
			{
				DynLayout.IDynControl dynControl = kvp.Value;
				// This line leaves controlId null for a null control, which the check below skips.
				string controlId = dynControl?.Info.ID;
				if (dynControl != null)
				{
					switch (kvp.Key)
					{
						case "relais.OperationMode[1].Idle":
						case "relais.OperationMode[2].Idle":
						case "relais.OperationMode[3].Idle":
						case "relais.OperationMode[4].Idle":
							// Leaf and virtual relays use "1" for open. Any other value removes this
							// relay's OperationMode and its Relay assignment, not the other entries.
							if (device.Type == DeviceType.VS_LEAF_RELAY || // VS_LEAF_RELAY verwendet OperationMode für Idle
								device.Type == DeviceType.VS_VIRTUAL_RELAY)
							{
								if (dynControl.MultipleValue)
									// multiple: retrieve value before manipulation, avoid to overwrite VisArch device runtime
									SetValue(kvp.Key, dbes.GetBackupValue(device, controlId));
								else
								{
									if (dynControl.ValueString == "1")
									{ // OperationMode Idle = open
										SetValue(kvp.Key, "open");
										int zAehler = 0;
										// This assignment names relay 1 for whichever Idle key is
										// being saved.
										string zBesCode = "Relay(1):=Motion(1);"; // after Mode Idle = open, standard Motion value is set
										ParseAssignment(zBesCode, ref zAehler);
									}
									else // Idle = remote
									{
										RemoveOperationMode(kvp.Key);  // delete open and add motion
									}
								}
							}
							else
							{
								if (dynControl.MultipleValue)
									// multiple: retrieve value before manipulation, avoid to overwrite VisArch device runtime
									SetValue(kvp.Key, dbes.GetBackupValue(device, controlId));
								else
								{
									// "0", "2" and "remote" all mean remote idle, and for these
									// this relay's OperationMode is removed.
									if (dynControl.ValueString == "0" ||
										dynControl.ValueString == "2" ||
										dynControl.ValueString == "remote")
									{ // remove OperationMode
										RemoveOperationMode(kvp.Key);
									}
									else
									{
										switch (device.Type)
										{
											case DeviceType.VS_RELAY:
												{ // OperationMode Idle = open for VS_RELAY
													SetValue(kvp.Key, "open");
													string zBesCode = "Relay(1):=Motion(1);"; // after Mode Idle = open, standard Motion value is set
													int zAehler = 0;
													ParseAssignment(zBesCode, ref zAehler);
												}
												break;
											case DeviceType.VS_correcnt:
												{ // handle special setting for VS_correcnt
													// For this device type the Idle value does not go to
													// SetValue; SetBesRelaisSelect may replace the whole
													// section.
													SetBesRelaisSelect(device, kvp.Key, controls, dbes);
												}
												break;
											default:
												// Other device types store the control text as
												// given, for example "open".
												SetValue(kvp.Key, dynControl.ValueString);
												break;
										}
									}
								}
							}
							break;
						case "relais.OperationMode[1].High":
						case "relais.OperationMode[2].High":
						case "relais.OperationMode[3].High":
						case "relais.OperationMode[4].High":
							// For "relais.OperationMode[2].High" with the value "0",
							// SetBesOperationModeHigh removes the High param instead of storing
							// "0".
							if (!dynControl.MultipleValue)
								SetBesOperationModeHigh(kvp.Key, dynControl.ValueString);
							else
								SetBesOperationModeHigh(kvp.Key, dbes.GetBackupValue(device, controlId));
							break;
						case "relais.$RelayFollows[1]":
						case "relais.$RelayFollows[2]":
						case "relais.$RelayFollows[3]":
						case "relais.$RelayFollows[4]":
							// SetRelayFollows gets the full controls dictionary so it can read the
							// matching High control.
							SetRelayFollows(kvp.Key, dynControl.MultipleValue ? dbes.GetBackupValue(device, controlId) : dynControl.ValueString, controls);
							break;
						case "relais.$OutputFollows[1]":
						case "relais.$OutputFollows[2]":
							SetOutputFollows(kvp.Key, dynControl.MultipleValue ? dbes.GetBackupValue(device, controlId) : dynControl.ValueString, dbes);
							break;
						case "relais.$RelaisSelect":
							SetBesRelaisSelect(device, kvp.Key, controls, dbes);
							break;
					}
				}
			}
			// This runs only after the loop, because params added during the loop can leave Idle
			// in front of High.
			ReSortOperationModeParams(device);  // resorting, since we can't enforce sorting on changed entries during foreach
		}

		/// <summary>
		/// Checks OperationMode keywords 1 to 4. When one has more than one param and the first is
		/// named "idle" (ignoring case), the whole list is reversed, so [Idle, High] becomes [High,
		/// Idle].
		/// </summary>
		private void ReSortOperationModeParams(IDevice device)
		{
			for (int i = 1; i < 5; i++)
			{
				BesKeyword besKeyword = GetKeyword("operationmode", i);
                if (besKeyword.Params.Count > 1 && ((BesParam)besKeyword.Params[0]).Name.ToLower() == "idle")
					besKeyword.Params.Reverse();
			}
		}
	}
}

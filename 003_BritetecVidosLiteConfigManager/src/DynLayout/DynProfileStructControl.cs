/*
 * Reads and writes one configuration struct on a device for a given profile number, laid out in a
 * dynamic form. SetAttribute builds the control ID from the "cmd" template and the "profile"
 * number, and parses "structinfo" into per-field byte layouts keyed by CID. SaveValues compares
 * each registered child control against its field in the cached byte buffer for each target,
 * patches the fields that changed and sends the whole buffer with the profile-data write opcode.
 * When that write completes, ValueWritten sends the buffer again with the write form of the cmd
 * opcode, then a scene action carrying the profile number. ValueWritten and RWError update the
 * save and receive status.
 */
using System;
using System.Collections.Generic;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public class DynProfileStructControl : DynStructControl
	{
		/// <summary>
		/// Shared by all instances; GetClassInfo creates it on first use.
		/// </summary>
		static ClassInfo					m_classInfo;
		/// <summary>
		/// Profile number; 0 means no profile, so the cmd string is used unchanged as the control
		/// ID.
		/// </summary>
		protected uint                      m_profile = 0;

		#region Class methods

		/// <summary>
		/// Gets the name of the class.
		/// </summary>
		/// <value>The name of the class.</value>
		public override ClassInfo ClassInfo
		{
			get 
			{
				return GetClassInfo();
			}
		}

		/// <summary> 
		/// factory method which is used for instance creation
		/// </summary>
		/// <param name="a">Attributes.</param>
		/// <returns></returns>
		public static IDynControl CreateDynControl(Attributes a) 
		{
			// The attributes are ignored here; the control is configured afterwards through
			// SetAttribute.
			return new DynProfileStructControl();
		}

		/// <summary>
		/// creates a class information object
		/// </summary>
		/// <returns></returns>
		public static ClassInfo GetClassInfo() 
		{
		  if (m_classInfo == null) 
		  {
			m_classInfo = new ClassInfo();
			m_classInfo.SetName("profilestructcontrol");
			// Desktop and web creation both point to the same factory.
			m_classInfo.createControl = new ClassInfo.CreateControlDelegate(
			  CreateDynControl);
			m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(
			  CreateDynControl);		
		  }
		  return m_classInfo;
		}

		#endregion

		/// <summary>
		/// Gets the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns></returns>
		override public object Get(string key)
		{
			if (key =="profile")
			{
				// Returned as a decimal string, the same form SetAttribute parses.
				return m_profile.ToString();
			}
			return base.Get (key);
		}

		/// <summary>
		/// Sets the parameters.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="val">The value.</param>
		public override void SetAttribute(string key, string val)
		{
			// Every key reaches the base here first; keys the switch does not handle reach the
			// base again through the default branch.
			base.SetAttribute(key, val);

			// RCPP cmd looks like this: RCPP:0A43CD01np0000ID0Q0
			// extract ID and Q:
			// the second part contains the profile id - which needs to be replaced with the real PID
			int pos		= val.LastIndexOf("p");
			string dpid = "";
			// The check pos > 5 skips a "p" in a lowercase "rcpp:" prefix (index 2 or 3), so a
			// command with no later "p" gets an empty dpid. For "RCPP:0A43CD01np0000ID0Q0", the
			// last "p" is at 14 and dpid is "0000ID0Q0".
			if (pos > 5)
			{
				// extract and store D and P value for later use with profile number
				dpid		= val.Substring(pos + 1);
			}

			switch (key)
			{
				case "cmd":
					Info.ID = val;
					m_cmd = val;
					// "cmd" and "profile" can arrive in either order; both branches build the same
					// ID once both are known.
					if (m_profile > 0)
					{
						// Substring(5, 4) takes the four hex digits after the five-character
						// prefix. With profile 3 and the example above, the ID is
						// "rcpp:0A420C30n0p0000" + "0003" + "0A43" + "0000ID0Q0" + "000000000000".
						Info.ID = "rcpp:0A420C30n0p0000" + m_profile.ToString("X4") + val.Substring(5, 4) + dpid + "000000000000";
					}
					break;

				case "profile":
					// If the text does not parse, TryParse leaves m_profile at 0, so no rebuild
					// happens and the previous ID stays.
					uint.TryParse(val, out m_profile);
					if (Info.ID != "" && m_profile > 0)
					{
						pos = m_cmd.LastIndexOf("p");
						dpid = pos > 5 ? m_cmd.Substring(pos + 1) : "";
						Info.ID = "rcpp:0A420C30n0p0000" + m_profile.ToString("X4") + m_cmd.Substring(5, 4) + dpid + "000000000000";
					}
					break;

				case "structinfo":
					m_structInfo = val;
					CreateStructInfoItems();
					break;

				default:
					base.SetAttribute(key, val);
					break;
			}
		}

		/// <summary>
		/// Creates the struct inf o items.
		/// </summary>
		private void CreateStructInfoItems()
		{
			// The format is sections split by ';', entries by ',' and key and value by ':', e.g.
			// "cid:a,dt:uint16,ibyte:0;cid:b,dt:uint8".
			string[] parts = m_structInfo.Split(";".ToCharArray());
			int nextByteIndex = 0;

			foreach (string section in parts)
			{
				string[] values = section.Split(",".ToCharArray());
				if (values == null || values.Length == 0)
				{
					continue;
				}

				StructInfo i = new StructInfo();
				foreach (string s in values)
				{
					string[] pair = s.Split(":".ToCharArray());
					if (pair == null || pair.Length == 0)
					{
						continue;
					}
					string infoType = pair[0];

					switch (infoType)
					{
						case "cid":
							i.CID = pair[1];
							break;
						case "dt":
							switch (pair[1])
							{
								case "bool":
									// Fixed-size types set Lbyte themselves. ascii, unicode and ip
									// need an explicit "lbyte" entry. A later "dt" entry
									// overwrites an earlier "lbyte" for fixed-size types.
									i.DataType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.Bool;
									i.Lbyte = 1;
									break;
								case "int8":
									i.DataType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.Int8;
									i.Lbyte = 1;
									break;
								case "uint8":
									i.DataType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.UInt8;
									i.Lbyte = 1;
									break;
								case "int16":
									i.DataType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.Int16;
									i.Lbyte = 2;
									break;
								case "uint16":
									i.DataType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.UInt16;
									i.Lbyte = 2;
									break;
								case "int32":
									i.DataType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.Int32;
									i.Lbyte = 4;
									break;
								case "uint32":
									i.DataType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.UInt32;
									i.Lbyte = 4;
									break;
								case "deg32":
									i.DataType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.Deg32;
									i.Lbyte = 4;
									break;
								case "uint64":
									i.DataType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.UInt64;
									i.Lbyte = 8;
									break;
								case "ascii":
									i.DataType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.Ascii;
									break;
								case "unicode":
									i.DataType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.Unicode;
									break;
								case "ip":
									i.DataType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.IpAddress;
									break;
								default:
									// "list..." types are parsed by KeyValueArrayParser. Any other
									// unknown type leaves DataType unset.
									if (pair[1].StartsWith ("list"))
									{
										i.Parser = new KeyValueArrayParser(pair[1]);
										i.DataType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.ListOfUInt8Values;
									}
									break;
							}
							break;
						case "ibyte":
							try
							{
								// Offsets are shifted by 8, so "ibyte:0" becomes 8 and counts as
								// an explicit position. A non-numeric value is ignored.
								i.Ibyte = System.Convert.ToInt32(pair[1]) + 8;
							}
							catch
							{
							}
							break;
						case "lbyte":
							try
							{
								i.Lbyte = System.Convert.ToInt32(pair[1]);
							}
							catch
							{}
							break;
						case "ibit":
							try
							{
								i.Ibit = System.Convert.ToInt32(pair[1]);
							}
							catch
							{}
							break;
						case "lbit":
							try
							{
								i.Lbit = System.Convert.ToInt32(pair[1]);
							}
							catch
							{}
							break;
						case "prev":
							try
							{
								// The referenced CID must belong to an earlier section, because
								// sections are added in order; a missing CID is only logged.
								i.Previous = m_structInfoByKey[pair[1]];
							}
							catch
							{
								CmLog.Log (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "DynStructControl: unkown tag "+pair[1]);
							}
							break;
					}
				}
				// A field with no positive ibyte is placed straight after the previous field in
				// the structinfo, using the running offset plus its length.
				if (i.Ibyte > 0)
				{
					// Example: field a with "ibyte:0" and uint16 gets Ibyte 8, and the running
					// offset becomes 10. Field b (uint8, no ibyte) then gets Ibyte 10. A first
					// field without ibyte starts at 0, not 8.
					nextByteIndex = i.Ibyte;
				}
				else
				{
					i.Ibyte = nextByteIndex;
				}
				nextByteIndex += i.Lbyte;

				// Keyed by CID; SaveValues finds fields by matching each control's target against
				// these keys.
				m_structInfoByKey.Add(i.CID, i);
			}
		}

		/// <summary>
		/// Save the values of the controls to the device.
		/// </summary>
		public override void SaveValues()
		{
			// BeginSave clears the per-control status; the error branch below re-adds messages for
			// that reason.
			BeginSave();

			bool error = false;
			lock (m_lock)
			{
				foreach (KeyValuePair<string, byte[]> d in m_valueByTarget)
				{
					IDevice device		= null;
					Camera  cam			= null;
					if (!GetDeviceAndCamera(d.Key, ref device, ref cam))
					{
						return;
					}

					byte[] value	= d.Value;
					if (value != null && value.Length > 0)
					{
						// Every registered control is checked against each target buffer. Only
						// controls whose target is a known field CID take part.
						foreach (KeyValuePair<string, IDynControl> p in m_registeredControlsByID)
						{
							// check if this control is really one of our target:
							string target			= ControlManagerTools.GetTarget(p.Key);
							if (string.IsNullOrEmpty (target))
							{
								continue;
							}
							IDynControl control		= p.Value;
							if (control != null && !control.AlwaysDisabled)
							{
								if (m_structInfoByKey.ContainsKey (target))
								{
									StructInfo structInfo	= m_structInfoByKey[target];
									string valueString		= "";
									// Offset 0 is passed because Ibyte already includes the +8
									// shift.
									if (GetValue (value, structInfo, 0, ref valueString))
									{
										string newValueString	= control.ValueString;
										// Only changed fields are patched. SetValue edits the
										// buffer in place through ref.
										if (valueString != newValueString)
										{
											if (!SetValue (ref value, structInfo, 0, newValueString))
											{
												error				= true;
												break;
											}
										}
										// reset 'changed' flag
										control.IsValueChanged	= false;
									}
								}
							}
						}
						
						// A failed SetValue stops both loops, so no further buffers are sent.
						if (error)
						{
							break;
						}
				
						List<IDevice> devices = new List<IDevice>();
						devices.Add (device);

						IoTarget it				= new IoTarget ();
						it.Devices				= devices;

						// Only video-input mode sends the buffer; in other modes the patched
						// buffer is not written.
						if (TargetMode == TargetMode.VideoInputs)
						{
							it.Cameras = new List<ISubDevice> { cam };
							ValueOptions vo2	= GetValueOptions();
							// The buffer travels in Tag, so ValueWritten can resend the same
							// bytes.
							vo2.Tag				= ConvertByteArrayToObject(value);
							// Each write that is sent increments m_requestCount, and each
							// completion increments m_savedCount in ValueWritten.
							m_requestCount++;
							cam.Device.WriteDeviceValue(OpCode.OPC_SCS_CURRENT_CONFIG_PROFILE_DATA_W, (ushort)cam.ID, (int)m_profile, vo2);
						}
                    }
				}
			}

			if (error)
			{
				// there has been a problem while sending package - set error status for each control again because we did 'BeginSave' earlier:
				foreach (KeyValuePair<string, IDynControl> c in m_registeredControlsByID)
				{
					c.Value.AddErrorMessage ("Error setting values");
				}
                ReadWriteError      = true;
			}

			EndSave();
		}

		/// <summary>
		/// Values the written.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="vo">The vo.</param>
		public override void ValueWritten(string id, ValueOptions vo)
		{
			uint opCode			= 0;
			ushort param		= 0;
			bool ok				= RcpPlusValue.ParseControlId (id, ref opCode, ref param);
			if (!ok)
			{
				return;
			}
			// Counted before the switch, so completions of the follow-up writes count too. An id
			// that cannot be parsed is neither counted nor checked.
			m_savedCount++;

			switch ((OpCode)opCode)
			{
				case OpCode.OPC_SCS_CURRENT_CONFIG_PROFILE_DATA_W:
					uint readOpCode = 0;
					ushort dummy	= 0;
					if (!RcpPlusValue.ParseControlId (m_cmd, ref readOpCode, ref dummy))
					{
						return;
					}
					// Turns the opcode taken from the cmd string into its write form, so the same
					// buffer can be written through it.
					readOpCode	= RcppDevice.ConvertOpCodeToWriteRUint(readOpCode);

					// resend profile write opcode:
					m_requestCount++;
					ValueOptions vo2 = GetValueOptions();
					// Order of calls: profile data write, then this write with the same Tag bytes,
					// then the scene action with the profile number. The request counter goes up
					// before each send.
					vo.Device.WriteDeviceValue((OpCode)readOpCode, param, vo.Tag, vo2);

					m_requestCount++;
					ValueOptions vo3 = GetValueOptions();
					vo.Device.WriteDeviceValue(OpCode.OPC_ACTION_SCENE_W, param, m_profile, vo3);
					break;

				// The follow-up writes need no further action beyond counting.
				case OpCode.OPC_ACTION_SCENE_W:
					break;

				case OpCode.OPC_SCS_SELECTED_PROFILE_W:
					break;
			}

			CheckSaveStatus();
		}

		/// <summary>
		/// RW Error.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="vo">The vo.</param>
		public override void RWError(string id, ValueOptions vo)
		{
			lock (m_lock)
			{
				foreach (KeyValuePair<string, IDynControl> c in m_registeredControlsByID)
				{
					IDynControl ctrl	= c.Value;
					if (ctrl != null)
					{
						// Every control gets the error, because the struct is written and read as
						// one unit.
						ctrl.AddErrorMessage (vo.ErrorMessage);
					}
				}
			}

			// Sends the failure to the receive or save status check, depending on the kind of
			// operation.
			if (vo.IsReadOperation)
			{
				CheckReceiveStatus();
			}
			else
			{
				CheckSaveStatus();
			}
		}


	}
}

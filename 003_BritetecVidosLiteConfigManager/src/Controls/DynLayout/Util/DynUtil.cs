/*
 * Static helpers for the dynamic layout. They match a configured control ID against an ID reported
 * by a device, show an expert-mode diagnostic dialog for a control, and decide which recording
 * streams can be enabled for a set of devices. They also find a layout text file by a device
 * signature pattern and build pipe-separated value maps and minval/maxval attribute text. The
 * methods share no state and work only on their arguments, so they can be called in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util
{
	public class DynUtil
	{
		/// <summary>
		/// The scheme prefix of idCon picks the comparison, and an idCon with none of the five
		/// prefixes never matches. For "rcpp:", the character just before the first "n" in idRet is
		/// replaced with "0" before comparing, so idRet "ab3nX" becomes "ab0nX". When there is no
		/// "n", or "n" is the first character, the strings are compared unchanged.
		/// </summary>
		public static bool EqualID(string idCon, string idRet)
		{
			if (idCon.StartsWith("rcpp:"))
			{
				int nIndex = idRet.IndexOf("n");
				if (nIndex <= 0)
				{
					return string.Equals(idCon, idRet);
				}
				return idCon.Equals(idRet.Substring(0, nIndex - 1) + "0" + idRet.Substring(nIndex));
			}
			if (idCon.StartsWith("bicom:"))
			{
				return idCon.Equals(idRet);
			}
			if (idCon.StartsWith("xpath:"))
			{
				if (idRet.StartsWith("xpath:"))
				{
					return idCon.Equals(idRet);
				}
				return SCUtil.GetXpath(idCon).Equals(idRet);
			}
			if (idCon.StartsWith("winreg:"))
			{
				return idCon.Equals(idRet);
			}
			return idCon.StartsWith("custom:") && idCon.Equals(idRet);
		}

		/// <summary>
		/// Formats the opcode as eight upper-case hex digits and compares them with the eight
		/// characters that follow the first five of idRet; opcode 0x1A gives "0000001A". IDs
		/// shorter than 15 characters are rejected first, which keeps Substring(5, 8) in range.
		/// </summary>
		public static bool EqualID(OpCode idCon, string idRet)
		{
			if (idRet.Length < 15)
			{
				return false;
			}
			return string.Format("{0:X8}", (uint)idCon).Equals(idRet.Substring(5, 8));
		}

		/// <summary>
		/// Does nothing outside expert mode or for a null control. Rows are collected as
		/// label/value pairs in display order and passed to ObjectInfoDialog in one list, with a
		/// pair carrying the PowderBlue colour string added ahead of each group of rows.
		/// </summary>
		public static void ShowControlInfo(IDynControl control)
		{
			if (!Settings.Settings.ExpertMode || control == null)
			{
				return;
			}
			ConfigXmlNode configXmlNode = null;
			// The XML node is read only when the control has a parent control, so a top-level
			// control shows no XML attribute rows.
			if (control.Info.IDynParentControl != null)
			{
				configXmlNode = control.Info.ConfigXmlNode;
			}
			ArrayList arrayList = new ArrayList();
			arrayList.Add(new StringPairObject("General", "System.Drawing.Color.PowderBlue"));
			arrayList.Add(new StringPairObject("Control:", control.ClassInfo.Name));
			arrayList.Add(new StringPairObject("ID:", ProtocolManagerTools.GetCurrentID(control)));
			arrayList.Add(new StringPairObject("CID:", control.Info.ControlID));
			arrayList.Add(new StringPairObject("Absolute CID:", control.Info.AbsoluteCID));
			if (configXmlNode != null)
			{
				arrayList.Add(new StringPairObject("XML Attributes", "System.Drawing.Color.PowderBlue"));
				foreach (KeyValuePair<string, string> attribute in configXmlNode.Attributes)
				{
					arrayList.Add(new StringPairObject(attribute.Key + ":", attribute.Value));
				}
			}
			arrayList.Add(new StringPairObject("Misc", "System.Drawing.Color.PowderBlue"));
			string fromXmlString = RcppOpCodeTranslator.GetFromXmlString(ProtocolManagerTools.GetCurrentID(control));
			if (!string.IsNullOrEmpty(fromXmlString))
			{
				arrayList.Add(new StringPairObject("RCP Command:", fromXmlString));
			}
			arrayList.Add(new StringPairObject("Value:", control.ValueString));
			arrayList.Add(new StringPairObject("State:", control.State.ToString()));
			arrayList.Add(new StringPairObject("Status:", control.Status.Category.ToString()));
			arrayList.Add(new StringPairObject("Visible:", control.Visible.ToString()));
			arrayList.Add(new StringPairObject("Enabled:", (!control.AlwaysDisabled).ToString()));
			arrayList.Add(new StringPairObject("Request count:", control.RequestCount.ToString()));
			if (control.CoverInfo != null)
			{
				arrayList.Add(new StringPairObject("Cover:", control.CoverInfo.CoverVisible.ToString()));
			}
			if (!string.IsNullOrEmpty(control.Info.Label))
			{
				arrayList.Add(new StringPairObject("Label:", control.Info.Label));
			}
			if (control.Info.CsSrc != null && control.Info.CsSrc.Count > 0)
			{
				arrayList.Add(new StringPairObject("C# Methods in XML", "System.Drawing.Color.PowderBlue"));
				foreach (KeyValuePair<Methods, ConfigXmlCsSrc> item in control.Info.CsSrc)
				{
					arrayList.Add(new StringPairObject("Method:", item.Value.MethodNameOrig));
				}
			}
			arrayList.Add(new StringPairObject("Control specific values", "System.Drawing.Color.PowderBlue"));
			// These tests use exact type equality, so a subclass of one of these controls gets
			// none of the control-specific rows.
			if (control.GetType() == typeof(DynTextBox))
			{
				arrayList.Add(new StringPairObject("TextBox MaxLength:", ((TextBox)((DynTextBox)control).Control).MaxLength.ToString()));
			}
			if (control.GetType() == typeof(DynComboBox))
			{
				arrayList.Add(new StringPairObject("ComboBox value map:", ((DynComboBox)control).GetValueMap()));
			}
			if (control.GetType() == typeof(DynSpinBox))
			{
				DynSpinBox dynSpinBox = (DynSpinBox)control;
				arrayList.Add(new StringPairObject("SpinBox Minimum:", dynSpinBox.Minimum.ToString()));
				arrayList.Add(new StringPairObject("SpinBox Maximum:", dynSpinBox.Maximum.ToString()));
			}
			if (control.GetType() == typeof(DynSlider))
			{
				arrayList.Add(new StringPairObject("Slider Minimum:", ((DynSlider)control).Minimum.ToString()));
				arrayList.Add(new StringPairObject("Slider Maximum:", ((DynSlider)control).Maximum.ToString()));
			}
			ObjectInfoDialog.ShowDialog(arrayList);
		}

		/// <summary>
		/// Copies the untyped list into a typed one and delegates to the other overload; the
		/// foreach casts each element to IDevice, so an element of another type throws
		/// InvalidCastException.
		/// </summary>
		public static void SetEnableStreams(ArrayList devices, ref bool enableStream1, ref bool enableStream2, ref int managementMode, int managedRecordingInstance)
		{
			List<IDevice> list = new List<IDevice>();
			foreach (IDevice device in devices)
			{
				list.Add(device);
			}
			SetEnableStreams(list, ref enableStream1, ref enableStream2, ref managementMode, managedRecordingInstance);
		}

		/// <summary>
		/// A null list leaves all three ref values untouched. Otherwise both streams start enabled
		/// and the mode starts at -2, and an empty list disables only stream 2. Devices without
		/// common capabilities are skipped, and the others update the flags in list order. A device
		/// with RCPP capabilities resets both flags from its recorder modes, so a later device can
		/// re-enable a stream that an earlier one disabled.
		/// </summary>
		public static void SetEnableStreams(IEnumerable<IDevice> devices, ref bool enableStream1, ref bool enableStream2, ref int managementMode, int managedRecordingInstance)
		{
			if (devices == null)
			{
				return;
			}
			enableStream1 = true;
			enableStream2 = true;
			managementMode = -2;
			if (devices.Count() == 0)
			{
				enableStream2 = false;
				return;
			}
			foreach (IDevice device in devices)
			{
				if (device == null || !device.Capabilities.TryGetCommon(out var capabilities))
				{
					continue;
				}
				if (device.Capabilities.TryGetRcpp(out var rcppCapabilities))
				{
					enableStream1 = rcppCapabilities.Recorder.SupportedRecorderMode(Recorder.RecorderModeEn.StandardRecording);
					enableStream2 = rcppCapabilities.Recorder.SupportedRecorderMode(Recorder.RecorderModeEn.DualRecording);
				}
				RcpPlusValue spanValue = device.GetDeviceValue(2614);
				RcpPlusValue managementValue = device.GetDeviceValue(2697);
				// If either device value is absent, stream 2 is disabled, the mode goes back to -2
				// and no further devices are examined.
				if (spanValue == null || managementValue == null)
				{
					enableStream2 = false;
					managementMode = -2;
					break;
				}
				int @byte = managementValue.GetByte(0);
				// The first device examined sets the mode to its byte, and any later device with a
				// different byte turns it into -1, which then stays. Bytes 3 then 3 give 3; bytes
				// 3 then 4 give -1.
				managementMode = ((managementMode != -2 && managementMode != @byte) ? (-1) : @byte);
				if (spanValue != null)
				{
					byte[] byteArray = spanValue.GetByteArray(2);
					if (byteArray == null || byteArray.Length == 0 || @byte == 2)
					{
						enableStream2 = false;
					}
				}
				// Instance 1 forces stream 1 on and stream 2 off only when the management byte is
				// 4. Instance 2 forces stream 2 on regardless, but the stream count check below
				// can still turn it off.
				if (managedRecordingInstance == 1)
				{
					if (@byte == 4)
					{
						enableStream1 = true;
						enableStream2 = false;
					}
				}
				else if (managedRecordingInstance == 2)
				{
					enableStream1 = false;
					enableStream2 = true;
				}
				if (capabilities.GetVideoStreamCount(1) < 2)
				{
					enableStream2 = false;
				}
			}
		}

		/// <summary>
		/// Searches only the *.txt files directly in path, in the order GetFiles returns them. In
		/// each file, only the first line starting with "deviceSignature=" counts: the text after
		/// that 16-character prefix is used as a regex, and the file is returned if the regex
		/// matches anywhere in signature. An empty pattern or no match moves on to the next file.
		/// Returns an empty string when nothing matches, or logs the message and returns an empty
		/// string on any exception, such as a missing directory or an invalid pattern.
		/// </summary>
		public static string GetLayoutFile(string path, string signature)
		{
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(path);
				FileInfo[] files = directoryInfo.GetFiles("*.txt");
				foreach (FileInfo fileInfo in files)
				{
					TextReader textReader = new StreamReader(fileInfo.FullName);
					string line = textReader.ReadLine();
					while (line != null)
					{
						if (line.Length <= 0 || !line.StartsWith("deviceSignature="))
						{
							line = textReader.ReadLine();
							continue;
						}
						string pattern = line.Substring(16);
						if (pattern.Length <= 0 || !Regex.Match(signature, pattern).Success)
						{
							break;
						}
						textReader.Close();
						return fileInfo.FullName;
					}
					textReader.Close();
				}
			}
			catch (Exception ex)
			{
				CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Debug, "DynUtil.GetLayoutFile: " + ex.Message);
				return "";
			}
			return "";
		}

		/// <summary>
		/// Splits desiredItems on "|" and keeps that order, skipping keys absent from items and
		/// repeating keys listed twice. With items {"1":"Low","2":"High"} and "2|3|1", the result
		/// is "2=High|1=Low", or "2=2: High|1=1: Low" when KeyAsTextPrefix is true.
		/// </summary>
		public static string ComposeValueMap(Dictionary<string, string> items, string desiredItems, bool KeyAsTextPrefix)
		{
			string valueMap = "";
			string[] keys = desiredItems.Split("|".ToCharArray());
			foreach (string key in keys)
			{
				if (items.TryGetValue(key, out var value))
				{
					if (valueMap.Length > 0)
					{
						valueMap += "|";
					}
					if (KeyAsTextPrefix)
					{
						valueMap += $"{key}={key}: {value}";
					}
					else
					{
						valueMap = valueMap + key + "=" + value;
					}
				}
			}
			return valueMap;
		}

		/// <summary>
		/// Sorts the caller's list in place, so the output is in ascending key order and the
		/// argument stays sorted; [2, 1] becomes [1, 2]. Keys are looked up by int.ToString(), so
		/// an items key such as "01" is never matched.
		/// </summary>
		public static string ComposeValueMap(Dictionary<string, string> items, List<int> desiredItems, bool KeyAsTextPrefix)
		{
			desiredItems.Sort();
			string valueMap = "";
			foreach (int desiredItem in desiredItems)
			{
				if (items.TryGetValue(desiredItem.ToString(), out var value))
				{
					if (valueMap.Length > 0)
					{
						valueMap += "|";
					}
					if (KeyAsTextPrefix)
					{
						valueMap += $"{desiredItem}={desiredItem}: {value}";
					}
					else
					{
						valueMap = valueMap + desiredItem + "=" + value;
					}
				}
			}
			return valueMap;
		}

		/// <summary>
		/// Returns the type's full range as attribute text; Byte gives "minval='0' maxval='255'".
		/// Unsigned types use 0 as minval, and any non-numeric type code gives an empty string.
		/// Values are formatted with the current culture, so the floating-point limits follow its
		/// number format.
		/// </summary>
		public static string ComposeMinvalMaxvalAttributes(TypeCode typeCode)
		{
			switch (typeCode)
			{
			case TypeCode.Decimal:
				return $"minval='{decimal.MinValue}' maxval='{decimal.MaxValue}'";
			case TypeCode.Double:
				return $"minval='{double.MinValue}' maxval='{double.MaxValue}'";
			case TypeCode.Single:
				return $"minval='{float.MinValue}' maxval='{float.MaxValue}'";
			case TypeCode.Byte:
				return string.Format("minval='{0}' maxval='{1}'", 0.ToString(), byte.MaxValue.ToString());
			case TypeCode.SByte:
				return string.Format("minval='{0}' maxval='{1}'", sbyte.MinValue.ToString(), sbyte.MaxValue.ToString());
			case TypeCode.Int16:
				return string.Format("minval='{0}' maxval='{1}'", short.MinValue.ToString(), short.MaxValue.ToString());
			case TypeCode.UInt16:
				return string.Format("minval='{0}' maxval='{1}'", 0.ToString(), ushort.MaxValue.ToString());
			case TypeCode.Int32:
				return $"minval='{int.MinValue}' maxval='{int.MaxValue}'";
			case TypeCode.UInt32:
				return $"minval='{0u}' maxval='{uint.MaxValue}'";
			case TypeCode.Int64:
				return $"minval='{long.MinValue}' maxval='{long.MaxValue}'";
			case TypeCode.UInt64:
				return $"minval='{0uL}' maxval='{ulong.MaxValue}'";
			default:
				return "";
			}
		}

		/// <summary>
		/// Reads overrides from entries such as "minval='-5'": Substring(8) drops the prefix and
		/// opening quote, and TrimEnd removes the closing quote, giving "-5". A later entry
		/// replaces an earlier one. An empty bound falls back to the type's limit, so Int16 with
		/// only "maxval='100'" gives "minval='-32768' maxval='100'".
		/// </summary>
		public static string ComposeMinvalMaxvalAttributes(TypeCode typeCode, List<string> attributes)
		{
			string minValue = "";
			string maxValue = "";
			foreach (string attribute in attributes)
			{
				if (attribute.StartsWith("minval="))
				{
					minValue = attribute.Substring(8).TrimEnd('\'');
				}
				if (attribute.StartsWith("maxval="))
				{
					maxValue = attribute.Substring(8).TrimEnd('\'');
				}
			}
			switch (typeCode)
			{
			case TypeCode.Decimal:
				return $"minval='{((!string.IsNullOrEmpty(minValue)) ? minValue : decimal.MinValue.ToString())}' maxval='{((!string.IsNullOrEmpty(maxValue)) ? maxValue : decimal.MaxValue.ToString())}'";
			case TypeCode.Double:
				return $"minval='{((!string.IsNullOrEmpty(minValue)) ? minValue : double.MinValue.ToString())}' maxval='{((!string.IsNullOrEmpty(maxValue)) ? maxValue : double.MaxValue.ToString())}'";
			case TypeCode.Single:
				return $"minval='{((!string.IsNullOrEmpty(minValue)) ? minValue : float.MinValue.ToString())}' maxval='{((!string.IsNullOrEmpty(maxValue)) ? maxValue : float.MaxValue.ToString())}'";
			case TypeCode.Byte:
				return string.Format("minval='{0}' maxval='{1}'", string.IsNullOrEmpty(minValue) ? 0.ToString() : minValue, string.IsNullOrEmpty(maxValue) ? byte.MaxValue.ToString() : maxValue);
			case TypeCode.SByte:
				return string.Format("minval='{0}' maxval='{1}'", string.IsNullOrEmpty(minValue) ? sbyte.MinValue.ToString() : minValue, string.IsNullOrEmpty(maxValue) ? sbyte.MaxValue.ToString() : maxValue);
			case TypeCode.Int16:
				return string.Format("minval='{0}' maxval='{1}'", string.IsNullOrEmpty(minValue) ? short.MinValue.ToString() : minValue, string.IsNullOrEmpty(maxValue) ? short.MaxValue.ToString() : maxValue);
			case TypeCode.UInt16:
				return string.Format("minval='{0}' maxval='{1}'", string.IsNullOrEmpty(minValue) ? 0.ToString() : minValue, string.IsNullOrEmpty(maxValue) ? ushort.MaxValue.ToString() : maxValue);
			case TypeCode.Int32:
				return $"minval='{((!string.IsNullOrEmpty(minValue)) ? minValue : int.MinValue.ToString())}' maxval='{((!string.IsNullOrEmpty(maxValue)) ? maxValue : int.MaxValue.ToString())}'";
			case TypeCode.UInt32:
				return $"minval='{((!string.IsNullOrEmpty(minValue)) ? minValue : 0u.ToString())}' maxval='{((!string.IsNullOrEmpty(maxValue)) ? maxValue : uint.MaxValue.ToString())}'";
			case TypeCode.Int64:
				return $"minval='{((!string.IsNullOrEmpty(minValue)) ? minValue : long.MinValue.ToString())}' maxval='{((!string.IsNullOrEmpty(maxValue)) ? maxValue : long.MaxValue.ToString())}'";
			case TypeCode.UInt64:
				return $"minval='{((!string.IsNullOrEmpty(minValue)) ? minValue : 0uL.ToString())}' maxval='{((!string.IsNullOrEmpty(maxValue)) ? maxValue : ulong.MaxValue.ToString())}'";
			default:
				return "";
			}
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.HttpServer.Exceptions;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.OnlineUpdate;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using DeviceType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType;
using Timer = System.Timers.Timer;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
	/// <summary>
	/// Title: ConfigXmlLibBase
	/// Module: Source code for forms-like parsing ConfigXMLs.
	/// Description: Base class for handwritten ConfigXmlLib.
	/// </summary>
	public class ConfigXmlLibBase : IConfigXmlLib, Britetec.VidosLite.ConfigManager.RcppTools.IReflectionAware
	{
		public enum Status
		{
			Success,
			Error,
			/// <summary>
			/// Ok shares the underlying value of Success, so the two compare equal.
			/// </summary>
			Ok = Success,
			STANDBY,
			REQUEST,
			CommunicationError
		}

		public enum ActionType
		{
			ButtonClick,
			TabAdd,
			TabDelete,
			TabRenamed
		}

		/// <summary>
		/// Holds user-facing texts and the conflicting-settings dialog. Its private tr always
		/// translates in the fixed "CmsExec" context, unlike the outer tr, which uses the current
		/// control's translation context.
		/// </summary>
		public class InfoText
		{
			public static string ConfigurationInProgress => Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.TabPageVideo.TranslatedMessages.ConfigurationInProgress;
			public static string ChangingMaxFrameRate => tr("Changing the maximum frame rate changes the field of view.\nThus, view-specific settings like the VCA configuration will become invalid.\nDo you want to proceed?");
			public static string SettingToDefaults => tr("All configuration will be set to factory defaults except for the following settings: \n- IP address\n- subnet mask\n- automatic IP assignment\nThe device restarts automatically.");
			public static string SettingToFactoryDefaults => tr("Are you sure you want to reset the device to factory default?");
			/// <summary>
			/// IfHdrIsActive is an instance property, unlike its static neighbours, so reading it
			/// needs an InfoText object.
			/// </summary>
			public string IfHdrIsActive => tr("Deactivate HDR");
			/// <summary>
			/// The options are added in a fixed order, and ShowDialogForms stores the chosen index.
			/// A script reading DialogResultSelectedIndex therefore gets 0 for deactivating HDR, 1
			/// for the 50 Hz option and 2 for the 60 Hz option.
			/// </summary>
			public static Britetec.VidosLite.ConfigManager.Dialogs.ComboBoxDialog CreateConflictingSettingsDialog()
			{
				List<string> conflictingSettingsList = new List<string>();
				conflictingSettingsList.Add(tr("Deactivate HDR"));
				conflictingSettingsList.Add(tr("Use 50 Hz/25 ips/automatic exposure"));
				conflictingSettingsList.Add(tr("Use 60 Hz/30 ips/automatic exposure"));
				return new ComboBoxDialog(conflictingSettingsList, tr("Conflicting Settings"), tr("If HDR (High Dynamic Range) is active, the following prerequisites must be met:\n\nAutomatic exposure has to be enabled\nALC mode 50 Hz only with 25 ips\nALC mode 60 Hz only with 30 ips\n\nSolution"));
			}

			private static string tr(string val)
			{
				return Translator.Translate("CmsExec", val);
			}
		}

		/// <summary>
		/// Marked as Flags, but Schedule stores one task at a time in m_allPurposeTimerTask. The
		/// timer handler switches on exact values, so a combined flag value would match no case.
		/// </summary>
		[Flags]
		private enum TimerTasks
		{
			SaveSettingsOfSelectedDevices = 0x1,
			ReloadSelectedDevices = 0x2
		}

		/// <summary>
		/// Maps each HK_ method name to its MethodInfo. It is filled once in the constructor and
		/// looked up by ExecuteGeneratedMethod and ExecMethodInternal.
		/// </summary>
		protected Dictionary<string, MethodInfo> m_generatedMethods = new Dictionary<string, MethodInfo>();

		/// <summary>
		/// The top entry describes the script call now running. CID, AbsoluteCID, LevelUp and Log
		/// all peek it, so they throw InvalidOperationException when used outside an execution.
		/// </summary>
		private Stack<ExecParams> m_execParamsStack = new Stack<ExecParams>();

		/// <summary>
		/// Page that hosts the controls. It is overwritten at the start of each
		/// ExecuteGeneratedMethod or ExecuteMethod call, so the helpers act on the page of the
		/// latest call.
		/// </summary>
		private Britetec.VidosLite.ConfigManager.DynLayout.LogicDynTabPage m_parentControl;

		/// <summary>
		/// Xbool lowercases its input before the lookup, so only "1", "true" and "yes" can match.
		/// Through that lowering, "TRUE" or "Yes" also count as true.
		/// </summary>
		private static string[] trueStrings = new[] { "1", "true", "True", "yes", "Yes" };

		/// <summary>
		/// Set by Shutdown and checked by the timer and dialog handlers, so no save, reload or
		/// dialog starts afterwards.
		/// </summary>
		private bool m_shutdown;

		private TimerTasks m_allPurposeTimerTask;

		private Timer m_allPurposeTimer;

		/// <summary>
		/// Due times for delayed reloads, keyed by the page, a control or the string "SEL_DEVICES".
		/// A second Reload of the same key replaces its due time. Access is guarded by locking the
		/// dictionary itself.
		/// </summary>
		private Dictionary<object, DateTime> m_delayedReloads = new Dictionary<object, DateTime>();

		private Timer m_reloadTimer = new Timer();

		private const string ApplyCmd = "rcpp:0CBE0830n0";

		/// <summary>
		/// Rebuilt from the resource view on every access, so code that reads Devices repeatedly
		/// sees the current selection and builds a fresh list each time.
		/// </summary>
		private List<IDevice> Devices => m_parentControl.IResourceView.Targets.Devices.ToList();

		private ArrayList DeviceArrayList => Devices.ToArrayList();

		/// <summary>
		/// Resolves the control of the current call from the top ExecParams entry.
		/// </summary>
		private IDynControl ParentControl => GetControlByCID(m_execParamsStack.Peek().CID);

		private int m_dialogResultSelectedIndex;

		/// <summary>
		/// Paired by index with the old IPv4 and IPv6 addresses in ApplyNetworkSettings.
		/// </summary>
		private static readonly ushort[] TagCodes = new ushort[] { 124, 2822 };

		/// <summary>
		/// Thrown by LogXError and the X* converters. ExecuteGeneratedMethod reports it as Failed
		/// with InvalidArgumentException details.
		/// </summary>
		private class InvalidArgumentException : Exception
		{
			public InvalidArgumentException()
			{
			}
		}

		/// <summary>
		/// Thrown by Abort("SAVE"). ExecuteGeneratedMethod reports it as Aborted with AbortSave
		/// details.
		/// </summary>
		private class AbortSaveException : Exception
		{
			public AbortSaveException()
			{
			}
		}

		public ConfigXmlLibBase()
		{
			// The lookup uses the assembly of the runtime type and the type named ConfigXmlLib in
			// it. Dictionary.Add throws on a repeated key, so HK_ method names must be unique,
			// which rules out overloads.
			Assembly assembly = Assembly.GetAssembly(GetType());
			Type t = assembly.GetType("Britetec.VidosLite.ConfigManager.ConfigXmlLib.ConfigXmlLib");
			foreach (MethodInfo m in t.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance))
			{
				if (m.Name.StartsWith("HK_"))
				{
					m_generatedMethods.Add(m.Name, m);
				}
			}

			// Only configures the 200 ms reload timer. Reload(delay, ...) starts it later.
			InitReloadTimer();
		}

		/// <summary>
		/// The base signature is empty; derived classes can override it.
		/// </summary>
		public virtual string Signature
		{
			get
			{
				return "";
			}
		}

		public ExecuteGeneratedMethodResult ExecuteGeneratedMethod(Britetec.VidosLite.ConfigManager.DynLayout.LogicDynTabPage parent, string name, object[] _params, ExecParams execParams)
		{
			// Locking this serializes script runs with ExecMethod. C# locks are re-entrant on one
			// thread, so a script that calls ExecMethod does not deadlock.
			lock (this)
			{
				m_parentControl = parent;
				if (CmLog.Active.HasFlag(LoggingCategory.Script))
				{
					Log(LoggingCategory.Script, execParams, "execute: " + name);
				}

				MethodInfo methodInfo = null;
				// An unknown name is logged and returned as Failed/MethodNotFound before anything
				// is pushed on the stack.
				if (!m_generatedMethods.TryGetValue(name, out methodInfo))
				{
					Log(LoggingCategory.Error | LoggingCategory.Script, execParams, "ExecuteGeneratedMethod: Method " + name + " not found");
					return new ExecuteGeneratedMethodResult(ExecuteGeneratedMethodResult.StatusEn.Failed, ExecuteGeneratedMethodResult.DetailsEn.MethodNotFound);
				}

				// Status starts as Running and only the catch blocks change it. A call that
				// completes normally therefore returns Running with details None, whereas
				// ExecuteMethod returns Done.
				ExecuteGeneratedMethodResult.StatusEn status = ExecuteGeneratedMethodResult.StatusEn.Running;
				ExecuteGeneratedMethodResult.DetailsEn details = ExecuteGeneratedMethodResult.DetailsEn.None;
				string detailsMessage = null;
				// Pushed before the call and popped in finally, so the stack stays balanced even
				// when the script throws.
				m_execParamsStack.Push(execParams);
				try
				{
					// Parameterless methods are invoked with null arguments. Otherwise _params
					// must match the method's parameter count and types, or Invoke throws a
					// reflection error that the catches below do not handle.
					methodInfo.Invoke(this, methodInfo.GetParameters().Length == 0 ? null : _params);
				}
				catch (InvalidArgumentException iae)
				{
					status = ExecuteGeneratedMethodResult.StatusEn.Failed;
					details = ExecuteGeneratedMethodResult.DetailsEn.InvalidArgumentException;
				}
				catch (TargetInvocationException tie)
				{
					if (tie.InnerException != null)
					{
						if (tie.InnerException is InvalidArgumentException)
						{
							status = ExecuteGeneratedMethodResult.StatusEn.Failed;
							details = ExecuteGeneratedMethodResult.DetailsEn.InvalidArgumentException;
						}
						else if (tie.InnerException is AbortSaveException)
						{
							status = ExecuteGeneratedMethodResult.StatusEn.Aborted;
							details = ExecuteGeneratedMethodResult.DetailsEn.AbortSave;
						}
						else if (tie.InnerException is ConfigServiceException)
						{
							status = ExecuteGeneratedMethodResult.StatusEn.Failed;
							details = ExecuteGeneratedMethodResult.DetailsEn.ConfigServiceException;
							// The exception message is carried in the result, for example the
							// translated text that ShowDialogWeb throws for OK-type message boxes.
							detailsMessage = tie.InnerException.Message;
						}
					}

					if (status == ExecuteGeneratedMethodResult.StatusEn.Running)
					{
						status = ExecuteGeneratedMethodResult.StatusEn.Failed;
						details = ExecuteGeneratedMethodResult.DetailsEn.TargetInvocationException;
					}
				}
				catch (ConfigServiceException export)
				{
					status = ExecuteGeneratedMethodResult.StatusEn.Failed;
					details = ExecuteGeneratedMethodResult.DetailsEn.ConfigServiceException;
					detailsMessage = export.Message;
				}
				catch (AbortSaveException save)
				{
					status = ExecuteGeneratedMethodResult.StatusEn.Aborted;
					details = ExecuteGeneratedMethodResult.DetailsEn.AbortSave;
				}
				finally
				{
					m_execParamsStack.Pop();
				}

				return new ExecuteGeneratedMethodResult(status, details, detailsMessage);
			}
		}

		/// <summary>
		/// Looks the method up by exact name on every call instead of using m_generatedMethods, so
		/// it can also run methods without the HK_ prefix. Any exception, and an unknown name, both
		/// yield Failed without details.
		/// </summary>
		public ExecuteGeneratedMethodResult ExecuteMethod(Britetec.VidosLite.ConfigManager.DynLayout.LogicDynTabPage parent, string name, object[] _params, ExecParams execParams)
		{
			lock (this)
			{
				m_parentControl = parent;
				bool methodFound = false;
				Assembly assembly = Assembly.GetAssembly(GetType());
				Type t = assembly.GetType("Britetec.VidosLite.ConfigManager.ConfigXmlLib.ConfigXmlLib");
				foreach (MethodInfo method in t.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance))
				{
					if (method.Name == name)
					{
						methodFound = true;
						try
						{
							m_execParamsStack.Push(execParams);
							method.Invoke(this, method.GetParameters().Length == 0 ? null : _params);
							return new ExecuteGeneratedMethodResult(ExecuteGeneratedMethodResult.StatusEn.Done);
						}
						catch
						{
							return new ExecuteGeneratedMethodResult(ExecuteGeneratedMethodResult.StatusEn.Failed);
						}
					}

					if (methodFound)
					{
						break;
					}
				}

				return new ExecuteGeneratedMethodResult(ExecuteGeneratedMethodResult.StatusEn.Failed);
			}
		}

		protected string CID
		{
			get
			{
				// Peek throws on an empty stack; a null entry yields an empty CID.
				ExecParams par = m_execParamsStack.Peek();
				if (par == null)
				{
					return "";
				}

				return par.CID;
			}
		}

		protected string Value
		{
			get
			{
				IDynControl c = GetControlByCID(CID);
				return Get(CID);
			}
		}

		protected int DialogResultSelectedIndex => m_dialogResultSelectedIndex;

		/// <summary>
		/// Gets a value indicating whether this proceed is for GARTEVO or not.
		/// </summary>
		/// <value>
		/// <c>true</c> if this proceed is for GARTEVO; otherwise, <c>false</c>.
		/// </value>
		protected bool IsGARTEVO => false;

		protected string Get(string cid)
		{
			return GetValueByCID(cid);
		}

		/// <summary>
		/// An empty value yields null rather than an empty array. Any other value is parsed by
		/// Ut.ParseAsciiHexToByteArr.
		/// </summary>
		protected byte[] GetByteArr(string cid)
		{
			string value = GetValueByCID(cid);
			if ((value.Length == 0))
			{
				return null;
			}

			return Ut.ParseAsciiHexToByteArr(value, 0, 0);
		}

		/// <summary>
		/// Null or empty maps to 0. Any other value goes through Xint, so text such as "abc" throws
		/// InvalidArgumentException instead of returning 0.
		/// </summary>
		protected int GetInt(string cid)
		{
			string value = GetValueByCID(cid);
			if ((string.IsNullOrEmpty(value)))
			{
				return 0;
			}

			return Xint(value);
		}

		/// <summary>
		/// There is no empty check here, unlike GetInt, so an empty value fails conversion and
		/// throws InvalidArgumentException through Xdouble. GetDecimal behaves the same way.
		/// </summary>
		protected double GetDouble(string cid)
		{
			return Xdouble(GetValueByCID(cid));
		}

		protected decimal GetDecimal(string cid)
		{
			return Xdecimal(GetValueByCID(cid));
		}

		/// <summary>
		/// An empty value gives false, because "" is not in trueStrings.
		/// </summary>
		protected bool GetBool(string cid)
		{
			return Xbool(GetValueByCID(cid));
		}

		/// <summary>
		/// Keyed reads go through the control's Get(key). A result that is not a string comes back
		/// as null from the as-cast.
		/// </summary>
		protected string Get(string cid, string key)
		{
			IDynControl c = GetControlByCID(cid);
			return (c.Get(Xstring(key)) as string);
		}

		/// <summary>
		/// Returns the stored object without conversion, for callers that need its original type.
		/// </summary>
		protected object GetRawValue(string cid, string key)
		{
			IDynControl c = GetControlByCID(cid);
			return c.Get(Xstring(key));
		}

		/// <summary>
		/// A null keyed value throws InvalidArgumentException through Xint.
		/// </summary>
		protected int GetInt(string cid, string key)
		{
			IDynControl c = GetControlByCID(cid);
			return Xint(c.Get(Xstring(key)));
		}

		protected double GetDouble(string cid, string key)
		{
			IDynControl c = GetControlByCID(cid);
			return Xdouble(c.Get(Xstring(key)));
		}

		protected bool GetBool(string cid, string key)
		{
			IDynControl c = GetControlByCID(cid);
			return Xbool(c.Get(Xstring(key)));
		}

		protected string GetResponse(string cid)
		{
			IDynControl destinationDynControl = GetControlByCID(cid);
			if (destinationDynControl == null)
			{
				LogXError("GetRaw destinationDynControl is null", 1);
			}

			IProtocolManager protocolManager = m_parentControl.IResourceView.ProtocolManagerCollection.GetProtocolManager((destinationDynControl.Info.ID));
			// With the default error flag LogXError throws, so the call below runs only when a
			// protocol manager was found for the control's ID.
			if (protocolManager == null)
			{
				LogXError("protocolManager not found");
			}

			return protocolManager.GetRawValue(destinationDynControl.Info.ID, destinationDynControl.Info.StreamID, m_parentControl.IResourceView.Targets, destinationDynControl);
		}

		/// <summary>
		/// Example: val 2 with map "\"1=Low|2=High\"" has its quotes trimmed, is split on '|' and
		/// '=', and returns "High". The comparison is exact and case-sensitive, and a value with no
		/// match returns an empty string.
		/// </summary>
		protected string GetFromValueMap(string val, string valueMap)
		{
			string value = Xstring(val);
			valueMap = valueMap.Trim('"');
			string[] pairs = valueMap.Split('|');
			foreach (string pair in pairs)
			{
				string[] keyAndValue = pair.Split('=');
				if (value == keyAndValue[0])
				{
					return keyAndValue[1];
				}
			}

			return "";
		}

		/// <summary>
		/// Reads one byte from a hex string of two characters per byte; index -1 selects the last
		/// byte. Example: "0A1B2C" with -1 gives index 2, substring "2C" and result 44. A value
		/// shorter than two characters throws through LogXError, and an index past the end returns
		/// 0.
		/// </summary>
		protected byte GetByte(string cid, int index = 0)
		{
			string str;
			str = GetStringValueByCID(cid);
			if ((str.Length < 2))
			{
				LogXError("Array too small");
			}

			if ((index == -1))
			{
				index = str.Length / 2 - 1;
			}

			if ((str.Length < (index * 2 + 2)))
			{
				return 0;
			}

			return System.Convert.ToByte(str.Substring(index * 2, 2), 16);
		}

		/// <summary>
		/// Parses the value as a decimal unsigned integer and reads the bit at index. Example: "5"
		/// with index 2 is true. An empty value gives false.
		/// </summary>
		protected bool GetBitFromIntValue(string cid, int index)
		{
			string str;
			str = GetValueByCID(cid);
			if (string.IsNullOrEmpty(str))
			{
				return false;
			}

			Britetec.VidosLite.ConfigManager.Utility.BitArrayUInt32 bits = new Britetec.VidosLite.ConfigManager.Utility.BitArrayUInt32(GuardedConvert.ToUInt32(str, 10));
			return bits.Get(index);
		}

		/// <summary>
		/// Each pair of bytes becomes one ushort via ConvertArray.ToUInt16. With an odd length the
		/// last byte is ignored, so 5 bytes give 2 values.
		/// </summary>
		protected List<ushort> GetUshortList(byte[] arr)
		{
			List<ushort> list = new List<ushort>();
			if (arr == null || arr.Length == 0)
			{
				return list;
			}

			int nrUshorts = arr.Length / 2;
			int index = 0;
			for (int i = 0; (i < nrUshorts); (i)++)
			{
				list.Add(Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToUInt16(arr, index));
				(index) += 2;
			}

			return list;
		}

		/// <summary>
		/// Feeds each device's hardware ID into a UInt32ValueContainer. It returns -1 when the
		/// container reports differing values, otherwise the shared ID.
		/// </summary>
		protected int GetHwVerId()
		{
			UInt32ValueContainer val = new UInt32ValueContainer();
			foreach (IDevice dev in Devices)
			{
				val.Value = DeviceTypes.GetRcppHwId(Britetec.VidosLite.ConfigManager.Utility.Ut.ParseAsciiHex(dev.HWVersion, 0, 0));
			}

			if (val.MultipleValue)
			{
				return -1;
			}

			return (int)(val.Value);
		}

		/// <summary>
		/// Uses only the first selected device, and returns 0 when none is selected.
		/// </summary>
		protected int GetVideoCoderId(int input, int stream)
		{
			if ((Devices.Count > 0))
			{
				return Devices.First().GetVideoCoderId(((ushort)(input)), stream);
			}

			return 0;
		}

		/// <summary>
		/// "$device" targets all selected devices; any other url selects one device by its URL ID.
		/// Errors return the null that Log produces, and a null device value is logged but still
		/// returned.
		/// </summary>
		protected object GetDevVal(string url, string key)
		{
			List<IDevice> targets = null;
			if ((url == "$device"))
			{
				targets = Devices;
			}
			else
			{
				Url u = new Url(url);
				if ((u.ID.Length == 0))
				{
					return Log(LoggingCategory.Error | LoggingCategory.Script, "GetDevVal: Invalid param 'URL'." + url);
				}

				IDevice dev = DeviceManager.GetDeviceByUrlID(u.ID);
				if (dev == null)
				{
					return Log(LoggingCategory.Error | LoggingCategory.Script, "GetDevVal: Device '" + u.ID + "' not found.");
				}

				targets = new List<IDevice> { dev };
			}

			string val = null;
			if ((!DynLayoutTools.GetPlaceholderValue(targets.ToArrayList(), m_parentControl.IResourceView, key, ref val)))
			{
				return Log(LoggingCategory.Error | LoggingCategory.Script, "GetDevVal: Error read device value.");
			}

			if ((val == null))
			{
				Log(LoggingCategory.Error | LoggingCategory.Script, "GetDevVal: Device value is null.");
			}

			return val;
		}

		protected string GetSysVal(string id)
		{
			// The Xstring call only acts as a null check that throws through LogXError; its result
			// is discarded. A leading '$' is then stripped, so "$caplist_video_res_hd" is looked
			// up as "caplist_video_res_hd".
			Xstring(id);
			if ((id[0] == '$'))
			{
				id = id.Substring(1);
			}

			string value = null;
			int i1 = id.IndexOf("(");
			int i2 = id.LastIndexOf(")");
			// Text that contains both '(' and ')' is treated as an expression and evaluated
			// instead of looked up.
			if ((i1 != -1 && i2 != -1))
			{
				return Evaluate(id);
			}

			DynLayoutTools.GetPlaceholderValue(DeviceArrayList, m_parentControl.IResourceView, id, ref value);
			// A missing value or the "_MULTIPLE_" marker is logged without throwing (error false)
			// and returned unchanged, so callers can receive null or "_MULTIPLE_".
			if ((value == null || value.ToString() == "_MULTIPLE_"))
			{
				LogXError("Variable " + id + " not found", 1, false);
			}

			return value;
		}

		/// <summary>
		/// Same lookup as above, but the "_MULTIPLE_" marker sets multipleValue and returns "".
		/// multipleValue is left untouched for missing values and for evaluated expressions, so
		/// callers must initialize it.
		/// </summary>
		protected string GetSysVal(string id, ref bool multipleValue)
		{
			Xstring(id);
			if ((id[0] == '$'))
			{
				id = id.Substring(1);
			}

			string value = null;
			int i1 = id.IndexOf("(");
			int i2 = id.LastIndexOf(")");
			if ((i1 != -1 && i2 != -1))
			{
				return Evaluate(id);
			}

			DynLayoutTools.GetPlaceholderValue(DeviceArrayList, m_parentControl.IResourceView, id, ref value);
			if ((value == null))
			{
				LogXError("Variable " + id + " not found", 1, false);
			}
			else if ((value.ToString() == "_MULTIPLE_"))
			{
				multipleValue = true;
				value = "";
			}
			else
			{
				multipleValue = false;
			}

			return value;
		}

		protected string Evaluate(string expression)
		{
			string exp = Xstring(expression);
			// Ampersands are escaped as &amp; before the text is handed to FastExpression.
			// Evaluation errors are logged without throwing and give an empty string.
			exp = exp.Replace("&", "&amp;");
			try
			{
				FastExpression fe = new FastExpression(new DynLayoutTools.FastExpressionProvider(DeviceArrayList, m_parentControl.IResourceView, null));
				return fe.Evaluate(exp);
			}
			catch (Exception ie)
			{
				LogXError("Expression can not be evaluated " + exp + " " + ie, 1, false);
			}

			return "";
		}

		protected int GetSysValInt(string id)
		{
			// A missing value (null) throws through Xint.
			return Xint(GetSysVal(id));
		}

		protected int GetSysValInt(string id, ref bool multipleValue)
		{
			string val = GetSysVal(id, ref multipleValue);
			// When the devices hold differing values, this returns 0 instead of parsing.
			if (multipleValue)
			{
				return 0;
			}

			return Xint(val);
		}

		protected bool GetSysValBool(string id)
		{
			// Null gives false; any other text is matched against trueStrings.
			string value = GetSysVal(id);
			if ((value == null))
			{
				return false;
			}

			return Xbool(value);
		}

		protected bool GetSysValBool(string id, ref bool multipleValue)
		{
			string val = GetSysVal(id, ref multipleValue);
			if (multipleValue)
			{
				return false;
			}

			return Xbool(val);
		}

		/// <summary>
		/// Builds the GOP-length value map. The rate starts as DynLayoutTools.GetBaseRate and, when
		/// frameRateCID holds one parseable value, is divided by it. A single-valued GOP control
		/// sets the upper limit, otherwise the limit is 60. Example: rate 30 with limit 5 gives
		/// "0=Auto|3=3 (10.00 I-frames/s)|4=4 (7.50 I-frames/s)|5=5 (6.00 I-frames/s)".
		/// </summary>
		protected string GetIFrameDistnaceMap(string gopLengthCID, string baseFrameRateCID = null, string frameRateCID = null, string optionalInputFormatCID = null, string optionalSamplingModeCID = null, int defaultRate = 60)
		{
			const float MinGopLength = 3.0f;
			float keyframeDistanceLimit = 60.0f;
			// Optional CIDs that are empty, missing or hold no value contribute 0 to GetBaseRate.
			var baseFramerate = !string.IsNullOrEmpty(baseFrameRateCID) && Exists(baseFrameRateCID) && !string.IsNullOrEmpty(Get(baseFrameRateCID)) ? GetInt(baseFrameRateCID) : 0;
			var baseInputFormat = !string.IsNullOrEmpty(optionalInputFormatCID) && Exists(optionalInputFormatCID) && !string.IsNullOrEmpty(Get(optionalInputFormatCID)) ? GetInt(optionalInputFormatCID) : 0;
			var baseSamplingMode = !string.IsNullOrEmpty(optionalSamplingModeCID) && Exists(optionalSamplingModeCID) && !string.IsNullOrEmpty(Get(optionalSamplingModeCID, "SR")) ? GetInt(optionalSamplingModeCID, "SR") : 0;
			float rate = DynLayoutTools.GetBaseRate(Devices, baseFramerate, baseInputFormat, baseSamplingMode, defaultRate);
			if (!string.IsNullOrEmpty(frameRateCID))
			{
				var frameRateControl = GetControlByCID(frameRateCID);
				if (!frameRateControl.MultipleValue)
				{
					var frameRate = 0f;
					// The frame rate is parsed with the current culture, while the GOP value below
					// is parsed with the invariant culture.
					if (float.TryParse(frameRateControl.ValueString, out frameRate))
					{
						rate = rate / frameRate;
					}
				}
			}

			if (!string.IsNullOrEmpty(gopLengthCID) && Exists(gopLengthCID))
			{
				if (!MultipleValue(gopLengthCID))
				{
					float currentSelectedFramerate;
					if (float.TryParse(Get(gopLengthCID), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out currentSelectedFramerate))
					{
						keyframeDistanceLimit = currentSelectedFramerate;
					}
				}
			}

			var sb = new StringBuilder("0=Auto");
			// A limit below 3 leaves only "0=Auto". AppendFormat uses the current culture, so the
			// decimal separator of the I-frame rate follows it.
			for (float i = (float)MinGopLength; i <= keyframeDistanceLimit; i++)
			{
				float distance = rate / i;
				sb.AppendFormat("|{0:0}={0:0} ({1:0.00} I-frames/s)", i, distance);
			}

			return sb.ToString();
		}

		protected string GetFpsMap(string baseFrameRateCID, string optionalInputFormatCID = null, string optionalSamplingModeCID = null, int defaultRate = 60)
		{
			// Missing or empty optional inputs resolve to 0 before DynLayoutTools.GetFpsMap builds
			// the map.
			var baseFramerate = Exists(baseFrameRateCID) && !string.IsNullOrEmpty(Get(baseFrameRateCID)) ? GetInt(baseFrameRateCID) : 0;
			var baseInputFormat = !string.IsNullOrEmpty(optionalInputFormatCID) && Exists(optionalInputFormatCID) && !string.IsNullOrEmpty(Get(optionalInputFormatCID)) ? GetInt(optionalInputFormatCID) : 0;
			var baseSamplingMode = !string.IsNullOrEmpty(optionalSamplingModeCID) && Exists(optionalSamplingModeCID) && !string.IsNullOrEmpty(Get(optionalSamplingModeCID, "SR")) ? GetInt(optionalSamplingModeCID, "SR") : 0;
			return DynLayoutTools.GetFpsMap(Devices, baseFramerate, baseInputFormat, baseSamplingMode, defaultRate);
		}

		/// <summary>
		/// Removes the columns.
		/// </summary>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void RemoveColumns()
		{
			// Only Forms pages have columns to remove; other page types are left alone.
			var parentControl = m_parentControl as FormsDynTabPage;
			if (parentControl != null)
			{
				parentControl.RemoveColumns();
			}
		}

		/// <summary>
		/// Reassignses the profiles.
		/// </summary>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void ReassignProfiles()
		{
			// For each selected camera the bulk H.264 encoder configuration is read.
			// ReassignProfilesResponse then writes the same value back to that camera's line.
			IDynControl c = GetControlByCID(CID);
			foreach (ISubDevice camera in m_parentControl.IResourceView.Targets.Cameras)
			{
				camera.Device.ReadDeviceValue(RcppOpCodes.CONF_VIDEO_H264_ENC_CONFIG_BULK_r, ((ushort)(camera.ID)), new ValueOptions(c, ReassignProfilesResponse));
			}
		}

		/// <summary>
		/// The line (lun) is recovered from the response ID. The write copies the options without a
		/// callback, so it does not trigger another write.
		/// </summary>
		private void ReassignProfilesResponse(string id, object val, ValueOptions vo)
		{
			uint tagCode = 0;
			ushort lun = 0;
			RcpPlusValue.ParseControlId(id, ref tagCode, ref lun);
			if ((vo.Device != null))
			{
				vo.Device.WriteDeviceValue(RcppOpCodes.CONF_VIDEO_H264_ENC_CONFIG_BULK_w, lun, val, new ValueOptions(vo) { Callback = null });
			}
		}

		protected string GetValueMap(params string[] keys)
		{
			return RcppUtil.GetValueMap(DeviceArrayList, keys);
		}

		protected Britetec.VidosLite.ConfigManager.Collections.RangeInt GetMinMax(string key)
		{
			return RcppUtil.GetMinMax(DeviceArrayList, key);
		}

		/// <summary>
		/// Returns the highest SWVersionInt and sets multiple when any device differs from the
		/// running maximum. Example: versions 5, 7, 7 give 7 with multiple true. A zero version
		/// counts as not yet set, so a leading 0 is replaced by the next device's version.
		/// </summary>
		protected uint GetMaxFwVersion(out bool multiple)
		{
			uint fw = 0;
			multiple = false;
			foreach (IDevice d in m_parentControl.IResourceView.Targets.Devices)
			{
				if ((fw == 0))
				{
					fw = d.SWVersionInt;
				}
				else
				{
					if ((d.SWVersionInt != fw))
					{
						multiple = true;
					}

					if ((d.SWVersionInt > fw))
					{
						fw = d.SWVersionInt;
					}
				}
			}

			return fw;
		}

		/// <summary>
		/// Any camera without capability data or stream limits makes the whole map empty. Otherwise
		/// every camera's entries go into one ValueMapCreator, which is built with the camera
		/// count.
		/// </summary>
		protected string GetStreamLimitsMap()
		{
			ValueMapCreator creator = new ValueMapCreator();
			foreach (ISubDevice camera in m_parentControl.IResourceView.Targets.Cameras)
			{
				RcpPlusValue value = camera.Device.GetDeviceValue(RcppOpCodes.CONF_H264_ENC_BASE_OP_MODE_CAPS_VERBOSE);
				if ((value == null))
				{
					return "";
				}

				byte[] data = value.GetByteArray(((ushort)(camera.ID)));
				if ((data == null || data.Length == 0))
				{
					return "";
				}

				ConfH264EncBaseOpModeCapsVerbose encCaps = new ConfH264EncBaseOpModeCapsVerbose(data);
				List<StringPairObject> streamLimits = encCaps.GetValueMap();
				if ((streamLimits.Count == 0))
				{
					return "";
				}

				foreach (StringPairObject p in streamLimits)
				{
					creator.Add(p.Value, p.Name);
				}
			}

			return creator.Create(m_parentControl.IResourceView.Targets.Cameras.Count());
		}

		protected string GetSelectedVideoLine()
		{
			return DynLayoutTools.GPV_selectedvideoline(DeviceArrayList, m_parentControl.IResourceView, "");
		}

		protected string GetWhiteBalanceModesMap()
		{
			return DynLayoutTools.GetWhiteBalanceModesMap(DeviceArrayList, m_parentControl.IResourceView);
		}

		/// <summary>
		/// For each device the data holds a ushort count followed by that many ushort mode codes,
		/// so a count of 2 needs at least 6 bytes. A missing or short value on any device gives an
		/// empty map. Codes 0 to 3 get translated labels, and other codes are skipped.
		/// </summary>
		protected string GetAEResponseSpeedMap()
		{
			ValueMapCreator creator = new ValueMapCreator();
			foreach (Device d in Devices)
			{
				BiComTools.BiComValue val = d.GetBiComValue("bicom:000404F00Da");
				if ((val == null))
				{
					return "";
				}

				byte[] data = val.GetByteArr();
				if ((data == null || data.Length < 2))
				{
					return "";
				}

				ushort numModes = Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToUInt16(data, 0);
				if ((numModes == 0))
				{
					return "";
				}

				if (((numModes * 2) + 2) > data.Length)
				{
					return "";
				}

				int count = 0;
				int offset = 2;
				for (; (count < numModes); (count)++, (offset) += 2)
				{
					switch (Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToUInt16(data, offset))
					{
						case 0:
							creator.Add(tr("Super slow"), ("0"));
							break;
						case 1:
							creator.Add(tr("Slow"), ("1"));
							break;
						case 2:
							creator.Add(tr("Medium"), ("2"));
							break;
						case 3:
							creator.Add(tr("Fast"), ("3"));
							break;
					}
				}
			}

			return creator.Create(Devices.Count());
		}

		/// <summary>
		/// Scene labels depend on the selection. Without a PTZ-like device they are the numbers 1
		/// to 6. With one, they are five translated names, and an illuminator device renames the
		/// first to General and adds a sixth.
		/// </summary>
		protected string GetDefaultSceneModes()
		{
			List<string> sceneModes = new List<string>() { tr("Outdoor"), tr("Motion"), tr("Low light"), tr("Indoor"), tr("Vibrant") };
			StringBuilder map = new StringBuilder();
			bool ptzCamera = false;
			bool covertLightIlluminator = false;
			foreach (Device device in Devices)
			{
				// Only the low byte of the device type is compared in the switch below.
				byte shortType = (byte)(((uint)(device.Type)) & 0xFF);
				bool mdx5000Camera = ((device.TypeInfo.Name.ToLower().Contains("flexidome")));
				bool dinionCamera = ((device.TypeInfo.Name.ToLower().Contains("dome")));
				// A device counts as PTZ-like when IsPTZCamera is set or its type name passes the
				// two substring checks above.
				if (((device.IsPTZCamera) || (!mdx5000Camera && dinionCamera)))
				{
					ptzCamera = true;
				}

				switch (shortType)
				{
					case 0x72:
					case 0x93:
					case 0x9C:
						covertLightIlluminator = true;
						break;
					case 0x73:
						covertLightIlluminator = true;
						break;
					case 0xA3:
						covertLightIlluminator = true;
						break;
				}
			}

			if ((!ptzCamera))
			{
				sceneModes = new List<string>() { "1", "2", "3", "4", "5", "6" };
			}
			else if ((covertLightIlluminator))
			{
				sceneModes[0] = tr("General");
				sceneModes.Add(tr("Illuminator"));
			}

			// Keys are numbered from 1 in list order, giving "1=Outdoor|2=Motion|3=Low
			// light|4=Indoor|5=Vibrant" for the plain PTZ case.
			int i = 1;
			foreach (string s in sceneModes)
			{
				if ((map.Length != 0))
				{
					map.Append("|");
				}

				map.Append(string.Format("{0}={1}", i++, s));
			}

			return map.ToString();
		}

		/// <summary>
		/// Intersects the resolution options of all selected cameras by ID, keeping the first
		/// camera's order. Example: IDs 1,2,3 and 2,3,4 give 2,3. Without any camera data it falls
		/// back to capability flags.
		/// </summary>
		protected string GetSDResolutions()
		{
			StringBuilder map = new StringBuilder();
			List<EncoderStreamsControlManager.Resolution> sdResolutions = null;
			int deviceCount = 0;
			foreach (Camera camera in m_parentControl.IResourceView.Targets.Cameras.Cast<Camera>())
			{
				RcpPlusValue value = camera.Device.GetDeviceValue(RcppOpCodes.CONF_ENC_PROFILE_RESOLUTION_OPTIONS);
				if ((value != null))
				{
					byte[] data = value.GetByteArray(((ushort)(camera.ID)));
					if ((data != null) && (data.Length != 0))
					{
						deviceCount++;
						List<EncoderStreamsControlManager.Resolution> resolutions = EncoderStreamsControlManager.GetResolutions(data).ToList();
						// Duplicate IDs within one camera's list collapse to their first entry.
						var resolutionsCidIdDistinct = resolutions.Select(x => x.ID).Distinct().ToList();
						var resolutionsIntersect = new List<EncoderStreamsControlManager.Resolution>();
						foreach (var id in resolutionsCidIdDistinct)
						{
							resolutionsIntersect.Add(resolutions.FirstOrDefault(x => x.ID == id));
						}

						if (sdResolutions == null)
						{
							sdResolutions = resolutionsIntersect;
						}
						else
						{
							var newSdResolutions = new List<EncoderStreamsControlManager.Resolution>();
							foreach (var sdResolution in sdResolutions)
							{
								if (resolutionsIntersect.Any(x => x.ID == sdResolution.ID))
								{
									newSdResolutions.Add(sdResolution);
								}
							}

							sdResolutions = newSdResolutions;
						}
					}
				}
			}

			// No camera supplied data, so each capability flag that is true adds its fixed entry.
			// The CIF labels change when HD-capable devices are present.
			if (deviceCount == 0)
			{
				bool hdCameras = GetSysValBool("$caplist_video_res_hd");
				bool hdCodeJcameras = false;
				foreach (Device dev in Devices)
				{
					switch ((dev.Type))
					{
						case DeviceType.FLEXIDOME_IP_panoramic_5000_MP:
						case DeviceType.FLEXIDOME_IP_panoramic_5000_MP_VANDAL:
						case DeviceType.FLEXIDOME_IP_panoramic_5000_MP_MSI:
						case DeviceType.FLEXIDOME_IP_panoramic_3000:
						case DeviceType.FLEXIDOME_IP_panoramic_3000_VANDAL:
							hdCodeJcameras = true;
							break;
					}
				}

				var capListVideoResolutions = new Dictionary<string, string>() { { "$caplist_video_res_qcif", "0=QCIF" }, { "$caplist_video_res_cif", hdCameras || hdCodeJcameras ? "1=352 x 240" : "1=CIF" }, { "$caplist_video_res_2cif", "2=2CIF" }, { "$caplist_video_res_4cif", hdCameras || hdCodeJcameras ? "3=704 x 480" : "3=4CIF/D1" }, { "$caplist_video_res_qvga", "6=QVGA" }, { "$caplist_video_res_vga", "7=VGA" }, { "$caplist_video_res_wd144", "8=256 x 144" }, { "$caplist_video_res_wd288", "9=512 x 288" }, { "$caplist_video_res_wd432", "10=768 x 432" } };
				foreach (KeyValuePair<string, string> p in capListVideoResolutions)
				{
					if ((GetSysValBool(p.Key)))
					{
						if ((map.Length > 0))
						{
							map.Append("|");
						}

						map.Append(p.Value);
					}
				}
			}
			else
			{
				// Only some of the cameras supplied data, so no common set can be formed and the
				// map is empty.
				if (deviceCount != m_parentControl.IResourceView.Targets.Cameras.Count())
				{
					return string.Empty;
				}

				if (sdResolutions != null && sdResolutions.Count > 0)
				{
					foreach (var sdResolution in sdResolutions)
					{
						if ((map.Length > 0))
						{
							map.Append("|");
						}

						map.Append(sdResolution.ToString());
					}
				}
			}

			return map.ToString();
		}

		/// <summary>
		/// ANDs one command's value across the devices, starting from all bits set. Example: 0b1100
		/// and 0b0110 give 0b0100. Devices without a value or with an unsupported data type are
		/// skipped, and if none remain the result is uint.MaxValue.
		/// </summary>
		protected uint GetIntIntersected(string cmd)
		{
			uint value = uint.MaxValue;
			OpCode opCode = RcpPlusValue.GetOpCode(cmd);
			RcppDataType datatype = RcpPlusValue.GetRcppDataType(opCode);
			ushort descr = RcpPlusValue.GetRcppNumDescr(cmd);
			foreach (Device dev in Devices)
			{
				RcpPlusValue rv = dev.GetDeviceValue(opCode);
				if ((rv != null))
				{
					uint val = 0;
					switch (datatype)
					{
						case RcppDataType.TInt:
							val = (uint)(rv.GetInt(descr));
							break;
						case RcppDataType.TWord:
							val = rv.GetUInt16(descr);
							break;
						case RcppDataType.TDWord:
							val = rv.GetUInt32(descr);
							break;
						default: continue;
					}

					value = (value & val);
				}
			}

			return value;
		}

		/// <summary>
		/// Every camera must yield a URL. The result is "" when the cameras disagree and more than
		/// one device is selected; with one device, the first entry of the collected URLs is
		/// returned.
		/// </summary>
		protected string GetLensWizardURL()
		{
			Dictionary<string, int> urls = new Dictionary<string, int>();
			string tmp = "";
			foreach (ISubDevice camera in m_parentControl.IResourceView.Targets.Cameras)
			{
				tmp = GetLensWizardURL(camera);
				if (string.IsNullOrEmpty(tmp))
				{
					return "";
				}

				if ((urls.ContainsKey(tmp)))
				{
					urls[tmp]++;
				}
				else
				{
					urls.Add(tmp, 1);
				}
			}

			if (urls.Count != 1 && m_parentControl.IResourceView.Targets.Devices.Count() != 1)
			{
				return "";
			}

			return urls.FirstOrDefault().Key;
		}

		protected string GetLensWizardURL(ISubDevice camera)
		{
			ConfDeviceCapabilities capabilitiesConf;
			if (!camera.Device.Capabilities.TryGetRcpp(out capabilitiesConf))
			{
				return "";
			}

			ImagePipeFeatures impipe = capabilitiesConf.ImagePipeFeaturesCollection.GetItem((ushort)camera.ID);
			if (impipe == null)
			{
				return "";
			}

			IDevice dev = camera.Device;
			string lensWizardUrl = "";
			if ((impipe.MotorizedBackFocus))
			{
				if ((dev.SWVersionInt >= 0x1060))
				{
					int ptid = dev.TypeInfo.ProductID;
					if ((ptid == 0x78))
					{
						lensWizardUrl = ("viewwizard");
					}
					else
					{
						lensWizardUrl = ("lenswizard");
					}
				}
				else
				{
					lensWizardUrl = ("backfocus.htm");
				}
			}
			else if ((RcppUtil.ContainsDeviceTypeID(new ArrayList { dev }, new ushort[] { 0x64, 0x65, 0x114 })))
			{
				lensWizardUrl = ("camviewwizard.htm");
			}
			else
			{
				lensWizardUrl = ("lenswizard.htm");
			}

			if (string.IsNullOrEmpty(lensWizardUrl))
			{
				return "";
			}

			(lensWizardUrl) += string.Format("?line={0}", camera.ID);
			if ((dev.SWVersionInt >= 0x1060))
			{
				lensWizardUrl = ("main.html#/" + lensWizardUrl);
			}

			return NetUtil.Combine(dev.HttpUrl, lensWizardUrl);
		}

		/// <summary>
		/// Sets the specified value.
		/// </summary>
		/// <param name = "value">The value.</param>
		/// <param name = "cids">The cids.</param>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void Set(object value, params string[] cids)
		{
			// Short path: a single writable CID whose control ID has a ':' past its start gets its
			// text set, is marked changed, and enables the set button. All other cases write every
			// CID through SetValueByCID and mark writable protocol controls changed, without
			// touching the set button.
			if (cids.Length == 1)
			{
				IDynControl c = GetControlByCID(cids[0]);
				c.ValueString = (Xstring(value));
				if (c.Info.ID.IndexOf(':') > 0 && !c.ReadOnly)
				{
					if (!c.IsValueChanged)
					{
						c.IsValueChanged = true;
					}

					m_parentControl.ButtonSetEnabled = true;
					return;
				}
			}
			List<string> absCids = new List<string>();
			foreach (string co in cids)
			{
				absCids.Add(AbsoluteCID(co));
			}

			SetValueByCID(absCids.ToArray(), Xobject(value));
			foreach (string co in cids)
			{
				IDynControl c = GetControlByCID(co);
				if (c.Info.ID.IndexOf(':') > 0 && !c.ReadOnly)
				{
					c.IsValueChanged = true;
				}
			}
		}

		protected void SetByKey(object val, string key, params string[] cids)
		{
			// Writes a keyed sub-value on each control; a null key or value throws through Xstring
			// or Xobject.
			foreach (string t in cids)
			{
				GetControlByCID(t).Set(Xstring(key), Xobject(val));
			}
		}

		/// <summary>
		/// Sets the warning message.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="cids">The cids.</param>
		protected void SetWarningMessage(string message, params string[] cids)
		{
			// Controls that are not IIxdalinControl are skipped silently.
			foreach (string t in cids)
			{
				IDynControl control = GetControlByCID(t);
				if (control != null && control.Control is IIxdalinControl)
				{
					control.SetStatus(ControlStatus.Default, message);
				}
			}
		}

		/// <summary>
		/// Locks the value.
		/// </summary>
		/// <param name = "set">if set to<c>true</c> [set].</param>
		/// <param name = "message">The message.</param>
		/// <param name = "cids">The cids.</param>
		protected void Lock(bool set, string message, params string[] cids)
		{
			// The message is passed only while locking; unlocking clears it.
			foreach (string t in cids)
			{
				GetControlByCID(t).SetStatus(ControlStatus.Locked, null, set ? message : null);
			}
		}

		private Britetec.VidosLite.ConfigManager.DynLayout.IAttributes GetAttributesContainer(string cid)
		{
			// The page's own CID resolves to the page, so attributes can target the page as well
			// as its controls.
			if ((AbsoluteCID(cid) == m_parentControl.ConfigXmlPage.AbsoluteCID))
			{
				return m_parentControl;
			}

			return GetControlByCID(cid);
		}

		protected void SetAttribute(object val, string key, params string[] cids)
		{
			string value = Xstring(val);
			foreach (string t in cids)
			{
				// The "tlplocation" key moves the control within the table layout instead of
				// storing an attribute.
				if ((key == "tlplocation"))
				{
					DynTableLayoutHelper.AttachControl(GetControlByCID(t), (value));
				}
				else
				{
					GetAttributesContainer(t).SetAttribute(key, value);
				}
			}
		}

		/// <summary>
		/// Sets the changed.
		/// </summary>
		/// <param name = "value">if set to<c>true</c> [value].</param>
		/// <param name = "cids">The cids.</param>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void SetChanged(bool value, params string[] cids)
		{
			// true marks the controls changed and enables the set button; false only clears the
			// flag and leaves the button state as it is. A changed AlwaysDisabled control is
			// switched to a read-only attribute instead.
			foreach (string t in cids)
			{
				IDynControl c = GetControlByCID(t);
				if ((value))
				{
					if (!c.IsValueChanged)
					{
						c.IsValueChanged = true;
					}

					m_parentControl.ButtonSetEnabled = true;
				}
				else
				{
					c.IsValueChanged = false;
				}

				if ((value && c.AlwaysDisabled))
				{
					c.AlwaysDisabled = false;
					c.SetAttribute("Control.ReadOnly", "true");
				}
			}
		}

		/// <summary>
		/// Sets the minimum.
		/// </summary>
		/// <param name = "value">The value.</param>
		/// <param name = "cids">The cids.</param>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void SetMin(object value, params string[] cids)
		{
			SetAttribute(Xobject(value), "minval", cids);
		}

		/// <summary>
		/// Sets the maximum.
		/// </summary>
		/// <param name = "value">The value.</param>
		/// <param name = "cids">The cids.</param>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void SetMax(object value, params string[] cids)
		{
			SetAttribute(Xobject(value), "maxval", cids);
		}

		/// <summary>
		/// Sets the label.
		/// </summary>
		/// <param name = "value">The value.</param>
		/// <param name = "cid">The cid.</param>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void SetLabel(string value, string cid)
		{
			IDynControl c = GetControlByCID(cid);
			c.Info.Label = value;
		}

		protected void ShowResetDevicesMessage()
		{
			m_parentControl.ShowResetDevicesMessage();
		}

		protected void ShowPage(string page)
		{
			// The "." CID resolves relative to the current parent. If the control has no Info,
			// nothing happens.
			IDynControl c = GetControlByCID(".");
			if (c == null || c.Info == null)
			{
				return;
			}

			c.Info.SelectPage(page);
		}

		protected bool IsRebooting()
		{
			// Any device without an available status counts as rebooting, and the reset message is
			// shown as a side effect.
			if ((m_parentControl.IResourceView.Targets.Devices.Any(d => !d.StatusAvailable)))
			{
				ShowResetDevicesMessage();
				return true;
			}

			return false;
		}

		protected void SetDeviceToDefaults()
		{
			// The reset message is shown before the commands are sent.
			ShowResetDevicesMessage();
			foreach (IDevice device in m_parentControl.IResourceView.Targets.Devices)
			{
				device.SetHardwareToDefaults();
			}
		}

		protected void SetDeviceToFactoryDefaults()
		{
			ShowResetDevicesMessage();
			foreach (IDevice device in m_parentControl.IResourceView.Targets.Devices)
			{
				device.SetHardwareToFactoryDefaults();
			}
		}

		/// <summary>
		/// Sets the multiple value.
		/// </summary>
		/// <param name = "cids">The cids.</param>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void SetMultipleValue(params string[] cids)
		{
			foreach (string c in cids)
			{
				GetControlByCID(c).MultipleValue = true;
			}
		}

		/// <summary>
		/// Sets the valueMap.
		/// </summary>
		/// <param name = "valueMap">The valueMap.</param>
		/// <param name = "cid">The cid.</param>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void SetValueMap(string valueMap, string cid)
		{
			GetControlByCID(cid).SetAttribute("valuemap", Xstring(valueMap));
		}

		/// <summary>
		/// Replaces bytes in the control's hex value: index -1 sets the last byte, -2 sets every
		/// byte, and 0 or more sets one byte. The value is read as hex with a "0x" prefix,
		/// otherwise as decimal. Example: "0A0B0C" with "0xFF" at index 1 gives 0A FF 0C. Parse
		/// errors are logged and leave the value unchanged, and an index past the end throws via
		/// LogXError.
		/// </summary>
		protected void SetByte(object oVal, string cid, object oIndex)
		{
			int index = Xint(oIndex);
			string sval = Xstring(oVal);
			byte bval;
			string s = Xstring(GetValueByCID(cid));
			byte[] bytes = null;
			try
			{
				bytes = Ut.ParseAsciiHexToByteArr(s, 0, 0);
				if ((sval.StartsWith("0x")))
				{
					bval = System.Convert.ToByte(sval, 16);
				}
				else
				{
					bval = System.Convert.ToByte(sval);
				}
			}
			catch (Exception e)
			{
				Log(LoggingCategory.Error | LoggingCategory.Script, ("SetByte: " + e.Message));
				return;
			}

			if ((index >= bytes.Length))
			{
				LogXError("Index too large");
			}

			if ((index == -1))
			{
				bytes[bytes.Length - 1] = bval;
			}
			else if ((index == -2))
			{
				for (int i = 0; (i < bytes.Length); (i)++)
				{
					bytes[i] = bval;
				}
			}
			else if ((index >= 0))
			{
				bytes[index] = bval;
			}

			string[] cids = new string[] { AbsoluteCID(cid) };
			// The control is reset before its new value is written.
			GetControlByCID(cids[0]).Reset();
			SetValueByCID(cids, ConvertArray.ToBinAscii(bytes));
		}

		/// <summary>
		/// Reads the value as a decimal unsigned integer, changes one bit and writes the integer
		/// back. Example: "5" with bit 1 set gives 7. Empty values are left alone, and the control
		/// is not marked changed.
		/// </summary>
		protected void SetBitToIntValue(string cid, int index, bool val)
		{
			string str;
			str = GetValueByCID(cid);
			if (string.IsNullOrEmpty(str))
			{
				return;
			}

			Britetec.VidosLite.ConfigManager.Utility.BitArrayUInt32 bits = new Britetec.VidosLite.ConfigManager.Utility.BitArrayUInt32(GuardedConvert.ToUInt32(str, 10));
			bits.Set(index, val);
			SetValueByCID(new[] { cid }, bits.Value);
		}

		/// <summary>
		/// byte[] values are stored in bin-ASCII form and everything else via Convert.ToString.
		/// Callers pass values that Xobject has already checked for null.
		/// </summary>
		private void SetValueByCID(string[] cids, object val)
		{
			foreach (string c in cids)
			{
				IDynControl control = GetControlByCID(c);
				if ((val.GetType() == typeof(byte[])))
				{
					control.ValueString = (ConvertArray.ToBinAscii(((byte[])(val))));
				}
				else
				{
					control.ValueString = (System.Convert.ToString(val));
				}
			}
		}

		protected void SetBit(ref byte val, int index, bool on)
		{
			ByteTools.SetBit(index, on, ref val);
		}

		protected void SetBit(ref int val, int index, bool on)
		{
			ByteTools.SetBit(index, on, ref val);
		}

		protected void Save(params string[] cids)
		{
			// The CIDs are rewritten in place, so an array passed explicitly as the params
			// argument comes back holding absolute CIDs.
			for (int i = 0; (i < cids.Length); i++)
			{
				cids[i] = AbsoluteCID(cids[i]);
			}

			m_parentControl.SaveValueByCID(cids);
		}

		protected void Send(params string[] cmds)
		{
			// Surrounding quotes are stripped, then each command is loaded (read) from the device,
			// not written.
			foreach (string cmd in cmds)
			{
				LoadValue(cmd.Trim('"'));
			}
		}

		public void LoadValue(string id)
		{
			// Commands without a matching protocol manager are ignored silently.
			IProtocolManager pm = m_parentControl.IResourceView.ProtocolManagerCollection.GetProtocolManager(id);
			if ((pm == null))
			{
				return;
			}

			pm.LoadValue(id, ValueOptions.ReadValueOptions());
		}

		/// <summary>
		/// Sendeses the value.
		/// </summary>
		/// <param name = "val">The value.</param>
		/// <param name = "cmd">The CMD.</param>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void SendVal(object val, string cmd, bool useCurrentControl = false)
		{
			// Writes val with the command through its protocol manager; unknown commands are
			// ignored. The response callback only records an audit event when auditing is on. The
			// current control is passed as the last argument only when useCurrentControl is true.
			IProtocolManager pm = m_parentControl.IResourceView.ProtocolManagerCollection.GetProtocolManager(cmd);
			if ((pm == null))
			{
				return;
			}

			IDynControl control = GetControlByCID(CID);
			ValueOptions opts = new ValueOptions(control, (string id, object v, ValueOptions vopts) =>
				{
					if (Config.Audit)
					{
						string message = string.Format("Command {0}: {1}", cmd, val.ToString());
						control.SendAuditEvent(null, message, null, null);
					}

					return;
				}
			);
			pm.SaveValue(val, cmd, opts, null, useCurrentControl ? control : null);
		}

		protected void SendVal(object val, string cmd, string destUrl)
		{
			// Sends to the one device found by URL ID. Empty or unsupported commands, empty URLs
			// and unknown devices throw through LogXError. Only rcpp: and bicom: commands pass,
			// and each prefix decides from the command text whether to read or write.
			if ((((cmd == null) || (cmd.Length == 0))))
			{
				LogXError("CMD is empty.");
			}

			if ((!cmd.StartsWith("rcpp:") && !cmd.StartsWith("bicom:")))
			{
				LogXError("Protocol not supported.");
			}

			if ((destUrl == null || destUrl.Length == 0))
			{
				LogXError("Destination url is empty.");
			}

			IDevice destDevice = DeviceManager.GetDeviceByUrlID(destUrl);
			if ((destDevice == null))
			{
				LogXError("Device of destination url not found.");
			}

			var control = GetControlByCID(CID);
			ValueOptions opts = new ValueOptions(control, (string id, object v, ValueOptions vopts) =>
				{
					// Audit events are sent only for writes.
					if ((!vopts.IsReadOperation && Config.Audit))
					{
						var target = new IoTarget(destDevice);
						target.SelectionMode = TargetMode.Devices;
						control?.SendAuditEvent(null, val?.ToString(), target, $"Command: {cmd}");
					}

					return;
				}
			);
			if ((cmd.StartsWith("rcpp:")))
			{
				opts.IsReadOperation = RcpPlusValue.IsReadOperation(cmd);
			}

			if ((cmd.StartsWith("bicom:")))
			{
				opts.IsReadOperation = BiComTools.BiComValue.IsReadOperation(cmd);
			}

			if (cmd.StartsWith("rcpp:"))
			{
				if ((RcpPlusValue.IsReadOperation(cmd)))
				{
					destDevice.ReadDeviceValue(cmd, opts);
				}
				else
				{
					destDevice.WriteDeviceValue(cmd, val, opts);
				}
			}
			else if (cmd.StartsWith("bicom:"))
			{
				if ((BiComTools.BiComValue.IsReadOperation(cmd)))
				{
					destDevice.ReadBiComValue(cmd, opts);
				}
				else
				{
					destDevice.WriteBiComValue(cmd, val, opts);
				}
			}
		}
		/// <summary>
		/// Reloads the values.
		/// </summary>
		/// <param name = "cids">List of CIDs.</param>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void Reload(int delay, params string[] cids)
		{
			// The polling timer is started only when the first entry goes into an empty
			// dictionary; later calls just add entries or move due times. Example: Reload(500,
			// "x") at 10:00:00.000 is handled by the first tick at or after 10:00:00.500.
			lock (m_delayedReloads)
			{
				if ((m_delayedReloads.Count == 0))
				{
					m_reloadTimer.Start();
				}

				DateTime reloadTime = DateTime.Now + TimeSpan.FromMilliseconds(delay);
				foreach (string c_loopVariable in cids)
				{
					string cid = c_loopVariable;
					object t = null;
					// PAGE and SEL_DEVICES are keywords. Any other text is resolved as a control,
					// without falling back to a dummy control.
					if ((cid == "PAGE"))
					{
						t = m_parentControl;
					}
					else if ((cid == "SEL_DEVICES"))
					{
						t = "SEL_DEVICES";
					}
					else
					{
						t = GetControlByCID(cid, false);
					}

					if ((t == null))
					{
						// With the default error flag LogXError throws here, so the remaining CIDs
						// of this call are not scheduled.
						LogXError("Reload(\"" + cid + "\") not found");
						continue;
					}

					m_delayedReloads[t] = reloadTime;
				}
			}
		}

		/// <summary>
		/// Reloads immediately. PAGE reloads the page, SEL_DEVICES schedules a resource-view reload
		/// one second later, and INITIAL_VALUES reloads every device's initial values. Every other
		/// entry is collected and loaded by CID in one call.
		/// </summary>
		protected void Reload(params string[] parameters)
		{
			List<string> cids = new List<string>();
			foreach (string par in parameters)
			{
				switch (Xstring(par))
				{
					case "PAGE":
						m_parentControl.LoadValues();
						break;
					case "SEL_DEVICES":
						Schedule(TimerTasks.ReloadSelectedDevices);
						break;
					case "INITIAL_VALUES":
						m_parentControl.IResourceView.Targets.Devices.ForEach(d => d.LoadInitialValues(LoadInitialValuesMode.All));
						break;
					default:
						cids.Add(AbsoluteCID(par));
						break;
				}
			}

			if ((cids.Count > 0))
			{
				m_parentControl.LoadValueByCID(cids.ToArray());
			}
		}

		/// <summary>
		/// Resets the device.
		/// </summary>
		/// <param name = "delay">The delay.</param>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void ResetDevice(int delay = 0)
		{
			DeviceTools.ResetDevices(m_parentControl.IResourceView, delay);
		}

		/// <summary>
		/// Reconnects all devices.
		/// </summary>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void Reconnect()
		{
			// The null guards let this run before any script has set the page.
			if ((m_parentControl != null) && (m_parentControl.IResourceView != null) && (m_parentControl.IResourceView.Targets != null))
			{
				foreach (var device in m_parentControl.IResourceView.Targets.Devices)
				{
					device.Reconnect();
				}
			}
		}

		/// <summary>
		/// Reconnects to the root server
		/// </summary>
		/// /// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void ReconnectRootServer()
		{
			SystemConfigCollection.ReconnectRootServer();
		}

		protected bool BitSet(object value, object index)
		{
			// Shift binds tighter than &, so this tests value & (1 << index). Example: value 5
			// with index 2 gives 5 & 4 = 4, which is true.
			return ((Xint(value) & 1 << Xint(index)) != 0);
		}

		protected bool Changed(params string[] cids)
		{
			// Returns true as soon as any listed control is marked changed.
			foreach (string c in cids)
			{
				if ((GetControlByCID(c).IsValueChanged))
				{
					return true;
				}
			}

			return false;
		}

		protected bool MultipleValue(string names)
		{
			if ((GetControlByCID(names).MultipleValue))
			{
				return true;
			}

			return false;
		}

		protected bool MultipleValue(string cid, string key)
		{
			// The keyed flag goes through ConvertToBool, so values it cannot parse count as false.
			if ((ConvertToBool(GetControlByCID(cid).Get(key))))
			{
				return true;
			}

			return false;
		}

		protected bool MultipleBits(string cid, object indexByte, object indexBit, object length)
		{
			IDynControl c = GetControlByCID(cid);
			return RcppUtil.MultipleBits(DeviceArrayList, Xint(indexByte), Xint(indexBit), Xint(length), c.Info.ID);
		}

		protected bool Exists(params string[] cids)
		{
			// Looks controls up without the dummy fallback, so a missing control gives false and
			// nothing is logged.
			foreach (string c in cids)
			{
				if ((GetControlByCID(c, false) == null))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Determines whether the specified control is loaded complete.
		/// </summary>
		/// <param name = "cids">The cids.</param>
		/// <returns><c>true</c> if [is loaded] [the specified cid]; otherwise, <c>false</c>.</returns>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected bool IsLoaded(params string[] cids)
		{
			// Every listed control must exist and be in the Loaded state.
			foreach (string c in cids)
			{
				IDynControl current = GetControlByCID(c, false);
				if ((current == null))
				{
					return false;
				}

				if ((current.State != ControlState.Loaded))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// A call with one CID binds to this overload rather than the params one. It uses the
		/// default lookup, which logs a missing control and then checks the dummy control's state.
		/// </summary>
		protected bool IsLoaded(string cid)
		{
			IDynControl current = GetControlByCID(cid);
			return current != null && current.State == ControlState.Loaded;
		}

		protected bool ValueIsNullOrEmpty(string cid)
		{
			return string.IsNullOrEmpty(GetValueByCID(cid));
		}

		protected bool IsFirmwareVersion(string _operator, string version)
		{
			// Every device must satisfy the comparison; with no devices the result is true.
			foreach (Device device in Devices)
			{
				if (!VersionTools.IsFirmwareVersion((device.SWVersion), Xstring(_operator), Xstring(version)))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Checks if all device type IDs match the given type ids
		/// </summary>
		/// <param name="typeID">These device type IDs must match.</param>
		/// <returns><c>true</c> if provided type id(s) matches; otherwise, <c>false</c>.</returns>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected bool AllDeviceTypeIDsMatch(params ushort[] typeID)
		{
			return RcppUtil.AllDeviceTypeIDsMatch(DeviceArrayList, typeID);
		}

		protected bool GetImagePipeFeature(string feature)
		{
			return DynLayoutTools.GetImagePipeFeature(DeviceArrayList, m_parentControl.IResourceView, Xstring(feature));
		}

		protected bool AllDeviceFamilyMatch(params string[] devFamVersion)
		{
			return RcppUtil.AllDeviceFamilyMatch(DeviceArrayList, devFamVersion);
		}

		/// <summary>
		/// Determines whether all Bicom devices match the specified types.
		/// </summary>
		/// <param name = "deviceType">The camera type.</param>
		/// <returns><c>true</c> if [is camera type] [the specified type]; otherwise, <c>false</c>.</returns>
		protected bool AllBicomDeviceTypesMatch(params int[] deviceType)
		{
			return RcppUtil.AllBicomDeviceTypesMatch(DeviceArrayList, deviceType);
		}

		/// <summary>
		/// for DEVICE_INFO_TAG: The .value returns a comma-separated string, consisting of:<br/>(0) Hardware id<br/>(1) Platform id<br/>(2) Product variant id<br/>(3) Firmware id
		/// </summary>
		/// <param name="variantID">These variant IDs must match.</param>
		/// <returns><c>true</c> if provided variant id(s) matches; otherwise, <c>false</c>.</returns>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected bool AllDeviceVariantIDsMatch(params uint[] variantID)
		{
			// The IDs are converted to strings for RcppUtil.
			string[] parameter = new string[variantID.Count()];
			for (int i = 0; (i < variantID.Count()); (i)++)
			{
				parameter[i] = Xstring(variantID[i]);
			}

			return RcppUtil.AllDeviceVariantIDsMatch(DeviceArrayList, parameter);
		}

		/// <summary>
		/// Checks if any device type IDs match the given type ids
		/// </summary>
		/// <param name="deviceTypeID">These device type IDs must match.</param>
		/// <returns><c>true</c> if provided type id(s) matches; otherwise, <c>false</c>.</returns>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected bool ContainsDeviceTypeID(params ushort[] deviceTypeID)
		{
			return RcppUtil.ContainsDeviceTypeID(DeviceArrayList, deviceTypeID);
		}

		/// <summary>
		/// Checks if all device product IDs match the given platform types
		/// </summary>
		/// <param name="platformType">These device platform types must match.</param>
		/// <returns><c>true</c> if provided platform type(s) matches; otherwise, <c>false</c>.</returns>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected bool ContainsDevicePlatform(params string[] platformType)
		{
			return RcppUtil.ContainsDevicePlatform(DeviceArrayList, platformType);
		}

		/// <summary>
		/// Checks if all device product IDs match the given product ids
		/// </summary>
		/// <param name="pid">These product IDs must match.</param>
		/// <returns><c>true</c> if provided product id(s) matches; otherwise, <c>false</c>.</returns>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected bool ContainsProductID(params int[] pid)
		{
			return RcppUtil.ContainsProductID(DeviceArrayList, pid);
		}

		/// <summary>
		/// Checks if the given regex matches all device model names.
		/// </summary>
		/// <param name="regexPattern">The regex pattern.</param>
		/// <returns><c>true</c> if provided regex is matching all devices ; otherwise, <c>false</c>.</returns>
		protected bool DeviceModelRegexMatch(string regexPattern)
		{
			return RcppUtil.DeviceModelRegexMatch(DeviceArrayList, (regexPattern));
		}

		/// <summary>
		/// Checks if the firmware version of all selected devices is greater or equal than the given version
		/// </summary>
		/// <param name="version">The version that will be checked.</param>
		/// <returns><c>true</c> if firmware version is greater or equal than the provided version; otherwise, <c>false</c>.</returns>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected bool FwVersionBE(uint version)
		{
			// Compares the lowest firmware version among the selected devices.
			return RcppUtil.GetMinimalFirmwareVersion(DeviceArrayList) >= version;
		}

		/// <summary>
		/// Checks for update
		/// </summary>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void CheckForUpdate()
		{
			CheckUpdate.Check(CheckUpdate.CheckTimeEn.Now, CheckUpdate.ShowDialogEn.Always);
		}

		/// <summary>
		/// Mathes the ceiling.
		/// </summary>
		/// <param name = "value">The value.</param>
		/// <returns></returns>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected int MathCeiling(object value)
		{
			// Non-numeric input throws through Xdouble.
			return (int)Math.Ceiling(Xdouble(value));
		}

		/// <summary>
		/// Mathes the round.
		/// </summary>
		/// <param name = "value">The value.</param>
		/// <returns></returns>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected int MathRound(object value)
		{
			// Math.Round uses banker's rounding, so 2.5 gives 2 and 3.5 gives 4.
			return (int)Math.Round(Xdouble(value));
		}

		/// <summary>
		/// Execs the method.
		/// </summary>
		/// <param name="method">The method.</param>
		/// <param name="_params">The params.</param>
		/// <returns></returns>
		/// <exception cref="IndexOutOfRangeException">
		/// </exception>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected object ExecMethod(string method, params object[] _params)
		{
			// Uses the current control's CID as the path.
			return ExecMethod(CID, method, _params);
		}

		/// <summary>
		/// Execs the method.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="method">The method.</param>
		/// <param name="_params">The params.</param>
		/// <returns></returns>
		protected object ExecMethod(string path, string method, params object[] _params)
		{
			// C# locks are re-entrant, so this also works from inside a running script on the same
			// thread.
			lock (this)
			{
				return ExecMethodInternal(path, method, _params);
			}
		}

		private object ExecMethodInternal(string path, string method, params object[] _params)
		{
			// Needs a running call on the stack, because Peek throws on an empty stack.
			ExecParams par = m_execParamsStack.Peek();
			if (par == null)
			{
				return null;
			}

			IDynControl c = GetControlByCID(path);
			if ((c == null || c.Info == null || c.Info.CsSrc == null))
			{
				return null;
			}

			// Finds the script's original method name among the control's sources and maps it to
			// the generated HK_ name.
			ConfigXmlCsSrc csSrc = null;
			foreach (ConfigXmlCsSrc cs in c.Info.CsSrc.Values)
			{
				if ((cs.MethodNameOrig == method))
				{
					csSrc = cs;
					break;
				}
			}

			if ((csSrc == null))
			{
				Log(LoggingCategory.Error | LoggingCategory.Script, "ExecMethod: Path: " + path + ", method " + method + " not found");
				return null;
			}

			MethodInfo mi = null;
			if ((!m_generatedMethods.TryGetValue(csSrc.MethodNameHK, out mi)))
			{
				Log(LoggingCategory.Error | LoggingCategory.Script, "ExecMethod: Method " + csSrc.MethodNameHK + " not found");
				// A missing generated method returns boxed false, not the null returned for a
				// missing source entry.
				return false;
			}

			object returnObj = null;
			string parentCid = "";
			// The nested call's parent CID is the control itself when it is a group inside a group
			// or has no parent, and otherwise its parent's CID. Relative CIDs in the called method
			// resolve from there.
			if ((c is IDynControlGroup && c.ParentControl != null && c.ParentControl is IDynControlGroup))
			{
				parentCid = c.Info.AbsoluteCID;
			}
			else if ((c.ParentControl != null))
			{
				parentCid = c.ParentControl.Info.AbsoluteCID;
			}
			else
			{
				parentCid = c.Info.AbsoluteCID;
			}

			ExecParams execParams = new ExecParams(parentCid, c.Info.AbsoluteCID);
			m_execParamsStack.Push(execParams);
			try
			{
				// An Abort("SAVE") or an argument error raised inside a nested call is passed on to
				// the outer ExecuteGeneratedMethod. Every other exception is only logged here.
				returnObj = mi.Invoke(this, _params);
			}
			catch (TargetInvocationException tie) when (tie.InnerException is AbortSaveException || tie.InnerException is InvalidArgumentException)
			{
				// Rethrowing the unwrapped inner exception means the outer Invoke wraps it only
				// once, so the InnerException checks in ExecuteGeneratedMethod match it.
				throw tie.InnerException;
			}
			catch (Exception e)
			{
				CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "ConfigXmlLibBase.ExecMethod{methodInfo.Invoke}: " + e.Message);
			}
			finally
			{
				m_execParamsStack.Pop();
			}

			return returnObj;
		}

		/// <summary>
		/// Create value map for value?key..., i.e. "2=H.264,3=H.265" for "0x0CA3"
		/// </summary>
		/// <param name="val">The value that is evaluated.</param>
		/// <param name="key">The additional key.</param>
		/// <returns></returns>
		protected string CreateValueMap(string val, string key)
		{
			// Only the key "0x0CA3" is handled; other keys give "". Matching is by substring
			// anywhere in val, so "002,103" gives "2=H.264|259=H.265 (no B-Frames)".
			if ((string.IsNullOrEmpty(val)))
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();
			if ((key == "0x0CA3"))
			{
				if ((val.Contains("002")))
				{
					sb.Append("2=H.264");
				}

				if ((val.Contains("003")))
				{
					if ((sb.Length > 0))
					{
						sb.Append("|");
					}

					sb.Append("3=H.265");
				}

				if ((val.Contains("103")))
				{
					if ((sb.Length > 0))
					{
						sb.Append("|");
					}

					sb.Append("259=H.265 (no B-Frames)");
				}
			}

			return sb.ToString();
		}

		protected void ShowTelemetryFile()
		{
			string file = TelemetryLogger.LogfilePathName;
			// An empty file is created if it is missing, ignoring any errors, before the path is
			// handed to Process.Start.
			try
			{
				if ((!File.Exists(file)))
				{
					File.Create(file).Close();
				}
			}
			catch
			{
			}

			Process.Start(file);
		}

		/// <summary>
		/// Shows the dialog.
		/// </summary>
		/// <param name = "dialogName">Name of the dialog.</param>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		/// <param name = "par">Dialog params, refer to specific dialog documentation.</param>
		/// <returns>The dialog result.</returns>
		protected DialogResult ShowDialog(string dialogName, params object[] par)
		{
			// Pages that are neither Forms nor Web get Ignore and nothing is shown.
			if (m_parentControl.ConfigType == ConfigType.Forms)
			{
				return ShowDialogForms(dialogName, par);
			}
			else if (m_parentControl.ConfigType == ConfigType.Web)
			{
				return ShowDialogWeb(dialogName, par);
			}
			else
				return DialogResult.Ignore;
		}

		private DialogResult ShowDialogWeb(string dialogName, params object[] par)
		{
			// Nothing is displayed in Web mode. For MessageBox, par holds text, caption, buttons
			// and icon.
			if (dialogName == null || dialogName.Length == 0)
			{
				LogXError("parameter 'dialogName' is empty.");
			}

			switch (dialogName)
			{
				case "MessageBox":
					if (par == null || par.Length != 4)
					{
						LogXError("Dialog parameters count mismatch.");
					}

					var buttons = MessageBoxButtons.OK;
					var icon = MessageBoxIcon.Information;
					ParseMessageBoxItems(par, 2, ref buttons, ref icon);

					// Yes/No questions are answered Yes automatically. OK-type message boxes abort
					// the script with a ConfigServiceException carrying the translated text, which
					// ExecuteGeneratedMethod returns as the details message.
					if (buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel)
					{
						return DialogResult.Yes;
					}
					else if (buttons == MessageBoxButtons.OK || buttons == MessageBoxButtons.OKCancel)
					{
						throw new ConfigServiceException(ConfigServiceException.ExceptionType.OperationNotAllowed, tr(Xstring(par[0])));
					}
					break;
				case "ConflictingSettingsDialog":
					// The first option is chosen automatically.
					m_dialogResultSelectedIndex = 0;
					return DialogResult.OK;
			}

			return DialogResult.Ignore;
		}

		private DialogResult ShowDialogForms(string dialogName, params object[] par)
		{
			if (dialogName == null || dialogName.Length == 0)
			{
				LogXError("parameter 'dialogName' is empty.");
			}

			switch (dialogName)
			{
				case "MessageBox":
					{
						// Exactly four parameters are needed: text, caption, buttons and icon.
						// Text and caption are translated here.
						if (par == null || par.Length != 4)
						{
							LogXError("Dialog parameters count mismatch.");
						}

						MessageBoxButtons buttons = MessageBoxButtons.OK;
						MessageBoxIcon icon = MessageBoxIcon.Information;
						ParseMessageBoxItems(par, 2, ref buttons, ref icon);

						return TopMostMessageBox.Show(tr(Xstring(par[0])), tr(Xstring(par[1])), buttons, icon);
					}

				case "PictureAreaSelection":
					{
						// Only the VMD and BLC modes are accepted. The dialog opens after 100 ms
						// on the synchronizing thread, so this returns Ignore before the dialog
						// appears.
						if (par == null || par.Length != 1)
						{
							LogXError("Dialog parameters count mismatch.");
						}

						string mode = Xstring(par[0]);
						switch (mode)
						{
							case "VMD":
							case "BLC":
								break;
							default:
								LogXError("Invalid dialog parameter: " + mode);
								break;
						}

						if (Devices.Count > 0)
						{
							Task.Delay(100).ContinueWith(t => DialogTimerEventProcessor(new PictureAreaSelection(Devices.First(), mode)));
						}

						break;
					}

				case "Snapshot":
					{
						if (par == null || par.Length < 1)
						{
							LogXError("Dialog parameters count mismatch.");
						}

						// par[0] is the stream. An optional second value "TemporaryPTZControl"
						// turns on temporary PTZ control.
						int stream = Xint(par[0]);
						bool temporaryPTZControl = false;
						if (par.Length > 1 && Xstring(par[1]) == "TemporaryPTZControl")
						{
							temporaryPTZControl = true;
						}

						if (Devices.Count > 0)
						{
							LiveVideoDialogLoader.Load(Devices.First(), stream, LiveVideoDialog.EncoderType.One, true, false, temporaryPTZControl);
						}

						break;
					}

				case "ToolbarEditorDialog":
					ToolbarEditorDialog toolbarEditorDialog = null;
					if (GlobalState.Instance != null && GlobalState.Instance.MainWindow != null)
					{
						// A first parameter of "expert" opens the editor in expert mode.
						toolbarEditorDialog = new ToolbarEditorDialog(GlobalState.Instance.MainWindow.MainNavigation, par.Length > 0 && par.FirstOrDefault().ToString() == "expert");
					}

					if (toolbarEditorDialog != null)
					{
						Task.Delay(100).ContinueWith(t => DialogTimerEventProcessor(toolbarEditorDialog));
					}

					break;
				case "WebBrowserDialog":
					if (par == null || par.Length < 1)
					{
						LogXError("Dialog parameters count mismatch.");
					}

					// par[0] is the URL, and "WindowState=Maximized" as a second parameter
					// maximizes the window. Navigation starts in DialogTimerEventProcessor just
					// before the dialog is shown.
					WebBrowserDialog webBrowserDialog = new WebBrowserDialog();
					webBrowserDialog.Text = "";
					webBrowserDialog.URL = Xstring(par[0]);

					if (par.Length > 1)
					{
						string param = Xstring(par[1]);
						if (param == "WindowState=Maximized")
						{
							webBrowserDialog.WindowState = FormWindowState.Maximized;
						}
					}

					Task.Delay(100).ContinueWith(t => DialogTimerEventProcessor(webBrowserDialog));
					break;

				case "ConflictingSettingsDialog":
					// Shown modally at once. The chosen index is stored only on OK, and the dialog
					// result is returned to the script.
					ComboBoxDialog conflictingSettingsDialog = InfoText.CreateConflictingSettingsDialog();
					conflictingSettingsDialog.TopMost = true;
					conflictingSettingsDialog.Width = 450;
					conflictingSettingsDialog.Height = 210;
					var result = conflictingSettingsDialog.ShowDialog();
					if (result == DialogResult.OK)
					{
						m_dialogResultSelectedIndex = conflictingSettingsDialog.SelectedIndex;
					}

					conflictingSettingsDialog.Dispose();
					return result;

				case "PasswordManagementDialog":
					PasswordManagementDialog.LoadDialog();
					break;
				case "AppPasswordDialog":
					AppPassword.ShowDialog();
					break;

				case "ShowUploadImageDialog":
					// Needs exactly two parameters; otherwise nothing is shown.
					if (par == null || par.Length != 2)
					{
						break;
					}

					DeviceTools.ShowUploadImageDialog(Devices, (GlobalState.Instance != null && GlobalState.Instance.MainWindow != null ? GlobalState.Instance.MainWindow : null), Xstring(par[0]), Xstring(par[1]));

					break;

				default:
					// Unknown dialog names throw through LogXError.
					LogXError("Dialog '" + dialogName + "' not supported.");
					break;
			}

			return DialogResult.Ignore;
		}

		protected void SelectPage(string pageName)
		{
			// Only Forms pages can switch pages. The first page with the given name is selected
			// and its tab activated.
			if ((m_parentControl is FormsDynTabPage))
			{
				FormsDynTabPage counterpartTabPage = m_parentControl as FormsDynTabPage;
				if (counterpartTabPage.DynTabControl.ConfigXml == null || counterpartTabPage.DynTabControl.ConfigXml.ConfigXmlPages == null)
				{
					return;
				}

				foreach (ConfigXmlPage cp in counterpartTabPage.DynTabControl.ConfigXml.ConfigXmlPages)
				{
					if ((cp.Name == pageName))
					{
						counterpartTabPage.DynTabControl.SelectedPageAbsoluteCID = cp.AbsoluteCID;
						counterpartTabPage.DynTabControl.CreateActivateLastSelectedTabPage();
						return;
					}
				}
			}
		}

		protected void Abort(string par)
		{
			string p = Xstring(par);
			// "SAVE" throws out of the script, and ExecuteGeneratedMethod reports that as Aborted;
			// any other text is only logged.
			if ((p == "SAVE"))
			{
				throw new AbortSaveException();
			}

			Log(LoggingCategory.Error | LoggingCategory.Script, "Invalid param " + p + "\" in method Abort.");
		}

		/// <summary>
		/// Applies pending network settings, then follows a possible address change. It runs only
		/// when the $DevCap.NetDynamic system value is true. A target is tracked only when exactly
		/// one RCP device is selected.
		/// </summary>
		protected void ApplyNetworkSettings(string oldIPv4, string oldIPv6)
		{
			if (!GetSysValBool("$DevCap.NetDynamic"))
			{
				return;
			}

			string[] oldIPArray = new string[] { oldIPv4, oldIPv6 };
			RcppDevice targetDevice = (Devices.Count == 1 ? Devices.FirstOrDefault() : null) as RcppDevice;
			// On response, each old address equal to the device's current URL address is compared
			// with the value now held for its paired tag. If that address changed, the device URL
			// is updated and the page reloads. Otherwise a network scan runs after one second and
			// the page reloads when the scan finishes.
			var onSetIP = new Device.ValueResponseEvent((string id, object v, ValueOptions vo) =>
				{
					Url originalURL = null;
					if (targetDevice != null)
						for (int i = 0; i < oldIPArray.Length; ++i)
							if (targetDevice.URL.IpAddress == oldIPArray[i])
							{
								RcpPlusValue ipValue = targetDevice.GetDeviceValue(TagCodes[i]);
								var newIP = ipValue?.GetString(0);
								if (null != newIP && oldIPArray[i] != newIP)
								{
									originalURL = targetDevice.URL.Clone();
									originalURL.IpAddress = newIP;
								}
							}

					if (null != originalURL)
					{
						NetworkScanRcpPlusDevices.UpdateIPaddress(targetDevice, originalURL);
						m_parentControl?.LoadValues();
					}
					else
					// update the requested device
					Task.Delay(1000).ContinueWith(x =>
							{
								NetworkScanRcpPlusDevices.NetworkScanDoneEvent onDone = null;
								// The handler unsubscribes itself on first completion, so each
								// scan reloads the page once.
								onDone = done =>
								{
									NetworkScanRcpPlusDevices.networkScanDone -= onDone;
									m_parentControl?.LoadValues();
								};
								NetworkScanRcpPlusDevices.networkScanDone += onDone;
								NetworkScanRcpPlusDevices.Scan();
							});
				});

			// The apply command is sent with value 1 through the protocol manager responsible for
			// it.
			m_parentControl.IResourceView.ProtocolManagerCollection.GetProtocolManager(ApplyCmd).SaveValue(1, ApplyCmd, new ValueOptions(GetControlByCID(CID), onSetIP));
		}

		/// <summary>
		/// Example: "Line1\\nLine2" gets a real newline, is translated in the current control's
		/// context with surrounding quotes removed, and ends as "Line1\r\nLine2". Normalizing CRLF
		/// to LF first keeps existing CRLF from turning into CR CR LF.
		/// </summary>
		protected string tr(string val)
		{
			val = val.Replace("\\n", "\n");
			IDynControl c = GetControlByCID(CID);
			string s = Translator.Translate(c.Info.TranslationContext, (val).Trim('"'));
			s = s.Replace("\r\n", "\n");
			return s.Replace("\n", "\r\n");
		}

		/// <summary>
		/// Executes the application with the specified arguments.
		/// </summary>
		/// <param name="app">The application.</param>
		/// <param name="par">The arguments.</param>
		protected void ExecApp(string app, params string[] par)
		{
			// The keywords AsAdmin, Block and UseShellExecute are taken out of par as flags, and
			// everything else is an argument. AsAdmin also forces shell execute, because the runas
			// verb needs it.
			bool useShellExecute = false;
			bool asAdmin = false;
			bool block = false;
			List<string> args = new List<string>();
			foreach (string c in par)
			{
				switch (c)
				{
					case "AsAdmin":
						asAdmin = true;
						useShellExecute = true;
						break;
					case "Block":
						block = true;
						break;
					case "UseShellExecute":
						useShellExecute = true;
						break;
					default:
						args.Add(c);
						break;
				}
			}

			string argsStr = "";
			bool useBlankParams = false;
			bool nextUserPass = false;
			// This special app name is replaced by a path from the system values and requires
			// exactly one selected device, whose host, user name and password become the
			// arguments. A missing path or a different device count ends without starting
			// anything.
			if ((app == "divar_ct_exe"))
			{
				object tmp = GetSysVal("$divar_ct_exe");
				if ((tmp == null))
				{
					return;
				}

				app = (tmp.ToString());
				if ((Devices.Count != 1))
				{
					return;
				}

				var dev = Devices.First();
				argsStr = $"/h{dev.URL.ID}/u{dev.URL.Username}/p{SecureStringTools.GetString(dev.URL.SecurePassword)}";
				useShellExecute = true;
			}

			// Arguments are normally joined with a leading space. "_bp_" makes the next argument
			// attach without a space, and after "/u" or "/p" that next argument is also put in
			// double quotes. Example: "/u", "_bp_", "admin" gives a space, /u, then admin in
			// quotes with no gap.
			for (int i = 0; (i < args.Count); i++)
			{
				switch (args[i])
				{
					case "_bp_":
						useBlankParams = true;
						continue;
					case "/u":
					case "/p":
						nextUserPass = true;
						break;
				}

				if (useBlankParams)
				{
					if (nextUserPass)
					{
						nextUserPass = false;
						if ((args[i].Length > 0))
						{
							argsStr += "\"" + args[i] + "\"";
						}
					}
					else
					{
						argsStr += args[i];
					}
				}
				else
				{
					argsStr += " " + args[i];
				}

				useBlankParams = false;
			}

			Process proc = new Process();
			// "current" starts this application's own executable.
			if ((app == "current"))
			{
				app = Application.ExecutablePath;
			}

			proc.StartInfo.FileName = app;
			if (asAdmin)
			{
				proc.StartInfo.Verb = "runas";
			}

			proc.StartInfo.Arguments = argsStr;
			proc.StartInfo.UseShellExecute = useShellExecute;
			// Runs started as admin may show a window; other runs are created without one.
			if (!asAdmin)
			{
				proc.StartInfo.CreateNoWindow = true;
			}

			// Output and error are redirected only without shell execute, because redirection
			// requires UseShellExecute to be false.
			if (!useShellExecute)
			{
				proc.StartInfo.RedirectStandardOutput = true;
				proc.StartInfo.RedirectStandardError = true;
			}

			ProcessExecutorCollection.Add(proc).Start();
			// Block waits for the process to exit, so the script and the lock it holds wait as
			// well.
			if (block)
			{
				proc.WaitForExit();
			}
		}

		/// <summary>
		/// Sets the visibility of the specified CIDs.
		/// </summary>
		/// <param name="_visible">Set visible.</param>
		/// <param name="cids">The cids.</param>
		/// <exception cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.ConfigXmlLibBase.InvalidArgumentException"></exception>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void Visible(bool _visible, params string[] cids)
		{
			// Drawing is suspended around the changes and resumed afterwards, but only when a
			// control group is among the targets.
			bool groupSelected = cids.Any(x => GetControlByCID(x) is IControlGroup);
			if (groupSelected)
			{
				m_parentControl.SuspendDrawing();
			}

			foreach (string c in cids)
			{
				IDynControl ctrl = GetControlByCID(c);
				ctrl.Visible = _visible;
			}

			if (groupSelected)
			{
				m_parentControl.ResumeDrawing();
			}
		}

		/// <summary>
		/// Enables the specified CIDs.
		/// </summary>
		/// <param name="on">The value.</param>
		/// <param name="cids">The cids.</param>
		/// <exception cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.ConfigXmlLibBase.InvalidArgumentException"></exception>
		/// <seealso cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.IConfigXmlLib"/>
		/// ///
		protected void Enable(object on, params string[] cids)
		{
			// Accepts any value Xbool understands, such as "1" or "yes".
			Enable(Xbool(on), cids);
		}

		protected void Enable(bool _enable, params string[] cids)
		{
			foreach (string c in cids)
			{
				// CIDs starting with '$' are pseudo-targets: the set button, the main window, the
				// Forms tab control and the whole page. Unknown ones are ignored, and $tabcontrol
				// is skipped on non-Forms pages.
				if ((c[0] == '$'))
				{
					switch ((c))
					{
						case "$buttonset":
							m_parentControl.ButtonSetEnabled = _enable;
							break;
						case "$mainwindow":
							if (GlobalState.Instance == null || GlobalState.Instance.MainWindow == null) break;
							GlobalState.Instance.MainWindow.Enabled = _enable;
							break;
						case "$tabcontrol":
							if ((!(m_parentControl is FormsDynTabPage)))
							{
								continue;
							}

							FormsDynTabPage tab = m_parentControl as FormsDynTabPage;
							if (tab == null || tab.DynTabControl == null) break;

							var fTab = (tab.DynTabControl as Controls.DynLayout.FormsDynTabControl);
							fTab.FormsControlEnabled = _enable;
							break;
						case "$page":
							m_parentControl.EnableValue("", _enable);
							break;
					}
				}
				else
				{
					m_parentControl.EnableValue(AbsoluteCID(c), _enable);
				}
			}
		}

		/// <summary>
		/// Converts the specified srcType to destType.
		/// </summary>
		/// <param name="parValue">The value to convert.</param>
		/// <param name="parSrcType">The parameter source Type.</param>
		/// <param name="destType">The Target Type.</param>
		protected string ConvertTo(object parValue, string parSrcType, string destType)
		{
			// Supports int or uint to asciihex, utf8 to unicode, and unicode to utf8. Example: int
			// 255 gives "000000FF" and int -1 gives "FFFFFFFF". Unknown types and failed
			// conversions throw through LogXError.
			string targetType = Xstring(destType);
			switch ((targetType))
			{
				case "asciihex":
					switch ((parSrcType))
					{
						case "int":
							try
							{
								var v = System.Convert.ToInt32(parValue);
								return string.Format("{0:X8}", v);
							}
							catch (Exception ie)
							{
								LogXError(ie.Message);
							}

							break;
						case "uint":
							try
							{
								var v = System.Convert.ToUInt32(parValue);
								return string.Format("{0:X8}", v);
							}
							catch (Exception ie)
							{
								LogXError(ie.Message);
							}

							break;
						default:
							LogXError("Unknown source type " + parSrcType);
							break;
					}

					break;
				case "unicode":
					switch ((parSrcType))
					{
						case "utf8":
							return Garnerex.DormeTra.ConfigManager.Shared.Converters.Unicode.UnicodeConverter.DefaultToUTF8(Xstring(parValue));
						default:
							LogXError("Unknown source type " + parSrcType);
							break;
					}

					break;
				case "utf8":
					switch ((parSrcType))
					{
						case "unicode":
							return Garnerex.DormeTra.ConfigManager.Shared.Converters.Unicode.UnicodeConverter.UTF8ToDefault(Xstring(parValue));
						default:
							LogXError("Unknown source type " + parSrcType);
							break;
					}

					break;
				default:
					LogXError("Unknown dest type " + destType);
					break;
			}

			return null;
		}

		/// <summary>
		/// Opens a url in browser
		/// </summary>
		/// <param name="url"></param>
		protected void OpenInBrowser(string url)
		{
			DeviceTools.ShowInWebBrowser(url);
		}

		/// <summary>
		/// Opens a url in browser
		/// </summary>
		/// <param name="url"></param>
		/// <param name="suffix"></param>
		protected void OpenInBrowser(string url, string suffix)
		{
			DeviceTools.ShowInWebBrowser(NetUtil.Combine(url, suffix));
		}

		protected void Save()
		{
			// Debounced: the page's values are saved one second after the last Save, on the
			// synchronizing thread. Schedule keeps only one task, so a SEL_DEVICES reload
			// requested within that second replaces the pending save, and the other way round.
			Schedule(TimerTasks.SaveSettingsOfSelectedDevices);
		}
		/// <summary>
		/// SD-card video resolution value-map for non standard aspect ratios
		/// </summary>
		/// <param name="key">Key for isWidescreen.</param>
		/// <returns>Returns value map.</returns>
		protected string SdVideoResolutions(string key)
		{
			// "wd" in any letter case selects 16:9 resolutions.
			var is16To9 = key.Equals("wd", StringComparison.InvariantCultureIgnoreCase);
			return DynLayoutTools.GetVideoResolutions(1, is16To9, m_parentControl.IResourceView.Targets.Cameras);
		}

		protected void RestartApp(int seconds)
		{
			try
			{
				// A new instance is started with a --wait argument before the main window closes.
				// Any failure shows an error box instead.
				Process.Start(Application.ExecutablePath, $"--wait {seconds}");
				GlobalState.Instance.MainWindow.Close();
			}
			catch (Exception e)
			{
				TopMostMessageBox.Show(tr("Error restarting application: ") + e.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		protected string[] GetSealingStatus()
		{
			// Reads the sealing status of every device; if any device lacks the value, the result
			// is null. Otherwise it returns a text and a second string ("Check_green" or
			// "StateErrorRed_24").
			string[] retValue = new string[2];
			Int32ValueContainer status = new Int32ValueContainer();
			UInt32ValueContainer timestamp = new UInt32ValueContainer();
			RcpPlusValue v = null;
			foreach (IDevice d in Devices)
			{
				v = d.GetDeviceValue(0xC8C);
				if ((v == null))
				{
					return null;
				}

				ConfConfigSealingStatus s = new ConfConfigSealingStatus(v.GetByteArray(0));
				status.Value = (byte)s.Status;
				timestamp.Value = s.SealSetTimestamp;
			}

			// Differing statuses give the multiple marker and an empty second entry.
			if (status.MultipleValue)
			{
				retValue[0] = Britetec.VidosLite.ConfigManager.DynLayout.Translations.Multiple;
				retValue[1] = "";
			}
			else
			{
				string time = "";
				if (timestamp.MultipleValue)
				{
					time = Britetec.VidosLite.ConfigManager.DynLayout.Translations.Multiple;
				}
				else
				{
					// The timestamp counts seconds from the base DateTime constructed here, so
					// 86400 adds one day. The result is formatted in the current culture.
					TimeSpan sinceEpoch = TimeSpan.FromSeconds(timestamp.Value);
					time = new DateTime(2000, 1, 1, 0, 0, 0).AddTicks(sinceEpoch.Ticks).ToString();
				}

				// Status values other than 0, 1 and 2 leave both entries null.
				if (status.Value == 0)
				{
					retValue[0] = "";
					retValue[1] = "";
				}
				else if (status.Value == 1)
				{
					retValue[0] = string.Format(Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.CmLogging.SealValid, time);
					retValue[1] = ("Check_green");
				}
				else if (status.Value == 2)
				{
					retValue[0] = string.Format(Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.CmLogging.SealBroken, time);
					retValue[1] = ("StateErrorRed_24");
				}
			}

			return retValue;
		}

		protected void AskFactoryDefault()
		{
			// Asks twice, and the second text depends on whether any device passes IsSstDevice. In
			// Web mode ShowDialogWeb answers both questions Yes automatically.
			DialogResult result = ShowDialog("MessageBox", InfoText.SettingToFactoryDefaults, tr("Warning"), "YesNo", "Warning");
			if ((result == DialogResult.Yes))
			{
				string message = null;
				int sst_die_cam = 0;
				foreach (IDevice d in Devices)
				{
					if (DynLayoutTools.IsSstDevice(d))
					{
						sst_die_cam++;
					}
				}

				if (sst_die_cam > 0)
				{
					message = "This action will delete all 3rd party apps and reset all settings to defaults (incl. network settings).\nThe device restarts automatically.";
				}
				else
				{
					message = "This action will reset all settings to defaults (incl. network settings).\nThe device restarts automatically.";
				}

				// The text is translated inside ShowDialogForms, which applies tr to the first
				// parameter.
				DialogResult result2 = ShowDialog("MessageBox", message, tr("Warning"), "YesNo", "Warning");
				if ((result2 == DialogResult.Yes))
				{
					SetDeviceToFactoryDefaults();
				}
			}
		}

		protected string GetTooltipStringRestoreSettings()
		{
			return tr("This will restore all settings to defaults except network settings. After this action the service-level password has to be reconfigured.");
		}

		protected string GetTooltipStringFactoryDefault()
		{
			// The tooltip mentions deleting third-party apps when any selected device passes
			// IsSstDevice.
			int sst_die_cam = 0;
			foreach (IDevice d in Devices)
			{
				if (DynLayoutTools.IsSstDevice(d))
				{
					sst_die_cam++;
				}
			}

			if (sst_die_cam > 0)
			{
				return tr("This will delete all 3rd party apps and restore all settings to defaults (incl. passwords and network settings) After this action the service-level password has to be reconfigured.");
			}

			return tr("This will restore all settings to defaults (incl. passwords and network settings) After this action the service-level password has to be reconfigured.");
		}

		/// <summary>
		/// Converts to int32.
		/// </summary>
		/// <param name="objectToConvert">The value.</param>
		/// <returns></returns>
		public int ConvertToInt32(object objectToConvert)
		{
			// Null and empty strings give 0, integer text parses directly, and everything else
			// goes through Convert.ToInt32, where failures give 0. Example: "12.7" gives 0, while
			// the double 12.7 gives 13.
			if ((objectToConvert == null))
			{
				return 0;
			}

			int nVal = 0;
			if (objectToConvert is string)
			{
				if ((string.IsNullOrEmpty(objectToConvert as string)))
				{
					return nVal;
				}

				if (int.TryParse((objectToConvert as string), out nVal))
				{
					return nVal;
				}
			}

			try
			{
				nVal = Convert.ToInt32(objectToConvert);
			}
			catch
			{
				return 0;
			}

			return nVal;
		}

		/// <summary>
		/// Converts to boolean.
		/// </summary>
		/// <param name="val">The val.</param>
		/// <returns></returns>
		public bool ConvertToBool(object val)
		{
			// Unlike Xbool, "1" is not true here: bool.TryParse fails and Convert.ToBoolean
			// throws, so the result is false. The int 1, however, gives true.
			if ((val == null))
			{
				return false;
			}

			bool nVal = false;
			if (val is string)
			{
				if ((string.IsNullOrEmpty(val as string)))
				{
					return nVal;
				}

				if (bool.TryParse((val as string), out nVal))
				{
					return nVal;
				}
			}

			try
			{
				nVal = Convert.ToBoolean(val);
			}
			catch
			{
				return false;
			}

			return nVal;
		}

		/// <summary>
		/// Converts to byte.
		/// </summary>
		/// <param name="val">The val.</param>
		/// <returns></returns>
		public byte ConvertToByte(object val)
		{
			// Values out of range or not convertible give 0; for example, 256 gives 0.
			if ((val == null))
			{
				return 0;
			}

			byte nVal = 0;
			try
			{
				nVal = Convert.ToByte(val);
			}
			catch
			{
				return 0;
			}

			return nVal;
		}

		/// <summary>
		/// CID one level up
		/// </summary>
		/// <returns></returns>
		public string LevelUp()
		{
			// Removes the last '/' segment of the current parent CID, so "/a/b/c" gives "/a/b". A
			// CID without '/' comes back unchanged.
			ExecParams par = m_execParamsStack.Peek();
			int lastIndex = par.m_parentCID.LastIndexOf("/");
			if ((lastIndex != -1))
			{
				return par.m_parentCID.Substring(0, lastIndex);
			}

			return par.m_parentCID;
		}

		/// <summary>
		/// CIDs starting with '/' are already absolute. Others are resolved against the parent CID
		/// of the running call.
		/// </summary>
		private string AbsoluteCID(string cid)
		{
			if ((!string.IsNullOrEmpty(cid) && cid[0] == '/'))
			{
				return cid;
			}

			ExecParams par = m_execParamsStack.Peek();
			return DynControlInstanceInfo.ToAbsoluteCID(par.m_parentCID, cid);
		}

		/// <summary>
		/// A null CID throws. A missing control is logged without throwing; with useDefault true it
		/// is replaced by a DummyDynControl attached to the page, so callers keep working on a
		/// dummy. With useDefault false the result is null.
		/// </summary>
		private IDynControl GetControlByCID(string cid, bool useDefault = true)
		{
			if ((cid == null))
			{
				LogXError("GetControlByCID(null)", 2);
			}

			IDynControl c = m_parentControl.GetControlByCID(AbsoluteCID(cid));
			if ((c == null))
			{
				if ((useDefault))
				{
					string msg = "GetControlByCID(" + cid + ") not found";
					LogXError(msg, 2, false);
					c = new DummyDynControl();
					c.Info.IDynParentControl = m_parentControl;
				}
			}

			return c;
		}

		private string GetValueByCID(string cid)
		{
			IDynControl c = GetControlByCID(cid);
			if ((c == null))
			{
				LogXError("GetValueByCID(" + cid + ") not found", 2);
			}

			return c.ValueString;
		}

		private string GetStringValueByCID(string cid)
		{
			// A null value becomes an empty string.
			object val = GetValueByCID(cid);
			if ((val == null))
			{
				return "";
			}

			return val.ToString();
		}

		protected void Print(object msg)
		{
			if (msg == null)
			{
				return;
			}

			Log(LoggingCategory.Script, msg.ToString());
		}

		/// <summary>
		/// par[startIndex] names the buttons and par[startIndex + 1] the icon; unknown names throw
		/// through LogXError.
		/// </summary>
		private void ParseMessageBoxItems(object[] par, int startIndex, ref MessageBoxButtons buttns, ref MessageBoxIcon icon)
		{
			switch (Xstring(par[startIndex]))
			{
				case "OK":
					buttns = MessageBoxButtons.OK;
					break;
				case "OKCancel":
					buttns = MessageBoxButtons.OKCancel;
					break;
				case "YesNo":
					buttns = MessageBoxButtons.YesNo;
					break;
				default:
					LogXError("Unknown parameter buttons: " + Xstring(par[startIndex]));
					break;
			}

			switch (Xstring(par[startIndex + 1]))
			{
				case "Asterisk":
					icon = MessageBoxIcon.Asterisk;
					break;
				case "Error":
					icon = MessageBoxIcon.Error;
					break;
				case "Exclamation":
					icon = MessageBoxIcon.Exclamation;
					break;
				case "Information":
					icon = MessageBoxIcon.Information;
					break;
				case "None":
					icon = MessageBoxIcon.None;
					break;
				case "Question":
					icon = MessageBoxIcon.Question;
					break;
				case "Stop":
					icon = MessageBoxIcon.Stop;
					break;
				case "Warning":
					icon = MessageBoxIcon.Warning;
					break;
				default:
					LogXError("Unknown parameter icon: " + Xstring(par[startIndex + 1]));
					break;
			}
		}

		/// <summary>
		/// Logs the X error.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="subLevel">The sub level.</param>
		/// <param name="error">if set to<c>true</c> [error].</param>
		/// <exception cref="Britetec.VidosLite.ConfigManager.ConfigXmlLib.ConfigXmlLibBase.InvalidArgumentException"></exception>
		private void LogXError(string message, int subLevel = 1, bool error = true)
		{
			// Frame 0 is LogXError, frame subLevel is the reporting method, and frame subLevel + 1
			// is its caller, whose name is cut from its last '_'. Example: Xint passes 2, so a
			// failing GetInt inside HK_A_B logs GetInt's signature "called by _B".
			var trace = new StackTrace();
			var frames = trace.GetFrames();
			string name = frames[subLevel + 1].GetMethod().Name;
			int index = name.LastIndexOf('_');
			if ((index > 0))
			{
				name = name.Substring(index);
			}

			LoggingCategory cat = error ? LoggingCategory.Error | LoggingCategory.Script : LoggingCategory.Script;
			Log(cat, frames[subLevel].GetMethod() + " called by " + name + " : " + message);
			// Errors end the script by throwing InvalidArgumentException; warnings only log.
			if (error)
			{
				throw new InvalidArgumentException();
			}
		}

		private object Log(LoggingCategory cat, string msg)
		{
			// Returns null so that callers can write return Log(...) to return null.
			return Log(cat, m_execParamsStack.Peek(), msg);
		}

		private object Log(LoggingCategory cat, ExecParams execParams, string msg)
		{
			string s = "ConfigXmlLib: ";
			if (execParams != null && execParams.CID.Length > 0)
			{
				s = s + "CID: " + execParams.CID + ", ";
			}

			CmLog.Log(cat, (s + msg));
			return null;
		}

		private int Xint(object o)
		{
			// Null or unconvertible input throws InvalidArgumentException via LogXError, and the
			// log names the caller of Xint.
			if ((o == null))
			{
				LogXError("int parameter is null", 2);
			}

			try
			{
				return System.Convert.ToInt32(o);
			}
			catch (Exception e)
			{
				LogXError("Cannot convert \"" + o.ToString() + "\" to int. Excetpion (" + e.Message + ")", 2);
				throw new InvalidArgumentException();
			}
		}

		private double Xdouble(object o)
		{
			if ((o == null))
			{
				LogXError("double parameter is null", 2);
			}

			try
			{
				return System.Convert.ToDouble(o);
			}
			catch (Exception e)
			{
				LogXError("Cannot convert \"" + o.ToString() + "\" to double. Excetpion (" + e.Message + ")", 2);
				throw new InvalidArgumentException();
			}
		}

		private decimal Xdecimal(object o)
		{
			if ((o == null))
			{
				LogXError("decimal parameter is null", 2);
			}

			try
			{
				return System.Convert.ToDecimal(o);
			}
			catch (Exception e)
			{
				LogXError("Cannot convert \"" + o.ToString() + "\" to decimal. Excetpion (" + e.Message + ")", 2);
				throw new InvalidArgumentException();
			}
		}

		private bool Xbool(object o)
		{
			if ((o == null))
			{
				LogXError("bool parameter is null", 2);
			}

			if ((o is string))
			{
				return trueStrings.Contains(o.ToString().ToLower());
			}

			// Values that are not strings go through GuardedConvert.ToBoolean.
			return GuardedConvert.ToBoolean(o);
		}

		private string Xstring(object o)
		{
			if ((o == null))
			{
				LogXError("string parameter is null", 2);
			}

			try
			{
				return o.ToString();
			}
			catch (Exception e)
			{
				LogXError("string parameter " + e.Message, 2);
				throw new InvalidArgumentException();
			}
		}

		private object Xobject(object o)
		{
			if ((o == null))
			{
				LogXError("Parameter is null", 2);
			}

			return o;
		}

		/// <summary>
		/// Schedule the task(method) to be executed.
		/// </summary>
		/// <param name="task"></param>
		private void Schedule(TimerTasks task)
		{
			// The timer is created once and raises Elapsed through
			// DeviceManager.SynchronizingObject. Every call restarts it, so calls at 0 s and 0.5 s
			// run the task once, at 1.5 s. Only the last scheduled task runs.
			if ((m_allPurposeTimer == null))
			{
				m_allPurposeTimer = new Timer();
				m_allPurposeTimer.Interval = 1000; // save after 1 second
				m_allPurposeTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
				m_allPurposeTimer.Elapsed += AllPurposeTimerEventProcessor;
			}
			else
			{
				m_allPurposeTimer.Stop();
			}

			m_allPurposeTimerTask = task;
			m_allPurposeTimer.Start(); // restart interval
		}

		/// <summary>
		/// Executes the scheduled task when the timer elapses.
		/// </summary>
		private void AllPurposeTimerEventProcessor(object myObject, ElapsedEventArgs myEventArgs)
		{
			if ((m_allPurposeTimer != null))
			{
				// The timer auto-resets, so it is stopped first to make the task run once.
				m_allPurposeTimer.Stop();
			}

			if ((m_shutdown))
			{
				return;
			}

			switch ((m_allPurposeTimerTask))
			{
				case TimerTasks.SaveSettingsOfSelectedDevices:
					m_parentControl.SaveValues();
					break;
				case TimerTasks.ReloadSelectedDevices:
					IResourceView iResourceView = (GlobalState.Instance != null && GlobalState.Instance.MainViewResource != null ? GlobalState.Instance.MainViewResource.GetSelectedIResourceView() : null);
					if ((iResourceView != null))
					{
						iResourceView.Reload();
					}

					break;
			}
		}

		private void InitReloadTimer()
		{
			// No synchronizing object is set, so Elapsed runs on a thread-pool thread. That is why
			// control reloads are marshalled through Sync.BeginInvoke.
			m_reloadTimer.Interval = 200;
			m_reloadTimer.AutoReset = true;
			m_reloadTimer.Elapsed += m_reloadTimer_Elapsed;
		}

		/// <summary>
		/// Shutdowns this instance.
		/// </summary>
		public void Shutdown()
		{
			// Later ticks of the all-purpose timer return early because of the flag, and the timer
			// itself is stopped.
			m_shutdown = true;
			if ((m_allPurposeTimer != null))
			{
				m_allPurposeTimer.Stop();
			}
		}

		/// <summary>
		/// Shows the dialog on the synchronizing thread (must run synchronized).
		/// </summary>
		/// <param name="form"></param>
		private void DialogTimerEventProcessor(Form form)
		{
			// When called from the Task.Delay continuation, this re-posts itself to the
			// synchronizing thread so the form is shown there.
			if ((DeviceManager.SynchronizingObject.InvokeRequired))
			{
				DeviceManager.SynchronizingObject.BeginInvoke(new Action(() => DialogTimerEventProcessor(form)));
				return;
			}

			if ((m_shutdown))
			{
				return;
			}

			if (form != null)
			{
				if (form.GetType() == typeof(Britetec.VidosLite.ConfigManager.Dialogs.WebBrowserDialog))
				{
					WebBrowserDialog webBrowserDialog = (WebBrowserDialog)form;
					// A web dialog starts navigating before it is shown.
					webBrowserDialog.Navigate();
				}

				form.StartPosition = FormStartPosition.CenterParent;
				// Shown modally and disposed once it closes.
				form.ShowDialog();
				form.Dispose();
			}
		}

		private void m_reloadTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			var now = DateTime.Now;
			lock (m_delayedReloads)
			{
				// Due entries are copied and removed before acting, so the dictionary is not
				// changed while it is being enumerated. Entries that are not yet due stay for
				// later ticks.
				List<KeyValuePair<object, DateTime>> toReload = new List<KeyValuePair<object, DateTime>>(m_delayedReloads.Where(x => x.Value <= now));
				toReload.ForEach(x => m_delayedReloads.Remove(x.Key));
				foreach (var p in toReload)
				{
					if (p.Key is LogicDynTabPage)
					{
						(p.Key as LogicDynTabPage).LoadValues();
					}
					else if (p.Key is IDynControl)
					{
						var info = (p.Key as IDynControl).Info;
						// Control reloads are posted to the owning page's thread.
						info.IDynParentControl.Sync.BeginInvoke(new Action(() =>
							{
								info.IDynParentControl.LoadValueByCID(new string[] { info.AbsoluteCID });
							}));
					}
					else if (p.Key is string && p.Key.ToString() == "SEL_DEVICES")
					{
						// SEL_DEVICES goes through the one-second debounce and replaces any
						// pending save.
						Schedule(TimerTasks.ReloadSelectedDevices);
					}
				}
			}
		}
	}
}

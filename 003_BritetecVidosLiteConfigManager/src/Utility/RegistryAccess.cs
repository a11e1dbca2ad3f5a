/*
 * Reads and writes Windows registry values addressed by one path string. ParsePath splits the path
 * into a type tag, a root hive, a subkey and a value name. GetRegistryKey opens the subkey under
 * the matching hive: read-only for GetValue, and writable, created if missing, for SetValue. Every
 * failure becomes the default value or false instead of an exception.
 */
using System;
using Microsoft.Win32;

namespace Britetec.VidosLite.ConfigManager.Utility
{
	/// <summary>
	/// RegistryAccess
	/// </summary>
	public class RegistryAccess
	{
		public RegistryAccess()
		{
		}

		//// summary:
		//// Read Windows registry
		////
		//// parameters:
		//// path: info for registry access
		//// path scheme:
		//// winreg:\[(int) | (string)]<HKEY_XXX>\<SubKey>\KeyValue
		//// defVal: default return value

		public static string GetValue(string path, string defVal)
		{
			string dataType = "";
			string rootKey = "";
			string subKey = "";
			string valKey = "";

			if (!ParsePath(path, ref dataType, ref rootKey,
						   ref subKey, ref valKey))
				return defVal;

			Microsoft.Win32.RegistryKey regKey 
				= GetRegistryKey(rootKey, subKey, false, false);

			if (regKey == null) return defVal;

			string val = "";

			try
			{
				// A missing value yields defVal through the registry default. Any stored kind is
				// returned through ToString, so a DWORD 5 reads as "5".
				val = (regKey.GetValue(valKey, defVal)).ToString();
				regKey.Close();
			}
			catch (Exception)
			{
				return defVal;
			}

			return val;
		}

		public static TEnum GetValue<TEnum>(string path, string defVal) where TEnum: struct
        {
			TEnum value;
			// Enum.TryParse accepts names and numeric strings. If parsing fails, the result is the
			// first entry of Enum.GetValues, which is sorted by underlying value, not by
			// declaration order.
			if (!Enum.TryParse(GetValue(path, defVal), out value)) value = (TEnum)Enum.GetValues(typeof(TEnum)).GetValue(0);
			return value;
		}

		private static RegistryKey GetRegistryKey(string rootKey,
											string subKey,
											bool writable,
											bool create)
		{
			RegistryKey regKey = null;

			// Roots match by prefix. Open and create errors are swallowed, so null covers a
			// missing key, denied access and an unknown root alike.
			if (rootKey.StartsWith("HKEY_CLASSES_ROOT"))
			{
				try {regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(subKey, writable);}
				catch {}
				if (regKey == null & create)
				{
					try {regKey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(subKey);}
					catch {}
				}
			}
			else if (rootKey.StartsWith("HKEY_LOCAL_MACHINE"))
			{
				try {regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey, writable);}
				catch {}
				if (regKey == null & create)
				{
					try {regKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(subKey);}
					catch {}
				}
			}
			else if (rootKey.StartsWith("HKEY_CURRENT_USER"))
			{
				try {regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKey, writable);}
				catch {}
				if (regKey == null & create)
				{
					try {regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subKey);}
					catch {}
				}
			}
			else if (rootKey.StartsWith("HKEY_USERS"))
			{
				try {regKey = Microsoft.Win32.Registry.Users.OpenSubKey(subKey, writable);}
				catch {}
				if (regKey == null & create)
				{
					try {regKey = Microsoft.Win32.Registry.Users.CreateSubKey(subKey);}
					catch {}
				}
			}
			else if (rootKey.StartsWith("HKEY_PERFORMANCE_DATA"))
			{
				try {regKey = Microsoft.Win32.Registry.PerformanceData.OpenSubKey(subKey, writable);}
				catch {}
				if (regKey == null & create)
				{
					try {regKey = Microsoft.Win32.Registry.PerformanceData.CreateSubKey(subKey);}
					catch {}
				}
			}
			else if (rootKey.StartsWith("HKEY_CURRENT_CONFIG"))
			{
				try {regKey = Microsoft.Win32.Registry.CurrentConfig.OpenSubKey(subKey, writable);}
				catch {}
				if (regKey == null & create)
				{
					try {regKey = Microsoft.Win32.Registry.CurrentConfig.CreateSubKey(subKey);}
					catch {}
				}
			}
			else
				return null;

			return regKey;
		}

		//// summary:
		//// Write Windows registry
		////
		//// parameters:
		//// path: info for registry access
		//// path scheme:
		//// winreg:\[(int) | (string)]<HKEY_XXX>\<SubKey>\KeyValue
		//// val: value to write to registry
		////
		//// return:
		//// true if success

		public static bool SetValue(string path, object val)
		{
			string dataType = "";
			string rootKey = "";
			string subKey = "";
			string valKey = "";

			if (! ParsePath(path, ref dataType, ref rootKey, 
						   ref subKey, ref valKey))
				return false;

			RegistryKey regKey = GetRegistryKey(rootKey, subKey, 
									   true, true);
			if (regKey == null) return false;

			try
			{	if (dataType == "int")
				{
					// With the int tag, the value is converted with Convert.ToInt32 and stored as
					// a DWORD. Otherwise the registry kind follows val's runtime type, for example
					// a string as REG_SZ. A failed conversion returns false.
					int val_int = Convert.ToInt32(val);
					regKey.SetValue(valKey, val_int);
				}
				else
					regKey.SetValue(valKey, val);
				regKey.Close();
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Example: winreg:\(int)HKEY_CURRENT_USER\Software\App\Port gives type int, root
		/// HKEY_CURRENT_USER, subkey Software\App and value Port. A backslash is needed after the
		/// root and another after the subkey, so a value directly under a hive, such as
		/// HKEY_CURRENT_USER\Port, is rejected.
		/// </summary>
		private static bool ParsePath(string path, ref string dataType, ref string rootKey, 
									  ref string subKey, ref string valKey)
		{
			if (! path.StartsWith("winreg:")) 
				return false;

			// Drops the seven characters of "winreg:".
			string inPath = path.Substring(7);

			if (inPath.StartsWith("\\"))
				inPath = inPath.Substring(1);

			if (inPath.StartsWith("(int)"))
			{
				dataType = "int";
				inPath = inPath.Substring(5);
			}
			else if (inPath.StartsWith("(string)"))
			{
				dataType = "string";
				inPath = inPath.Substring(8);
			}
			else
				dataType = "string";

			if (inPath.StartsWith("\\"))
				inPath = inPath.Substring(1);
			
			// get root key
			int pos = inPath.IndexOf("\\");

			if (pos >= 0)
				rootKey = inPath.Substring(0, pos);
			else
				return false;

			// get key
			subKey = inPath.Substring(pos+1);

			// get key
			pos = subKey.LastIndexOf("\\", subKey.Length);
			if (pos < 0) return false;
			valKey = subKey.Substring(pos+1);

			// get subkey
			subKey = subKey.Substring(0, pos);

			return true;
		}

	}
}

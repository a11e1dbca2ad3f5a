/*
 * Turns a control's runtime attribute strings into typed values chosen by attribute name, such as
 * text, reload parameters, delays, option sets, flags and scale. The typed wrappers read through
 * GetAttribute and return false, with a default result, when it yields null.
 */
using Britetec.VidosLite.ConfigManager.DynLayout;
using System;
using System.Collections.Generic;
using System.Globalization;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.BiComTools.Bilinx
{
    internal static class BilinxAttributes
    {
        public static object GetAttribute(this IDynControl ctrl, string attr)
		{
			// Names without a case here return null even when the attribute is present.
			if(ctrl.Info.RuntimeAttributes.TryGetValue(attr, out string s))
			{
				switch(attr)
				{
					case "bicomops":
					case "bicomIPFDisableControl":
					case "bicomIPFControlSupported":
					case "bicomDataType":
						return s;

					case "bicomReload":
						if(String.IsNullOrEmpty(s))
						{
							break;
						}
						return new BiComReloadParams(s);

					case "bicomDelay":
						return GuardedConvert.ToInt32(s);

					case "bicomVMOptions":
						// Duplicate options between '|' separators collapse into a single set
						// entry.
						var options = s.Split('|');
						if(options == null || options.Length == 0)
						{
							break;
						}
						var hashSet = new HashSet<string>();
						foreach(var option in options)
						{
							hashSet.Add(option);
						}
						return hashSet;

					case "bicomReloadIPF":
						return GuardedConvert.ToBoolean(s);

					case "bicomScaleMinMax":
						return GuardedConvert.ToBoolean(s);

					case "scale":
						// The scale is read in invariant culture; text that cannot be read as a
						// decimal gives 0 rather than null.
						if(Decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d))
						{
							return d;
						}
						else
						{
							return Decimal.Zero;
						}
				}
			}
			return null;
		}

		public static bool GetAttributeString(this IDynControl ctrl, string attr, out string res)
		{
			object o = ctrl.GetAttribute(attr);
			if(o == null)
			{
				res = String.Empty;
				return false;
			}
			res = o.ToString();
			return true;
		}

		public static bool GetAttributeInt(this IDynControl ctrl, string attr, out int res)
		{
			object o = ctrl.GetAttribute(attr);
			if(o == null)
			{
				res = 0;
				return false;
			}
			// Unboxing needs an int, so among the named attributes this works only for bicomDelay;
			// any other present attribute throws InvalidCastException.
			res = (int)o;
			return true;
		}

		public static bool GetAttributeBool(this IDynControl ctrl, string attr, out bool res)
		{
			object o = ctrl.GetAttribute(attr);
			if(o == null)
			{
				res = false;
				return false;
			}
			res = GuardedConvert.ToBoolean(o);
			return true;
		}

		public static bool GetAttributeDecimal(this IDynControl ctrl, string attr, out decimal res)
		{
			object o = ctrl.GetAttribute(attr);
			if(o == null)
			{
				res = 0m;
				return false;
			}
			res = GuardedConvert.ToDecimal(o);
			return true;
		}

		public static bool GetAttributeHashSet(this IDynControl ctrl, string attr,
											   out HashSet<string> res)
		{
			object o = ctrl.GetAttribute(attr);
			if(o == null)
			{
				res = null;
				return false;
			}
			// The cast needs a HashSet, so only bicomVMOptions can be read here without an
			// exception.
			res = (HashSet<string>)o;
			return true;
		}
	}
}

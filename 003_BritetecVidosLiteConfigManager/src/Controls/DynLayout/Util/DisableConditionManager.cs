/*
 * Supplies translated disable-condition messages and parses a "|"-separated condition string into
 * DisableConditionEnum flags.
 */
using System;
using System.Timers;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util
{
	public class DisableConditionManager
	{
		/// <summary>
		/// Translated once, when the type is initialized; the alarm-script message below is
		/// translated on every read.
		/// </summary>
		public static string s_ioError = tr("I/O error");

		public static string modifiedAlarmTaskScriptMessage
		{
			get { return tr("Alarm Task script modified."); }
		}

		private static string tr(string text)
		{
			return Translator.Translate("DisableConditionManager", text);
		}

		/// <summary>
		/// Null, empty or "0" give None. Any other string starts at Protected and ORs in exact,
		/// case-sensitive tokens and ignores unknown ones; e.g. "multipledevices|foo" gives
		/// Protected | MultipleDevices.
		/// </summary>
		public static DisableConditionEnum ParseConditions(string conditions)
		{
			if (string.IsNullOrEmpty(conditions) || conditions == "0")
				return DisableConditionEnum.None;

			var result = DisableConditionEnum.Protected;

			if (conditions == null || conditions.Length == 0)
				return result;

			string[] splitted = conditions.Split("|".ToCharArray());

			foreach (string e in splitted)
				if (e == "multipledevices")
					result |= DisableConditionEnum.MultipleDevices;
				else if (e == "hdrecordingactive")
					result |= DisableConditionEnum.HdRecordingActive;

			return result;
		}
	}
}

/*
 * Collects the trimmed lines that start with "gen4comp" from newline-separated text into a
 * BiComSubcomponentCollection; null or empty input returns null.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	using System;
	using Britetec.VidosLite.ConfigManager.Collections;

	public class ConfigJS
	{

		public static BiComSubcomponentCollection Parse(string source)
		{
			if (source == null || source.Length == 0)
				return null;
			BiComSubcomponentCollection col = new BiComSubcomponentCollection();

			int idx1 = 0;
			int idx2 = 0;
			idx2 = source.IndexOf("\n", idx1);
			// Only text followed by a newline is examined, so a final line without one is skipped.
			// Trim also removes a trailing carriage return.
			while (idx2 > 0)
			{
				string subsystem = source.Substring(idx1, idx2 - idx1);
				subsystem = subsystem.Trim();
				if (subsystem.StartsWith("gen4comp"))
					col.AddBiComSubcomponent(subsystem);

				idx1 = idx2 + 1;
				idx2 = source.IndexOf("\n", idx1);
			}

			return col;
		}
	}

}

/*
 * Holds installed-license data as a string-keyed map to lists of feature entries, starting empty.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.CBSLicensing
{
	public class CBSLicensesInstalledInfo
    {
		/// <summary>
		/// Initialized empty, so readers never meet null unless a caller assigns it.
		/// </summary>
		public Dictionary<string, List<CBSLicensesInstalledInfoFeature>> ProductsAndFeatures { get; set; } = new Dictionary<string, List<CBSLicensesInstalledInfoFeature>>();
	}
}

using System.Collections.Generic;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.CBSLicensing
{
    public class CBSLicenses
    {
		/// <summary>
		/// Fingerprint as used by the license portal
		/// </summary>
		public string Fingerprint { get; set; } = "";

		/// <summary>
		/// License keys.
		/// </summary>
		public List<CBSLicKey> Keys { get; set; } = new List<CBSLicKey>();

		/// <summary>
		/// Cached after the first read and never cleared, so changing Fingerprint or Keys
		/// afterwards leaves the hash of the earlier content.
		/// </summary>
		private string m_sha = "";
		public string Hash
		{
			get
			{
				if (!string.IsNullOrEmpty(m_sha))
				{
					return m_sha;
				}

				m_sha = Cryptography.ComputeSHA256(GetJson());
				return m_sha;
			}
		}

		public List<CBSLicKey> GetKeysByProductName(string name)
		{
			var list = new List<CBSLicKey>();
			foreach (var key in Keys)
			{
				if (key.ProductName == name)
				{
					list.Add(key);
				}
			}

			return list;
		}

		public string GetJson()
		{
			var sb = new StringBuilder();

			//without all this json stuff, because I can't guarantee the order for SHA-256 calculations.

			sb.Append("{\"fingerprint\": \"" + Fingerprint + "\",");

			// Keys are written in list order, so the same keys in a different order give a
			// different hash.
			sb.Append("\"licenseKeys\": [");
			bool first = true;
			foreach (var key in Keys)
			{
				if (!first)
				{
					sb.Append(",");
				}
				first = false;

				// Only quotes are escaped; the fingerprint is written unescaped.
				sb.Append("\"" + key.Key.Replace("\"", "\\\"") + "\"");
			}
			sb.Append("]}");

			return sb.ToString();
		}

		public class CBSLicKey
		{
			public string Key { get; private set; } = "";
			public string AID { get; private set; } = "";

			public string ProductName { get; private set; } = ""; //prodName: GARTEVO
			public string FeatureName { get; private set; } = ""; //feature: GARTEVO_VRM_100
			public string ActivationDate { get; private set; } = "";
			public int ActivatedQuantity { get; private set; }

			public CBSLicKey(string key)
			{
				Key = key;

				if (string.IsNullOrEmpty(key))
				{
					return;
				}

				// A match at index 0 is ignored because the check is greater than zero, as with
				// prodName and AID below.
				var featStart = key.IndexOf("# \"");
				if (featStart > 0)
				{
					var featEnd = key.IndexOf("\"", featStart + 3);
					if (featEnd > 0)
					{
						FeatureName = key.Substring(featStart + 3, featEnd - featStart - 3);
					}
				}

				var prodStart = key.IndexOf("prodName");
				if (prodStart > 0)
				{
					var prodEnd = key.IndexOf(";", prodStart + 9);
					if (prodEnd > 0)
					{
						// Skips the 9 characters of "prodName" plus one, then drops colons, so
						// "prodName: GARTEVO;" gives "GARTEVO".
						ProductName = key.Substring(prodStart + 9, prodEnd - prodStart - 9).Trim().Replace(":", "");
					}
				}

				if (string.IsNullOrEmpty(ProductName))
				{
					// Without a prodName entry the feature name stands in, e.g. "GARTEVO_VRM_100"
					// becomes "GARTEVO-VRM-100".
					ProductName = FeatureName.Replace('_', '-');
				}

				var aidStart = key.IndexOf("AID=");
				if (aidStart > 0)
				{
					// AID takes everything after "AID=" to the end of the key.
					AID = key.Substring(aidStart + 4);
				}
			}
		}
	}
}

/*
 * Describes one licensable product: its ids, name, CTN, description, a quantity kept as text, a
 * multi-activation flag, the fingerprints it may be activated on, and named features. GetJson
 * builds a JSON text of all these fields by hand. Hash is the SHA-256 of that text from
 * Cryptography.ComputeSHA256. It is computed on first read and then kept in m_sha.
 * CBSActivationsRequest reads AllowedFingerprints and Quantity to choose products and count units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.CBSLicensing
{
	public class CBSProduct
	{
		public string Id
		{
			get; set;
		} = "";

		public string PkId
		{
			get; set;
		} = "";

		public string Name
		{
			get; set;
		} = "";

		public string CTN
		{
			get; set;
		} = "";

		public string Description
		{
			get; set;
		} = "";

		/// <summary>
		/// Stored as text and written unquoted in GetJson, so the output is a JSON number only when
		/// this holds numeric text.
		/// </summary>
		public string Quantity
		{
			get; set;
		} = "";

		public bool AllowMultipleActivation
		{
			get; set;
		}

		public HashSet<string> AllowedFingerprints
		{
			get; set;
		} = new HashSet<string>();


		public Dictionary<string, string> Features
		{
			get; set;
		} = new Dictionary<string, string>();

		private string m_sha = "";
		public string Hash
		{
			get
			{
				// An empty m_sha means the hash is not computed yet. Once it is set, later field
				// changes do not alter the returned Hash.
				if (!string.IsNullOrEmpty(m_sha))
				{
					return m_sha;
				}

				m_sha = Cryptography.ComputeSHA256(GetJson());
				return m_sha;
			}
		}

		public string GetJson()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("{\"id\": \"" + Id + "\",\n");
			sb.Append("\"name\": \"" + Name + "\",\n");
			sb.Append("\"quantity\": " + Quantity + ",\n");
			// ToLower turns "True" or "False" into the JSON literals true or false.
			sb.Append("\"allowMultipleActivation\": " + AllowMultipleActivation.ToString().ToLower() + ",\n");
			sb.Append("\"ctn\": \"" + CTN + "\",\n");
			sb.Append("\"description\": \"" + Description + "\",\n");
			sb.Append("\"pkId\": \"" + PkId + "\",\n");
			// HashSet enumeration order is unspecified, so the fingerprint order in the text, and
			// hence Hash, follows the set's internal order.
			sb.Append("\"allowedFingerprints\": [ " + StringTools.ToCommaSeparatedItemsString(AllowedFingerprints, true) + "\n],\n");
			sb.Append("\"features\": [\n");

			int fidx = 0;
			// Each feature becomes a name/description object. A comma is placed before every
			// object except the first.
			foreach (var v in Features)
			{
				if (fidx > 0)
				{
					sb.Append(",");
				}

				sb.Append("{\n\"name\": \"" + v.Key + "\",\n");
				sb.Append("\"description\": \"" + v.Value + "\"\n}");

				fidx++;
			}


			sb.Append("]}");


			return sb.ToString();
		}
	}
}

/*
 * Builds a licence activation request and serialises it to JSON. Init clears the request id and
 * the grouped activations, then rebuilds the licence manager's pools from
 * CBSLicensing.Instance.AvailableProducts, giving each product a counter taken from its Quantity.
 * Add finds the system-info file for a fingerprint, takes one unit from the first matching product
 * that still has units left, and files that product under the system-info file. ToJson writes one
 * activation per file and one product entry per unit taken. Init should run before Add so the
 * counters match the current available products.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.CBSLicensing
{
	public class CBSActivationsRequest
	{
		public string RequestId
		{
			get; set;
		} = "";

		public Dictionary<CBSSystemInfoFile, List<CBSProduct>> Activations
		{
			get; set;
		} = new Dictionary<CBSSystemInfoFile, List<CBSProduct>>();

		private LicenseManager m_licenseManager = new LicenseManager();

		public class LicenseManagerItem
		{
			public CBSProduct Product
			{
				get; set;
			}
			public int Quantity
			{
				get; set;
			}

			public LicenseManagerItem(CBSProduct product)
			{
				Product = product;
				// The string Quantity is parsed once here, and this counter then tracks the units
				// still free during one request.
				Quantity = GuardedConvert.ToInt32(product.Quantity);
			}
		}

		public class LicenseManager
		{
			/// <summary>
			/// Keyed by licence name, with one list per name, copied from AvailableProducts.
			/// </summary>
			private Dictionary<string, List<LicenseManagerItem>> Items = new Dictionary<string, List<LicenseManagerItem>>();

			public void Init()
			{
				// Clearing first lets Init run again, since Dictionary.Add throws on a key that is
				// already present.
				Items.Clear();

				foreach (var kVal in CBSLicensing.Instance.AvailableProducts)
				{
					var lst = new List<LicenseManagerItem>();
					Items.Add(kVal.Key, lst);

					foreach (var product in kVal.Value)
					{
						lst.Add(new LicenseManagerItem(product));
					}
				}
			}

			/// <summary>
			/// Returns the first item under licName whose AllowedFingerprints contains the
			/// fingerprint and whose Quantity is above zero, and decrements that counter. For
			/// example, with items A (1 left) and B (2 left) both allowing the fingerprint, the
			/// first call returns A, the second returns B and the third returns B again. Returns
			/// null for an unknown licName or when no matching item has units left.
			/// </summary>
			public CBSProduct GetProduct(string licName,string fingerprint)
			{


				if (!Items.TryGetValue(licName, out var lst))
				{
					return null;
				}

				foreach (var prod in lst)
				{
					if (prod.Product.AllowedFingerprints.Contains(fingerprint))
					{
						if (prod.Quantity > 0)
						{
							prod.Quantity--;

							return prod.Product;

						}
					}

				}

				return null;
			}
		}



		public CBSActivationsRequest()
		{
		}

		public void Init()
		{
			RequestId = "";
			Activations.Clear();
			m_licenseManager.Init();
		}

		public void Add(string licName, string fingerprint)
		{

			// An unknown fingerprint returns here, before GetProduct, so no unit is consumed.
			if (!CBSLicensing.Instance.SystemInfoFiles.TryGetValue(fingerprint, out var file))
			{
				return;
			}

			var product = m_licenseManager.GetProduct(licName, fingerprint);
			if (product == null)
			{
				return;
			}

			// Activations are grouped by file, and a file's list can hold the same product several
			// times, once per unit taken.
			if (!Activations.TryGetValue(file, out var prodLst))
			{
				prodLst = new List<CBSProduct>();
				Activations.Add(file, prodLst);
			}

			prodLst.Add(product);

		}

		public string ToJson()
		{
			var sb = new StringBuilder();

			sb.Append("{ \"requestId\": \"" + RequestId + "\", \"activations\": [");

			int idx = 0;
			foreach (var v in Activations)
			{
				if (idx > 0)
				{
					sb.Append(",");
				}
				idx++;
				// JsonSource is embedded as is, so it must already be a JSON value.
				sb.Append("{ \"systemInfo\": " + v.Key.JsonSource);

				sb.Append(", \"installationSite\": \"Configuration Manager\",\"comment\": null, ");
				sb.Append("\"products\": [");

				int idx2 = 0;
				foreach (var prod in v.Value)
				{
					if (idx2 > 0)
					{
						sb.Append(",");
					}
					idx2++;

					sb.Append("{");
					sb.Append("\"id\": \"" + prod.Id + "\",");
					sb.Append("\"pkId\": \"" + prod.PkId + "\",");
					sb.Append("\"name\": \"" + prod.Name + "\",");
					// Each list entry stands for one unit, so repeated entries express larger
					// counts.
					sb.Append("\"quantity\": 1");
					sb.Append("}");
				}

				sb.Append("]");
				sb.Append("}");

			}

			sb.Append("] }");

			return sb.ToString();
		}
	}
}

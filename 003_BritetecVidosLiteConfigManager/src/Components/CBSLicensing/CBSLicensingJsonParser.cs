/*
 * Turns JSON responses and device license files into model objects. Most parsers feed the bytes to
 * the framework's JSON-to-XML reader, which maps each property to an element of that name, each
 * array entry to an element named item and each value to a text node. They walk the nodes once
 * while remembering the last element name. A marker property (id, fingerprint, status or
 * featureName) starts a new result object and later text nodes fill it, so results depend on the
 * order of properties. ParseResponseGetActivationId instead splits the raw string, and the product
 * map from ParseCBSLicensesInstalled is what the device database's Update reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.CBSLicensing
{
    /// <summary>
    /// Holds only static parsers and shared names, with no instance state.
    /// </summary>
    public class CBSLicensingJsonParser
    {
        #region commons

        /// <summary>
        /// json token names
        /// </summary>
        public class NodeName
        {
            /// <summary>
            /// Element names that the JSON reader produces for the properties these parsers look
            /// for.
            /// </summary>
            public const string Id = "id";
            public const string PkId = "pkId";
            public const string Name = "name";
            public const string CTN = "ctn";
            public const string Description = "description";
            public const string Quantity = "quantity";
            public const string AllowMultipleActivation = "allowMultipleActivation";
            public const string AllowedFingerprints = "allowedFingerprints";
            public const string Features = "features";
            public const string Status = "status";
            public const string FingerprintsRequested = "fingerprintsRequested";
            public const string FingerprintsProcessed = "fingerprintsProcessed";
            public const string FingerprintActivationFailed = "fingerprintActivationFailed";
            public const string Error = "error";
            public const string Fingerprint = "fingerprint";
            public const string LicenseKeys = "licenseKeys";

            public const string FeatureName = "featureName";
            public const string FeatureVersion = "featureVersion";
            public const string AID = "aid";
            public const string LicType = "licType";
            public const string ValidUntil = "licenseExpiryTime";
            public const string VendorInfo = "licenseVendorInfo";

            public const string separator = "aggregate#";
            public const string productName = "prodName";
        }

        #endregion

        #region GetAvailableProducts

        /// <summary>
        /// Parse response get available products response (json)
        /// </summary>
        /// <param name="jsonSrc"></param>
        /// <returns>Product dictrionary - Key: product name Value: list of server products</returns>
        public static Dictionary<string, List<CBSProduct>> ParseResponseGetAvailableProducts(string jsonSrc)
        {
            // Products are grouped by name, so several products with the same name, such as
            // different ids, share one list.
            Dictionary<string, List<CBSProduct>> res = new Dictionary<string, List<CBSProduct>>();

            // p is created at each id element, so within each product object, id must come before
            // the other fields these cases fill.
            CBSProduct p = null;
            string node = "";
            // Set on entering a features property. From then on, name and description belong to a
            // feature until the next product id text clears the flag.
            bool inFeatureSection = false;
            string featureName = "";

            // XmlDictionaryReaderQuotas.Max lifts the reader's size limits, so large responses are
            // not cut off by quota errors.
            using (XmlDictionaryReader jsonReader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(jsonSrc), XmlDictionaryReaderQuotas.Max))
            {
                while (jsonReader.Read())
                {
                    switch (jsonReader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            switch (jsonReader.Name)
                            {
                                case NodeName.Id:
                                    p = new CBSProduct();
                                    break;

                                case NodeName.Features:
                                    inFeatureSection = true;
                                    featureName = "";
                                    break;
                            }
                            // Inside allowedFingerprints, array entries are elements named item,
                            // and leaving node unchanged there sends each entry's text to
                            // AllowedFingerprints. Example: "allowedFingerprints":["a","b"] yields
                            // two item elements and adds a and b.
                            if(node != NodeName.AllowedFingerprints || jsonReader.Name != "item") // special case avoids changing node
                            {
                                node = jsonReader.Name;
                            }
                            break;

                        case System.Xml.XmlNodeType.Text:

                            // Text seen before any element is ignored.
                            if (string.IsNullOrEmpty(node))
                            {
                                break;
                            }

                            switch (node)
                            {
                                case NodeName.Id:
                                    inFeatureSection = false;
                                    featureName = "";
                                    // Reading the id text also leaves any features section, so the
                                    // product's own name and description are read as product
                                    // fields again.
                                    p.Id = jsonReader.Value;
                                    break;

                                case NodeName.PkId:
                                    p.PkId = jsonReader.Value;
                                    break;

                                case NodeName.Name:
                                    if (!inFeatureSection)
                                    {
                                        // A product enters the result only when its name is read,
                                        // so a product without a name is not returned.
                                        p.Name = jsonReader.Value;

                                        if (!res.TryGetValue(p.Name, out List<CBSProduct> products))
                                        {
                                            products = new List<CBSProduct>();
                                            res.Add(p.Name, products);
                                        }
                                        products.Add(p);
                                    }
                                    else
                                    {
                                        // feature name
                                        featureName = jsonReader.Value;
                                    }
                                    break;

                                case NodeName.CTN:
                                    p.CTN = jsonReader.Value;
                                    break;

                                case NodeName.Description:
                                    if (!inFeatureSection)
                                    {
                                        p.Description = jsonReader.Value;
                                    }
                                    else
                                    {
                                        // feature description
                                        if (!string.IsNullOrEmpty(featureName) && !p.Features.ContainsKey(featureName))
                                        {
                                            // Feature descriptions are keyed by the preceding
                                            // feature name. A description with no name before it,
                                            // or for a name already present, is dropped.
                                            p.Features.Add(featureName, jsonReader.Value);
                                        }
                                    }
                                    break;

                                case NodeName.Quantity:
                                    p.Quantity = jsonReader.Value;
                                    break;

                                case NodeName.AllowMultipleActivation:
                                    p.AllowMultipleActivation = GuardedConvert.ToBoolean(jsonReader.Value);
                                    break;

                                case NodeName.AllowedFingerprints:
                                    p.AllowedFingerprints.Add(jsonReader.Value);
                                    break;
                            }

                            break;
                    }
                }
            }

            return res;
        }

        #endregion

        #region GetLicenses

        /// <summary>
        /// Parse response get licenses response (json)
        /// </summary>
        /// <param name="jsonSrc"></param>
        /// <returns>Licenses dictrionary - Key: fingerprint Value: licenses of the device</returns>
        public static Dictionary<string, CBSLicenses> ParseResponseGetLicenses(string jsonSrc)
        {
            Dictionary<string, CBSLicenses> res = new Dictionary<string, CBSLicenses>();

            // Empty or null input gives an empty dictionary instead of reaching the reader.
            if (string.IsNullOrEmpty(jsonSrc))
            {
                return res;
            }

            CBSLicenses p = null;
            string node = "";
            // Gathers the text of one license key until the next node that is neither element nor
            // text ends it.
            StringBuilder sb = new StringBuilder();

            using (XmlDictionaryReader jsonReader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(jsonSrc), XmlDictionaryReaderQuotas.Max))
            {
                while (jsonReader.Read())
                {
                    switch (jsonReader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            switch (jsonReader.Name)
                            {
                                // A fingerprint element starts a new licenses object; keys read
                                // afterwards attach to it until the next fingerprint.
                                case NodeName.Fingerprint:
                                    p = new CBSLicenses();
                                    node = jsonReader.Name;
                                    sb.Clear();
                                    break;

                                // Entries of the licenseKeys array are item elements, which do not
                                // change node, so the text of every entry lands in sb.
                                case NodeName.LicenseKeys:
                                    node = jsonReader.Name;
                                    sb.Clear();
                                    break;
                            }
                            break;

                        case System.Xml.XmlNodeType.Text:

                            if (string.IsNullOrEmpty(node))
                            {
                                break;
                            }

                            switch (node)
                            {
                                case NodeName.LicenseKeys:
                                    sb.Append(jsonReader.Value);
                                    break;

                                case NodeName.Fingerprint:
                                    if (p == null)
                                    {
                                        break;
                                    }
                                    p.Fingerprint = jsonReader.Value;
                                    // The object is added only once its fingerprint text is read.
                                    // A repeated fingerprint makes Dictionary.Add throw
                                    // ArgumentException.
                                    res.Add(p.Fingerprint, p);
                                    break;
                            }

                            break;
                        // Any other node, such as a key's end element, turns the gathered text
                        // into one key. Example: "licenseKeys":["k1","k2"] gives item, text k1,
                        // end, item, text k2, end, which produces keys k1 and k2.
                        default:
                            if (node == NodeName.LicenseKeys && sb.Length > 0)
                            {
                                // Keys read before any fingerprint are dropped.
                                if (p != null)
                                {
                                    p.Keys.Add(new CBSLicenses.CBSLicKey(sb.ToString()));
                                }
                                sb.Clear();
                            }

                            break;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Parse response get available products response (json) for a single device only (i.e. no other fingerprint in licenses data).
        /// </summary>
        /// <param name="jsonSrc"></param>
        /// <returns></returns>
        public static CBSLicenses ParseLicensesCloud(string jsonSrc)
        {
            // Returns the licenses when exactly one fingerprint was found; zero or several
            // fingerprints give null.
            Dictionary<string, CBSLicenses> dic = ParseResponseGetLicenses(jsonSrc);
            if (dic.Count == 1)
            {
                return dic.Values.First();
            }

            return null;
        }

        #endregion

        #region GetActivations

        /// <summary>
        /// Parse response get activation id response (json)
        /// </summary>
        /// <param name="jsonSrc"></param>
        /// <returns>Activation id</returns>
        public static string ParseResponseGetActivationId(string jsonSrc)
        {
            if (string.IsNullOrEmpty(jsonSrc))
            {
                return "";
            }

            // A plain split on ':' rather than a JSON parse. Example: {"requestId":"abc"} splits
            // into {"requestId" and "abc"}. The first part names requestId, the quotes in the
            // second part are at index 0 and 4, and Substring(1, 3) returns abc. Any second colon,
            // such as another property, gives more than two parts and an empty result.
            string[] strArr = jsonSrc.Split(':');
            if (strArr.Length != 2)
            {
                return "";
            }

            if (!strArr[0].Contains("requestId"))
            {
                return "";
            }

            int startIdx = strArr[1].IndexOf('\"');
            if (startIdx < 0)
            {
                return "";
            }
            int endidx = strArr[1].IndexOf('\"', startIdx + 1);
            if (endidx <= startIdx)
            {
                return "";
            }
            return strArr[1].Substring(startIdx + 1, endidx - startIdx - 1);
        }

        /// <summary>
        /// Parse response get activations response (json) and return activation status
        /// </summary>
        /// <param name="jsonSrc"></param>
        /// <returns>Activation id</returns>
        public static CBSActivationsResponse ParseResponseGetActivations(string jsonSrc)
        {
            // Stays null unless a status element appears. Status must precede the other fields,
            // because they are stored on this object.
            CBSActivationsResponse res = null;

            string node = "";
            // Fingerprint of the failure entry being read; it is paired with the next error text.
            string fingerprint = "";

            using (XmlDictionaryReader jsonReader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(jsonSrc), XmlDictionaryReaderQuotas.Max))
            {
                while (jsonReader.Read())
                {
                    switch (jsonReader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            switch (jsonReader.Name)
                            {
                                case NodeName.Status:
                                    res = new CBSActivationsResponse();
                                    break;
                            }
                            if(node != NodeName.FingerprintActivationFailed || jsonReader.Name != "item") // special case avoids changing node
                            {
                                node = jsonReader.Name; 
                            }
                            break;

                        case System.Xml.XmlNodeType.Text:

                            if (string.IsNullOrEmpty(node))
                            {
                                break;
                            }

                            switch (node)
                            {
                                case NodeName.Status:
                                    // Status text outside the four known values leaves Status at
                                    // its default.
                                    switch (jsonReader.Value)
                                    {
                                        case "REQUESTED":
                                            res.Status = CBSActivationsResponse.StatusEn.Requested;
                                            break;

                                        case "PENDING":
                                            res.Status = CBSActivationsResponse.StatusEn.Pending;
                                            break;

                                        case "IN_PROGRESS":
                                            res.Status = CBSActivationsResponse.StatusEn.InProgress;
                                            break;

                                        case "DONE":
                                            res.Status = CBSActivationsResponse.StatusEn.Done;
                                            break;
                                    }
                                    break;

                                case NodeName.FingerprintsRequested:
                                    res.FingerprintsRequested = GuardedConvert.ToInt32(jsonReader.Value);
                                    break;

                                case NodeName.FingerprintsProcessed:
                                    res.FingerprintsProcessed = GuardedConvert.ToInt32(jsonReader.Value);
                                    break;

                                case NodeName.Fingerprint:

                                    // The failure map is created at the first fingerprint, so a
                                    // response without failure entries leaves it null.
                                    if (res.FingerprintActivationFailed == null)
                                    {
                                        res.FingerprintActivationFailed = new Dictionary<string, string>();
                                    }

                                    fingerprint = jsonReader.Value;
                                    break;

                                case NodeName.Error:
                                    // Only the first error per fingerprint is kept. Example: f1
                                    // with error E, then another f1 entry with error X, leaves
                                    // {f1: E}.
                                    if (res.FingerprintActivationFailed.ContainsKey(fingerprint))
                                    {
                                        break;
                                    }
                                    res.FingerprintActivationFailed.Add(fingerprint, jsonReader.Value);
                                    break;
                            }

                            break;
                    }
                }
            }

            return res;
        }
        #endregion

        #region GetLicensesInstalledInfo

        public static CBSLicensesInstalledInfo ParseCBSLicensesInstalled(string jsonSrc)
        {
            // Empty input returns an empty result object rather than null.
            CBSLicensesInstalledInfo res = new CBSLicensesInstalledInfo();

            if (string.IsNullOrEmpty(jsonSrc))
            {
                return res;
            }

            List<CBSLicensesInstalledInfoFeature> licList = new List<CBSLicensesInstalledInfoFeature>();

            CBSLicensesInstalledInfoFeature t = null;  // temporary feature object

            // Only these six property names are read; all other elements are skipped.
            string[] tokenNames = new string[] { NodeName.FeatureName, NodeName.FeatureVersion, NodeName.AID, NodeName.LicType, NodeName.ValidUntil, NodeName.VendorInfo };

            using (XmlDictionaryReader jsonReader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(jsonSrc), XmlDictionaryReaderQuotas.Max))
            {
                while (jsonReader.Read())
                {
                    if (jsonReader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        string nodeName = jsonReader.Name;
                        if (!tokenNames.Contains(nodeName))
                        {
                            continue;
                        }

                        // Each featureName closes the feature being built, if it has a name, and
                        // starts a new one. Properties seen before the first featureName are
                        // ignored, because t is still null.
                        if (nodeName == NodeName.FeatureName)
                        {
                            if (t != null && !string.IsNullOrEmpty(t.FeatureName))
                            {
                                licList.Add(t);
                            }

                            t = new CBSLicensesInstalledInfoFeature();
                        }

                        // Read() advances from the element to its text node, whose Value is the
                        // property value.
                        if (t != null && jsonReader.Read())
                        {
                            switch (nodeName)
                            {
                                case NodeName.FeatureName:
                                    t.FeatureName = jsonReader.Value.Trim();
                                    break;

                                case NodeName.FeatureVersion:
                                    t.FeatureVersion = jsonReader.Value;
                                    break;

                                case NodeName.AID:
                                    t.AID = jsonReader.Value;
                                    break;

                                case NodeName.LicType:
                                    int licType = 0;
                                    // A non-numeric licType is skipped by continuing the outer
                                    // loop, which leaves LicType unchanged.
                                    if (!int.TryParse(jsonReader.Value, out licType))
                                    {
                                        continue;
                                    }
                                    t.LicType = licType;
                                    break;

                                case NodeName.ValidUntil:
                                    // "Never Expires" or an empty value leaves ValidUntil unset.
                                    if (string.IsNullOrEmpty(jsonReader.Value) || jsonReader.Value == "Never Expires")
                                    {
                                        break;
                                    }
                                    // The format yyyy.MM.ddTHH:mm:ss renders to exactly 19
                                    // characters (4+1+2+1+2+1+2+1+2+1+2), so other lengths are
                                    // skipped before parsing. With a null provider, ParseExact
                                    // uses the current culture's rules.
                                    if (jsonReader.Value.Length != 19)
                                    {
                                        break;
                                    }
                                    try
                                    {
                                        t.ValidUntil = DateTime.ParseExact(jsonReader.Value, "yyyy.MM.ddTHH:mm:ss", null);
                                    }
                                    catch { }   // don't care, simply leave license object valid until = null
                                    break;

                                case NodeName.VendorInfo:

                                    // The value may come as several text nodes, which are joined
                                    // into VendorInfo. The loop stops at the first non-text node
                                    // and consumes it.
                                    t.VendorInfo = jsonReader.Value;

                                    // concatenate all text nodes within
                                    while (jsonReader.Read() && jsonReader.NodeType == System.Xml.XmlNodeType.Text)
                                    {
                                        t.VendorInfo += jsonReader.Value;
                                    }

                                    // Without vendor info, a value is built from the feature name.
                                    // Example: FeatureName A_B gives prodName:A-B;.
                                    if (string.IsNullOrEmpty(t.VendorInfo))
                                    {
                                        t.VendorInfo = $"{NodeName.productName}:{t.FeatureName.Replace('_', '-')};";
                                    }

                                    break;

                            }
                        }
                    }
                }
            }

            // Must add last remaining license, because it couldn't be added for lack of next "featureName" string
            if (t != null && !string.IsNullOrEmpty(t.FeatureName))
            {
                // Features are added only when the next featureName starts, so the last one is
                // still in t when the loop ends; this adds it once.
                if (licList.Count == 0 || licList.Last() != t)
                {
                    licList.Add(t);
                }
            }

            // separate licenses per product name, return list sorted by product name
            foreach (CBSLicensesInstalledInfoFeature lf in licList)
            {
                // Features whose ProductName() is empty are dropped, and the rest are grouped
                // under that name in list order. These product names are the keys that the device
                // database's Update turns into license names.
                if (!string.IsNullOrEmpty(lf.ProductName()))
                {
                    if (!res.ProductsAndFeatures.TryGetValue(lf.ProductName(), out List<CBSLicensesInstalledInfoFeature> features))
                    {
                        features = new List<CBSLicensesInstalledInfoFeature>();
                        res.ProductsAndFeatures.Add(lf.ProductName(), features);
                    }
                    features.Add(lf);
                }
            }

            return res;
        }

        #endregion
    }
}

/*
 * Reads the device list id.json from the application's configuration root as the XML node stream
 * that JsonReaderWriterFactory produces. It builds one record per distinct material description
 * and product ID, and groups the records by platform string in a sorted list. CreateDeviceTypeInfo
 * turns that list into platform-typed device type entries. CreateDeviceSummary renders the list as
 * a text table with a repeated-variant check. Open must run first, because both consumers only
 * read the list it fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class IdJsonReader
    {
        /// <summary>
        /// True only after Open has read the whole file; Open resets it to false before starting,
        /// so a failed open leaves it false.
        /// </summary>
        public bool IsDbOpen { get; private set; }

        enum SectionEn
        {
            None,
            Information,
            Data
        }

        /// <summary>
        /// Updated by each "information" or "data" element; while it is None, elements are skipped.
        /// </summary>
        SectionEn m_section;

        /// <summary>
        /// Platform string to the records first seen for that platform, kept sorted by platform so
        /// the summary and the type list come out grouped in that order.
        /// </summary>
        SortedList<string, List<IdJsonReaderItem>> m_typeList = new SortedList<string, List<IdJsonReaderItem>>();
        /// <summary>
        /// Header values from the information section, echoed at the top of the summary; they stay
        /// empty if the file has none.
        /// </summary>
        string m_listVersion = "";
        string m_creationDate = "";


        /// <summary>
        /// Reads the whole file into memory and rebuilds the record list; returns false when the
        /// file cannot be opened, while a parse error is not caught here and reaches the caller.
        /// </summary>
        public bool Open()
        {
            // Clearing first means a failed open leaves no records from an earlier call.
            m_typeList.Clear();
            IsDbOpen = false;

            string confPath = Config.GetConfPathAppRoot() + "\\id.json";
            if (string.IsNullOrEmpty(confPath))
            {
                return false;
            }

            TextReader txtReader;
            try
            {
                txtReader = new StreamReader(confPath);
            }
            catch
            {
                return false;
            }

            // Keyed by ItemHash, so entries with the same material description and product ID
            // collapse into one record.
            Dictionary<string, IdJsonReaderItem> db = new Dictionary<string, IdJsonReaderItem>();
            IdJsonReaderItem item = null;
            // Becomes true once the current entry has been stored or merged, so later fields of
            // the same entry don't store it a second time.
            bool foundPairInItem = false;


            // JsonReaderWriterFactory exposes each object key as an element of that name and each
            // array entry as an element named "item", which the "item" case below keys on.
            using (XmlDictionaryReader xmlReader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(txtReader.ReadToEnd()),
                XmlDictionaryReaderQuotas.Max))
            {
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    if (xmlReader.Name == "information")
                    {
                        m_section = SectionEn.Information;
                        continue;
                    }
                    if (xmlReader.Name == "data")
                    {
                        m_section = SectionEn.Data;
                        continue;
                    }

                    if (m_section == SectionEn.Information)
                    {
                        switch (xmlReader.Name)
                        {
                            case "device_overview_list_version":
                                // Read advances to the text node that holds the value; if the
                                // stream ends there, nothing is stored.
                                if (!xmlReader.Read())
                                {
                                    continue;
                                }
                                m_listVersion = xmlReader.Value;
                                break;

                            case "creation_date":
                                if (!xmlReader.Read())
                                {
                                    continue;
                                }
                                m_creationDate = xmlReader.Value;
                                break;
                        }
                        continue;
                    }

                    if (m_section != SectionEn.Data)
                    {
                        continue;
                    }

                    switch (xmlReader.Name)
                    {
                        // Each array entry starts a fresh record; fields read from now on go to
                        // the new one.
                        case "item":
                            item = new IdJsonReaderItem();
                            foundPairInItem = false;
                            break;

                        case "Platform":
                            if (!xmlReader.Read())
                            {
                                break;
                            }
                            item.Platform = xmlReader.Value;
                            break;

                        case "Project":
                            if (!xmlReader.Read())
                            {
                                break;
                            }
                            item.Project = xmlReader.Value;
                            break;

                        case "MaterialDescription":
                            if (!xmlReader.Read())
                            {
                                break;
                            }
                            item.MaterialDescription = xmlReader.Value;
                            break;

                        case "ProductId":
                            if (!xmlReader.Read())
                            {
                                break;
                            }
                            item.ProductId = GuardedConvert.ToUInt32(xmlReader.Value, 10);
                            break;

                        case "VariantId":
                            if (!xmlReader.Read())
                            {
                                break;
                            }
                            // VariantId and Ctn append rather than overwrite, so every occurrence
                            // inside one entry is kept on this record.
                            item.VariantId.Add(GuardedConvert.ToUInt32(xmlReader.Value, 10));
                            break;

                        case "DeviceClass":
                            if (!xmlReader.Read())
                            {
                                break;
                            }
                            item.DeviceClass = xmlReader.Value;
                            break;

                        case "Ctn":
                            if (!xmlReader.Read())
                            {
                                break;
                            }
                            item.CTN.Add(xmlReader.Value);
                            break;
                    }

                    // Checked after every element, so an entry is stored as soon as its last
                    // required field arrives, whatever order the fields come in.
                    if (!foundPairInItem && item != null)
                    {
                        if (item.ItemCompleteToAdd)
                        {
                            foundPairInItem = true;

                            IdJsonReaderItem itemFound;
                            // Example: two entries with description "Cam A" and product 42 but
                            // variants 1 and 2 end up as one record with VariantId [1, 2].
                            if (db.TryGetValue(item.ItemHash, out itemFound))
                            {
                                // Already in list, just update variant id and ctn
                                uint variantId = item.VariantId[item.VariantId.Count - 1];
                                // Only the newest variant and CTN of the incoming entry are
                                // merged, and each is skipped if already present.
                                if (!itemFound.VariantId.Contains(variantId))
                                {
                                    itemFound.VariantId.Add(variantId);
                                }

                                string ctn = item.CTN[item.CTN.Count - 1];
                                if (!itemFound.CTN.Contains(ctn))
                                {
                                    itemFound.CTN.Add(ctn);
                                }
                            }
                            else
                            {
                                // New item, add to list (and register for device type creation)
                                db.Add(item.ItemHash, item);
                                // The same object goes into both db and the platform list, so
                                // later fields of this entry still reach the stored record.
                                AddItem(m_typeList, item);
                            }
                        }
                    }
                }
            }

            // Reached only after the whole stream was read without an exception.
            IsDbOpen = true;
            return true;
        }

        /// <summary>
        /// Appends to the platform's bucket and creates the bucket on first use; order inside a
        /// bucket follows file order.
        /// </summary>
        void AddItem(SortedList<string, List<IdJsonReaderItem>> typeList, IdJsonReaderItem item)
        {
            List<IdJsonReaderItem> lst;
            if (!typeList.TryGetValue(item.Platform, out lst))
            {
                lst = new List<IdJsonReaderItem>();
                typeList.Add(item.Platform, lst);
            }

            lst.Add(item);
        }

        /// <summary>
        /// Maps each stored record to a DeviceTypeInfo, deriving the platform enum from the
        /// record's Platform text.
        /// </summary>
        public Dictionary<DeviceTypeInfo, IdJsonReaderItem> CreateDeviceTypeInfo()
        {
            Dictionary<DeviceTypeInfo, IdJsonReaderItem> lst = new Dictionary<DeviceTypeInfo, IdJsonReaderItem>();

            foreach (KeyValuePair<string, List<IdJsonReaderItem>> pfList in m_typeList)
            {
                foreach (IdJsonReaderItem dbItem in pfList.Value)
                {
                    string secInfo = null;
                    string[] platform = dbItem.Platform.Split('.');
                    // A dotted name keeps its full text as secondary info, while only the part
                    // before the dot is parsed.
                    if (platform.Length > 1)
                    {
                        // Example: CPP13.ARRI-ALEXA-Mini
                        secInfo = dbItem.Platform;
                    }
                    else if (dbItem.Platform == "CPP14M")
                    {
                        // Example: CPPM
                        secInfo = "CPP14M";
                        platform[0] = "CPP14";  // Just continuing stead of splitting DTPlatform.CPP14 into two
                    }

                    DTPlatform dtPl = DTPlatform.Unknown;
                    DTPlatform pl;
                    // Matches the base text against the DTPlatform member names; this overload is
                    // case-sensitive.
                    if (Enum.TryParse<DTPlatform>(platform[0], out pl))
                    {
                        // Found in platform enumeration list
                        dtPl = pl;
                    }
                    else
                    {
                        // Example: "CPP9" takes Substring(3, 1) = "9" and maps to 1009, while
                        // "CPP" alone or a name whose two characters after CPP are not both digits
                        // fails the parse and stays Unknown.
                        int cppVersion;
                        // The one or two characters after "CPP" are the number, e.g. "CPP1" gives 1001.
                        if (platform[0].StartsWith("CPP") && int.TryParse(platform[0].Substring(3, Math.Min(2, platform[0].Length - 3)), out cppVersion))
                        {
                            // Converts CPP versions not listed in enumeration list, converts for example CPP1K to 1001, according to enumeration
                            dtPl = (DTPlatform)(1000 + cppVersion);
                        }
                    }

                    // The device type is composed from the product ID and the first variant only,
                    // or 0 if there is none; further variants stay reachable through dbItem.
                    DeviceTypeInfo dti = new DeviceTypeInfo(DeviceTypes.ComposeDeviceType(dbItem.ProductId, dbItem.VariantId.Count > 0 ? dbItem.VariantId[0] : 0), 
                                                            dtPl, secInfo, dbItem);
                    lst.Add(dti, dbItem);
                }
            }

            return lst;
        }

        /// <summary>
        /// Builds a text report with the header values, one fixed-width row per record grouped by
        /// platform, and a sanity section for repeated variants.
        /// </summary>
        public string CreateDeviceSummary()
        {
            StringBuilder sb = new StringBuilder();

            // Product ID to a count per variant ID, gathered across all records so that duplicates
            // between records show up.
            Dictionary<uint, Dictionary<uint, uint>> productVariantList = new Dictionary<uint, Dictionary<uint, uint>>();


            sb.Append(string.Format("List version: {0}\n", m_listVersion));
            sb.Append(string.Format("Creation date: {0}\n", m_creationDate));
            sb.Append("\n");
         

            sb.Append(string.Format("{0,-15}{1,-20}{2,-20}{3,-38}{4,-7}{5,-20}{6}\n", "Platform", "DeviceClass", "Project", "Name", "P-ID", "V-ID", "CTN"));
            foreach (KeyValuePair<string, List<IdJsonReaderItem>> pfList in m_typeList)
            {
                sb.Append("\n");
                foreach (IdJsonReaderItem dbItem in pfList.Value)
                {
                    string v = "";
                    string cs = "";

                    Dictionary<uint, uint> variantList;
                    if (!productVariantList.TryGetValue(dbItem.ProductId, out variantList))
                    {
                        variantList = new Dictionary<uint, uint>();
                        productVariantList.Add(dbItem.ProductId, variantList);
                    }

                    foreach (uint variant in dbItem.VariantId)
                    {
                        if (v.Length > 0)
                        {
                            v += ",";
                        }
                        v += variant.ToString();

                        // Example: records of product 42 with variants [1, 2] and [2] count 1 once
                        // and 2 twice, so only 2 is reported below.
                        if (!variantList.ContainsKey(variant))
                        {
                            variantList[variant] = 1;
                        }
                        else
                        {
                            variantList[variant]++;
                        }
                    }

                    foreach (string ctn in dbItem.CTN)
                    {
                        if (cs.Length > 0)
                        {
                            cs += ", ";
                        }
                        cs += ctn;
                    }
                    sb.Append(string.Format("{0,-15}{1,-20}{2,-20}{3,-38}{4,-7}{5,-20}{6}\n", 
                        dbItem.Platform,
                        dbItem.DeviceClass,
                        dbItem.Project,
                        dbItem.MaterialDescription,
                        dbItem.ProductId,
                        v,
                        cs));
                }
            }

            StringBuilder sb2 = new StringBuilder();

            // sanity check: not a problem, just logical to check
            foreach (KeyValuePair<uint, Dictionary<uint, uint>> product in productVariantList)
            {
                bool headerAdded = false;
                foreach (KeyValuePair<uint, uint> variant in product.Value)
                {
                    if (variant.Value > 1)
                    {
                        if (!headerAdded)
                        {
                            headerAdded = true;
                            // The first repeated variant of a product opens a new line and further
                            // ones are appended with commas, e.g. "Product id 42 contains multiple
                            // times variant id 2,5".
                            sb2.Append(string.Format("\nProduct id {0} contains multiple times variant id {1}", product.Key, variant.Key));
                        }
                        else
                        {
                            sb2.Append("," + variant.Key);
                        }
                    }
                }

            }
            if (sb2.Length > 0)
            {
                sb.Append("\n\n#### File sanity check ####\n");
                sb.Append(sb2.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only the record list is emptied; IsDbOpen, list version and creation date keep their
        /// values until the next Open.
        /// </summary>
        public void Clear()
        {
            m_typeList.Clear();
        }
    }


    /// <summary>
    /// One entry of the device list; string fields default to "" and lists to empty, so the
    /// completeness test and the summary need no null checks.
    /// </summary>
    public class IdJsonReaderItem
    {
        public string Platform { get; set; } = "";
        public string Project { get; set; } = "";
        public string MaterialDescription { get; set; } = "";
        public uint ProductId { get; set; }
        public List<uint> VariantId { get; set; } = new List<uint>();
        public string DeviceClass { get; set; } = "";
        public List<string> CTN { get; set; } = new List<string>();

        /// <summary>
        /// Identity used for merging, hashed from the material description and product ID (e.g.
        /// "Cam A, 42"); platform, variants and CTNs are not part of it.
        /// </summary>
        public string ItemHash
        {
            get
            {
                return Cryptography.ComputeSHA1(MaterialDescription + ", " + ProductId.ToString());
            }
        }
        /// <summary>
        /// True once every field the reader needs is present: non-empty strings, a product ID above
        /// 0, and at least one variant and one CTN.
        /// </summary>
        public bool ItemCompleteToAdd
        {
            get
            {
                return (!string.IsNullOrEmpty(MaterialDescription) &&
                       ProductId > 0 &&
                       VariantId.Count > 0 &&
                       CTN.Count > 0 &&
                       !string.IsNullOrEmpty(Platform) &&
                       !string.IsNullOrEmpty(DeviceClass) &&
                       !string.IsNullOrEmpty(Project));
            }
        }
    }


    public class DeviceTypeInfoItem
    {
        public DeviceTypeInfo DeviceTypeInfo;
        public int ProductID;
        public List<int> VariantIDs = new List<int>();

        /// <summary>
        /// The variant IDs are copied into the item's own list; a null sequence leaves it empty.
        /// </summary>
        public DeviceTypeInfoItem(DeviceTypeInfo deviceTypeInfo, int productID = 0, IEnumerable<int> variantIDs = null)
        {
            DeviceTypeInfo = deviceTypeInfo;
            ProductID = productID;
            if (variantIDs != null)
            {
                VariantIDs.AddRange(variantIDs);
            }
        }
    }
}

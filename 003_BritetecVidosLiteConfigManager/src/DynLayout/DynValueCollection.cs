/*
 * Gathers one value per index from a device command and turns them into strings or lists for other
 * layout controls. LoadValues optionally requests an index count first. When that reply arrives,
 * CheckReceiveStatus sets m_cmdIndexCount and FinishLoadValues requests one value per index in
 * m_cmdIndexStart..start+count-1. AddValue routes each reply into m_valueById through the integer
 * tag of its ValueOptions. Once every requested reply has arrived, the values are pushed to
 * registered controls and a value-received event is raised. Get renders the collection in several
 * formats: "index=text" pairs, raw bytes, parsed byte lists, and BiCom text/key tables, with
 * m_valueMap and m_encoding applied to text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Encoding;
using Garnerex.DormeTra.ConfigManager.Shared.Converters.Unicode;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynValueCollection : DynControlManager<object>
    {
        #region data

        /// <summary>
        /// Per-index command template; when empty, LoadValues replaces it with the control's own
        /// Info.ID.
        /// </summary>
        protected string m_cmd = "";
        /// <summary>
        /// Optional command whose reply decides how many indices to load; when empty,
        /// m_cmdIndexCount is used as configured.
        /// </summary>
        private string m_cmdGetIndexCount = "";
        /// <summary>
        /// Start and count define the requested indices, e.g. start 1 and count 3 give 1, 2 and 3.
        /// </summary>
        protected int m_cmdIndexCount = 1;
        protected int m_cmdIndexStart = 0;
        /// <summary>
        /// Maps raw value text to display text in the "value"-style outputs of Get.
        /// </summary>
        protected Dictionary<string, string> m_valueMap = new Dictionary<string, string>();
        /// <summary>
        /// One container per requested index, keyed by that index; a container can hold several
        /// differing values, which then show as "&lt;multiple&gt;".
        /// </summary>
        protected Dictionary<int, ObjectValueContainer> m_valueById = new Dictionary<int, ObjectValueContainer>();
        /// <summary>
        /// Collects replies to m_cmdGetIndexCount; it stays empty in the second loading phase,
        /// which is how CheckReceiveStatus tells the phases apart.
        /// </summary>
        private Int32ValueContainer m_ivcCmdIndexCount = new Int32ValueContainer();

        static ClassInfo m_classInfo = null;
        /// <summary>
        /// Only ASCII and UTF8 are handled when Get builds text; with any other value, entries get
        /// their "key=" prefix but no text.
        /// </summary>
        protected EncodingType m_encoding = EncodingType.ASCII;

        #endregion

        #region properties

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        /// <summary>
        /// Same string as Get("value"), e.g. "0=abc|1=xyz".
        /// </summary>
        public override string ValueString
        {
            get
            {
                return (string)Get("value");
            }
        }

        #endregion

        #region factories

        public DynValueCollection()
        {
            // This collection has no visible control; it only loads values and forwards them.
            m_control = null;
        }

        public static IDynControl CreateDynControl(Attributes a) { return new DynValueCollection(); }
        public static IDynControl CreateWebDynControl(Attributes a) { return new DynValueCollection(); }
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("valuecollection");
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateWebDynControl);
            }

            return m_classInfo;
        }

        #endregion

        #region init

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            switch (key)
            {
                case "cmd":
                    m_cmd = val;
                    break;
                case "cmdGetIndexCount":
                    m_cmdGetIndexCount = val;
                    break;
                case "valuemap":
                    {
                        // Pairs "raw=display" separated by '|'. The first mapping for a raw value
                        // wins. An entry like "a=" maps the raw value to an empty display text.
                        string[] values = val.Split("|".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                        foreach (string value in values)
                        {
                            // Entries without '=' are ignored.
                            if (value.Contains('='))
                            {
                                string[] keyValue = value.Split("=".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                                if (!m_valueMap.ContainsKey(keyValue[0]))
                                    m_valueMap.Add(keyValue[0], keyValue.Length > 1 ? keyValue[1] : "");
                            }
                        }
                    }
                    break;
                case "cmdIndexStart":
                    {
                        try
                        {
                            // An unparsable value is logged, and the previous start index is kept.
                            m_cmdIndexStart = System.Convert.ToInt32(val);
                        }
                        catch (System.Exception e)
                        {
                           CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "DynValueCollection.SetAttribute cmdIndexStart: " + e.Message);
                        }
                    }
                    break;
                case "cmdIndexCount":
                    {
                        try
                        {
                            m_cmdIndexCount = System.Convert.ToInt32(val);
                        }
                        catch (System.Exception e)
                        {
                            CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "DynValueCollection.SetAttribute cmdIndexCount: " + e.Message);
                        }
                    }
                    break;
                case "encoding":
                    {
                        // Used by Get to decide how value text is converted.
                        m_encoding = UnicodeConverter.ParseEncodingType(val);
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region requests

        public override void LoadValues()
        {
            // Clears the containers and any pending index count left from an earlier load.
            Reset();

            if (m_cmd == "")
                m_cmd = Info.ID;

            // Alle Kameras holen
            if (m_cmdGetIndexCount.Length > 0)
            {
                // Phase one is a single request tagged with the count command's own string, which
                // is how AddValue recognises its reply.
                BeginLoad(1);
                LoadValue(m_cmdGetIndexCount, new ValueOptions(this, m_cmdGetIndexCount));
                EndLoad();
            }
            else FinishLoadValues();
        }

        /// <summary>
        /// Phase two: containers are created before any request so replies can be matched by index;
        /// e.g. start 0 and count 2 requests indices 0 and 1 with IntTag 0 and 1.
        /// </summary>
        private void FinishLoadValues()
        {
            m_valueById.Clear();
            for (int i = m_cmdIndexStart; i < m_cmdIndexStart + m_cmdIndexCount; i++)
                m_valueById.Add(i, new ObjectValueContainer());

            BeginLoad(m_cmdIndexCount);
            bool bBicomCommand = false;
            // A "bicom:" prefix selects BiComValue.SetIndex to insert the index; any other command
            // goes through RcppUtil.ConvertValueID.
            if (m_cmd.StartsWith("bicom:")) bBicomCommand = true;
            for (int i = m_cmdIndexStart; i < m_cmdIndexStart + m_cmdIndexCount; i++)
                LoadValue(bBicomCommand ? BiComValue.SetIndex(m_cmd, i) : RcppUtil.ConvertValueID(m_cmd, i), new ValueOptions(this, null).IntTag(i));
            EndLoad();
        }

        #endregion

        #region results

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            // Null values and missing options return before ReceivedCount is incremented, so they
            // do not count as received.
            if (val == null || vo == null)
                return;

            // Replies to the count command go into m_ivcCmdIndexCount instead of the per-index
            // containers.
            if (vo.Tag == m_cmdGetIndexCount)
            {
                m_ivcCmdIndexCount.Value = GuardedConvert.ToInt32(val.ToString());
            }
            else
            {
                // Replies tagged with an index that was not requested are dropped without being
                // counted.
                if (!m_valueById.ContainsKey(vo.iTag))
                    return;

                m_valueById[vo.iTag].Value = val;
            }
            ReceivedCount++;

            CheckReceiveStatus();
        }

      public override void Reset()
      {
        base.Reset();
        m_valueById.Clear();
        m_ivcCmdIndexCount.Reset();
      }

        /// <summary>
        /// Runs after each reply and acts only once ReceivedCount equals RequestCount and no
        /// read/write error is flagged.
        /// </summary>
        protected void CheckReceiveStatus()
        {
            if (ReadWriteError)
                return;

            if (ReceivedCount != RequestCount)
                return;

            // A pending count means phase one has just finished; otherwise phase two is complete.
            if (m_ivcCmdIndexCount.ValueCount > 0)
            {
                if (!m_ivcCmdIndexCount.MultipleValue)
                {
                    m_cmdIndexCount = m_ivcCmdIndexCount.Value;
                    m_ivcCmdIndexCount.Reset();
                    FinishLoadValues();
                }
                else
                {
                    // Differing count replies use the smallest, e.g. replies 4 and 6 give a count
                    // of 4.
                    m_cmdIndexCount = m_ivcCmdIndexCount.ValueMin;
                    m_ivcCmdIndexCount.Reset();
                    FinishLoadValues();
                }
            }
            else
            {
                // The counter is reset before the values are handed out, ready for the next load.
                ReceivedCount = 0;
                SetValuesForRegistredControls();
                SendEventValueReceived();
            }
        }

        /// <summary>
        /// For each registered key, Get(key) is evaluated and its string form is written to the
        /// control's ValueString, or passed to SetAttribute for each registered attribute target.
        /// </summary>
        private void SetValuesForRegistredControls()
        {
            // einen beliebeigen Wert holen und die registrierten Controls setzen
            foreach (KeyValuePair<string, IDynControl> kv in m_registeredControlsByKey)
            {
                object value = Get(kv.Key);
                if (value!=null && kv.Value!=null)
                    kv.Value.ValueString = value.ToString();
            }
            foreach (KeyValuePair<string, List<AttributeInfo>> kv in m_registredAttibutesByKey)
            {
                object value = Get(kv.Key);
                if (value != null && kv.Value != null)
                    foreach (AttributeInfo ai in kv.Value)
                        ai.TargetIDynControl.SetAttribute(ai.AttributeName, value.ToString());
            }
        }

        #endregion

        #region GetValue

        /// <summary>
        /// "list..." keys go to GetList, "bytes" returns the single raw byte array, and "value_N"
        /// returns index N's raw object; the other known keys build a "key=text|..." string, and
        /// unknown keys return null.
        /// </summary>
        public override object Get(string key)
        {
            bool bStream = false;
            int iRow = 0;
            int iIndex = -1;
            bool bKey = false;
            bool bRow1 = false;

            if (key.StartsWith("list"))
            {
                return GetList(key);
            }

            // Liste aller Werte im Key/Value Format
            if (key == "bytes")
            {
                // Only valid for exactly one container holding a single byte array; any other case
                // returns null.
                if (m_valueById.Count != 1)
                    return null;

                foreach (KeyValuePair<int, ObjectValueContainer> kv in m_valueById)
                {
                    if (kv.Value.MultipleValue)
                        return null;

                    if (!(kv.Value.Value is byte[]))
                        return null;

                    return kv.Value.Value as byte[];
                }
            }

            switch (key)
            {
                case "value":
                    break;
                case "viom_s0_value":
                    bStream = true;
                    iRow = 0;
                    break;
                case "viom_s1_value":
                    bStream = true;
                    iRow = 1;
                    break;
                case "viom_s1_r1_value":
                    bStream = true;
                    iRow = 1;
                    bRow1 = true;
                    break;
                case "viom_s1_kp_value":
                    bStream = true;
                    iRow = 1;
                    bKey = true;
                    break;
                case "valuemap_bicom_t10i2":
                    return GetBiComValueMap(10, 2);
                case "valuemap_bicom_t10i2_fps":
                    return GetBiComValueMap(10, 2, true);
                case "ItemsCount":
                    return m_valueById.Count.ToString();
                default:
                    // "value_" with no digits, or a non-numeric suffix like "value_x", returns
                    // null.
                    if (key.StartsWith("value_") && key.Length > 6)
                    {
                        try
                        {
                            iIndex = int.Parse(key.Substring(6));
                        }
                        catch
                        {
                            return null;
                        }
                    }
                    else return null;
                    break;
            }

            string value = "";
            // Indexed access returns the stored object itself, not the text with mapping or
            // encoding applied.
            if (iIndex >= 0)
            {
                ObjectValueContainer cont = null;
                if (!m_valueById.TryGetValue(iIndex, out cont))
                    return null;

                return cont.Value;
            }

            foreach (KeyValuePair<int, ObjectValueContainer> kv in m_valueById)
            {
                // Row numbers start at iRow and rise by one per entry, so for "viom_s1_value" the
                // first entry shows "(1)".
                int row = iRow++;

                if (value.Length > 0)
                    value += "|";

                value += kv.Key + "=";

                // '|' is stripped from each value so it cannot be confused with the entry
                // separator, e.g. "a|b" becomes "ab"; the result is then looked up in m_valueMap.
                string string_val = kv.Value.String.Replace("|", "");
                if (m_valueMap.ContainsKey(string_val))
                    string_val = m_valueMap[string_val];

                // In the stream formats a (mapped) text of "0" is replaced by
                // EncoderStreamsControlManager.profileN, formatted with the entry's key.
                if (bStream && string_val == "0")
                    string_val = string.Format(Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.EncoderStreamsControlManager.profileN, kv.Key);

                // Differing values for one index show as "<multiple>"; the stream formats add the
                // row number.
                if (kv.Value.MultipleValue)
                {
                    if (bStream)
                        value += "<multiple> (" + row + ")";
                    else value += "<multiple>";
                    continue;
                }

                // Key-prefixed format writes "key: text" after "key=", e.g. "2=2: Cam".
                if (bKey)
                {
                    switch (m_encoding)
                    {
                        case EncodingType.ASCII:
                            value += kv.Key + ": " + string_val;
                            break;
                        case EncodingType.UTF8:
                            value += kv.Key + ": " + UnicodeConverter.DefaultToUTF8(string_val);
                            break;
                    }
                    continue;
                }

                // Only the first entry with key 1 becomes "1=--"; bRow1 is cleared so this happens
                // once.
                if (bRow1 && kv.Key == 1)
                {
                    bRow1 = false;
                    value += "--";
                    continue;
                }

                switch (m_encoding)
                {
                    case EncodingType.ASCII:
                        value += string_val;
                        break;
                    case EncodingType.UTF8:
                        value += UnicodeConverter.DefaultToUTF8(string_val);
                        break;
                }
            }
            return value;
        }

        /// <summary>
        /// Parses each container's byte array with the layout described by format and returns
        /// "key=value" entries joined by '|'. Only keys found in every container are kept, and keys
        /// whose texts differ become "&lt;multiple&gt;".
        /// </summary>
        private object GetList(string format)
        {
            KeyValueArrayParser kvap = new KeyValueArrayParser(format);

            Dictionary<int, string> listOut = new Dictionary<int, string>();
            Dictionary<int, int> countOut = new Dictionary<int, int>();
            bool bFirst = true;

            foreach (ObjectValueContainer cont in m_valueById.Values)
            {
                byte[] bytes = cont.Value as byte[];

                // Fehler beim Zugriff
                if (bytes == null || bytes.Length < kvap.headerSize)
                    return "";

                // The count is read big-endian from countBytes bytes at countOffset, e.g. bytes
                // 0x01 0x02 give 258. If no count field is defined or it does not fit strictly
                // inside the array, up to 1000 items are read, still limited by the array end.
                uint count = 0;

                // Ermitteln der Anzahl Listeneinträge
                if (kvap.countBytes > 0 && (kvap.countBytes + kvap.countOffset) < bytes.Length)
                {
                    byte[] count_bytes = new byte[kvap.countBytes];
                    System.Buffer.BlockCopy(bytes, kvap.countOffset, count_bytes, 0, kvap.countBytes);
                    for (int u = 0; u < kvap.countBytes; u++)
                        count = (count << 8) + count_bytes[u];
                }
                else count = 1000;

                int offset = kvap.headerSize;
                for (uint i = 0; (i < count) && offset < bytes.Length; i++)
                {
                    // Without an item key field, keys are 1-based positions.
                    int item_key = (int)i + 1;
                    if (kvap.itemKeySize > 0)
                        item_key = (int)kvap.GetItemKey(bytes, offset);

                    offset += kvap.itemHeaderSize;

                    int size = 0;
                    string value = string.Empty;
                    // Width of one NUL character in the list's encoding, e.g. 1 for a single-byte
                    // encoding or 2 for UTF-16; zero-terminated values are scanned in steps of
                    // this width.
                    int size0 = kvap.Encoding.GetByteCount("\0");

                    // Terminiert mit 0
                    if (kvap.itemValueSize == -1)
                    {
                        while ((offset + size) < bytes.Length && !new System.ArraySegment<byte>(bytes, (offset + size), size0).All(b => b == 0))
                            size += size0;
                    }
                    else size = kvap.itemValueSize;

                    // An item whose value would run past the array end is skipped and not added to
                    // the list.
                    if ((offset + size) <= bytes.Length)
                    {
                        value = kvap.Encoding.GetString(bytes, offset, size);
                        offset += size;
                        // Zero-terminated values also skip their terminator; fixed-size values are
                        // trimmed of trailing NUL padding instead.
                        if (kvap.itemValueSize == -1)
                        {
                            offset += size0;
                        }
                        else value = value.TrimEnd('\0');

                        // bei der ersten Kamera wird die Liste aufgebaut
                        if (bFirst)
                        {
                            // Eintrag
                            listOut.Add(item_key, value);
                            countOut.Add(item_key, 1);
                        }
                        else
                        {
                            // Later containers only update keys already present from the first;
                            // their extra keys are ignored.
                            if (listOut.ContainsKey(item_key))
                            {
                                countOut[item_key] = countOut[item_key] + 1;
                                if (listOut[item_key] != value)
                                    listOut[item_key] = "<multiple>";
                            }
                        }
                    }
                }

                bFirst = false;
            }


            // Listeneinträge in String konvertieren
            StringBuilder sb = new StringBuilder();
            bool bFirstEntry = true;
            foreach (KeyValuePair<int, string> kv in listOut)
            {
                // Keys missing from any container are dropped, e.g. with three containers a key
                // counted twice is left out.
                if (countOut[kv.Key] < m_valueById.Count)
                    continue;

                if (!bFirstEntry)
                    sb.Append('|');
                bFirstEntry = false;
                sb.Append(kv.Key.ToString());
                sb.Append('=');
                sb.Append(kv.Value);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Decodes container 0 as back-to-back records, each text bytes followed by key bytes, into
        /// "key=text" pairs joined by '|', with " fps" appended to each text when fps is set.
        /// </summary>
        private object GetBiComValueMap(int textLength, int keyLength, bool fps = false)
        {
            // key/Value/key/Value...
            if (textLength == 0 || keyLength == 0)
                return null;
            if (m_valueById.Count == 0)
                return null;

            byte[] array = m_valueById[0].Value as byte[];
            if (array == null || array.Length == 0)
                return null;

            // With 10-byte text and a 2-byte key, a 24-byte array gives two records; a length that
            // is not a multiple of 12 returns null.
            int chunkLength = textLength + keyLength;
            int count = array.Length / chunkLength;
            if (count * chunkLength != array.Length)
                return null;

            string value = "";
            int offset = 0;
            for (int i = 0; i < count; i++)
            {
                string text = ConvertArray.ToString(array, offset, textLength);
                string key = ConvertArray.ToUInt16(array, offset + textLength).ToString();
                if (value.Length > 0)
                    value += "|";

                value = value + key + "=" + text;
                if (fps)
                    value += " fps";
                offset += chunkLength;
            }
            return value;
        }

        #endregion
    }
}

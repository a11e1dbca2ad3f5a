/*
 * Decodes and re-encodes the keyboard table of a decoder, whose entries carry a type, a key and a
 * body specific to that type. The ConfKbdConfig constructor splits the entries into three lists by
 * type. It hands each body to ConfKbdConfigCameraStr or ConfKbdConfigSalvo2, which parse it and
 * rebuild it through their ValueArray properties. GetByteArray then wraps those bodies again with
 * CreateEntry, one table at a time. ConfKbdConfigCameraMapping is a separate key-to-number list
 * that Remap trims to the keys still present, and the static GetValueViewItems methods turn raw
 * payloads into display trees of ValueViewItem nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// The keyboard (IP matrix) configuration of a decoder (CONF_KBD_CONFIG): a list of entries
    /// [length u16, counting the 6-byte header][type u16][key u16][data], big-endian. The camera
    /// table and the salvo table are written separately, each with its type as descriptor.
    /// </summary>
    public class ConfKbdConfig
    {
        public enum TypeEn : ushort
        {
            Camera = 1,
            Monitor = 2,
            Salvo = 4
        }

        public List<ConfKbdConfigCameraStr> Cameras { get; } = new List<ConfKbdConfigCameraStr>();
        public List<ConfKbdConfigSalvo2> Salvos { get; } = new List<ConfKbdConfigSalvo2>();
        /// <summary>
        /// Monitors share the camera body layout, so they are parsed and written as
        /// ConfKbdConfigCameraStr.
        /// </summary>
        public List<ConfKbdConfigCameraStr> Monitors { get; } = new List<ConfKbdConfigCameraStr>();

        /// <summary>
        /// Reads entries until fewer than 6 bytes remain or an entry is malformed, keeping what was
        /// parsed before it. Entries whose type is not in TypeEn are skipped but still advance pos.
        /// A length below 6 would not carry pos past the header, so it ends the loop.
        /// </summary>
        public ConfKbdConfig(byte[] arr)
        {
            int pos = 0;
            while (arr != null && pos + 6 <= arr.Length)
            {
                int length = (arr[pos] << 8) | arr[pos + 1];
                TypeEn type = (TypeEn)((arr[pos + 2] << 8) | arr[pos + 3]);
                ushort key = (ushort)((arr[pos + 4] << 8) | arr[pos + 5]);
                if (length < 6 || pos + length > arr.Length)
                {
                    break;
                }
                // The body excludes the 6-byte header; a length of 6 gives an empty body, which
                // the element constructors accept and leave at their defaults.
                byte[] data = arr.Skip(pos + 6).Take(length - 6).ToArray();
                switch (type)
                {
                    case TypeEn.Camera:
                        Cameras.Add(new ConfKbdConfigCameraStr(data, key));
                        break;
                    case TypeEn.Monitor:
                        Monitors.Add(new ConfKbdConfigCameraStr(data, key));
                        break;
                    case TypeEn.Salvo:
                        Salvos.Add(new ConfKbdConfigSalvo2(data, key));
                        break;
                }
                pos += length;
            }
        }

        internal static byte[] CreateEntry(TypeEn type, ushort key, byte[] data)
        {
            // Builds the inverse of the header read in the constructor: camera key 3 with an
            // 8-byte body gives 00 0E 00 01 00 03 followed by the body.
            int length = data.Length + 6;
            return new byte[] { (byte)(length >> 8), (byte)length, (byte)((ushort)type >> 8), (byte)type, (byte)(key >> 8), (byte)key }.Concat(data).ToArray();
        }

        /// <summary>The entries of one table.</summary>
        public byte[] GetByteArray(TypeEn type)
        {
            IEnumerable<byte[]> entries;
            // Any type other than Camera or Monitor serialises the salvo list, with the given type
            // written into each header.
            switch (type)
            {
                case TypeEn.Camera:
                    entries = Cameras.Select(c => CreateEntry(type, c.Key, c.ValueArray));
                    break;
                case TypeEn.Monitor:
                    entries = Monitors.Select(c => CreateEntry(type, c.Key, c.ValueArray));
                    break;
                default:
                    entries = Salvos.Select(s => CreateEntry(type, s.Key, s.ValueArray));
                    break;
            }
            // Entries are concatenated in list order with no count or terminator; a reader relies
            // on each length to find the next entry.
            return entries.SelectMany(e => e).ToArray();
        }

        public ConfKbdConfigCameraStr GetCameraByIndex(int index)
        {
            // Out-of-range indexes yield null instead of throwing.
            return index >= 0 && index < Cameras.Count ? Cameras[index] : null;
        }

        public ConfKbdConfigCameraStr GetCameraByKey(ushort key)
        {
            // Returns the first camera with that key, or null; duplicate keys are not merged.
            return Cameras.FirstOrDefault(c => c.Key == key);
        }

        public ConfKbdConfigSalvo2 GetSalvoByIndex(ushort index)
        {
            // The index is unsigned, so only the upper bound needs checking.
            return index < Salvos.Count ? Salvos[index] : null;
        }

        public ConfKbdConfigSalvo2 GetSalvoByKey(ushort key)
        {
            return Salvos.FirstOrDefault(s => s.Key == key);
        }

        /// <summary>
        /// Lists cameras first, then monitors, then one node per salvo with its duration and its
        /// camera keys joined by commas, e.g. "1,4,7".
        /// </summary>
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfKbdConfig config = new ConfKbdConfig(value);
            List<ValueViewItem> result = config.Cameras.Select(c => c.GetValueViewItem("Camera")).ToList();
            result.AddRange(config.Monitors.Select(c => c.GetValueViewItem("Monitor")));
            foreach (ConfKbdConfigSalvo2 salvo in config.Salvos)
            {
                ValueViewItem node = new ValueViewItem("Salvo", salvo.Key);
                node.Nodes = new List<ValueViewItem> { new ValueViewItem("Duration", salvo.Duration), new ValueViewItem("Cameras", string.Join(",", salvo.CameraTableKeys)) };
                result.Add(node);
            }
            return result;
        }
    }

    /// <summary>
    /// One camera of the keyboard table, under its key: [line][coder][preset][flags, bit 0 ONVIF]
    /// [URL length u8][URL][options length u8][options "name=value&amp;..."].
    /// </summary>
    public class ConfKbdConfigCameraStr : IConfKbdConfig
    {
        public ushort Key { get; set; }
        public byte Line { get; set; }
        public byte Coder { get; set; }
        public byte Preset { get; set; }
        public bool IsONVIF { get; set; }
        public string URL { get; set; } = string.Empty;
        public string URLOptions { get; set; } = string.Empty;

        /// <summary>
        /// Computed from URL on every read; the setter discards whatever is assigned.
        /// </summary>
        public byte URLLength
        {
            get { return (byte)Encoding.ASCII.GetByteCount(URL); }
            set { }
        }

        public ConfKbdConfigCameraStr(byte line, byte coder, byte preset, string url, ushort key)
        {
            Line = line;
            Coder = coder;
            Preset = preset;
            URL = url ?? string.Empty;
            Key = key;
        }

        /// <summary>
        /// A body shorter than 5 bytes leaves everything but Key at its default, with an empty URL
        /// and empty options. Otherwise the two length-prefixed strings are read in turn, and
        /// ReadString advances pos past each one.
        /// </summary>
        public ConfKbdConfigCameraStr(byte[] valueArray, ushort key)
        {
            Key = key;
            if (valueArray == null || valueArray.Length < 5)
            {
                return;
            }
            Line = valueArray[0];
            Coder = valueArray[1];
            Preset = valueArray[2];
            // Only bit 0 of the flags byte is kept, and ValueArray writes the byte back as 0 or 1.
            IsONVIF = (valueArray[3] & 1) != 0;
            int pos = 4;
            URL = ReadString(valueArray, ref pos);
            URLOptions = ReadString(valueArray, ref pos);
        }

        /// <summary>
        /// Returns an empty string when pos is at the end. The declared length is clipped to the
        /// bytes left: with a 10-byte body and 20 at pos 4, only 5 characters are read and pos
        /// becomes 10, so the options then read as empty.
        /// </summary>
        private static string ReadString(byte[] arr, ref int pos)
        {
            if (pos >= arr.Length)
            {
                return string.Empty;
            }
            int len = Math.Min(arr[pos], arr.Length - pos - 1);
            string text = Encoding.ASCII.GetString(arr, pos + 1, len);
            pos += len + 1;
            return text;
        }

        public byte[] ValueArray
        {
            get
            {
                // Each string is cut to 255 bytes so its length fits the single prefix byte;
                // Encoding.ASCII writes characters outside ASCII as '?'.
                byte[] url = Encoding.ASCII.GetBytes(URL).Take(255).ToArray();
                byte[] options = Encoding.ASCII.GetBytes(URLOptions).Take(255).ToArray();
                return new byte[] { Line, Coder, Preset, (byte)(IsONVIF ? 1 : 0), (byte)url.Length }.Concat(url)
                    .Concat(new[] { (byte)options.Length }).Concat(options).ToArray();
            }
        }

        public Url GetUrl()
        {
            return new Url(URL);
        }

        public void SetUrl(string url, string urlOptions)
        {
            URL = url ?? string.Empty;
            URLOptions = urlOptions ?? string.Empty;
        }

        public Dictionary<string, string> GetUrlOptions()
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            // Empty pieces between '&' are dropped, a piece without '=' maps to an empty value,
            // and a repeated name keeps its last value: "a=1&b&&a=2" gives a=2 and b="".
            foreach (string option in URLOptions.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = option.IndexOf('=');
                options[eq < 0 ? option : option.Substring(0, eq)] = eq < 0 ? string.Empty : option.Substring(eq + 1);
            }
            return options;
        }

        public void SetUrlOptions(Dictionary<string, string> options)
        {
            // Empty values are written as the bare name, so "c=" read by GetUrlOptions comes back
            // as "c"; the order follows the dictionary's enumeration.
            URLOptions = string.Join("&", options.Select(o => o.Value.Length == 0 ? o.Key : o.Key + "=" + o.Value));
        }

        internal ValueViewItem GetValueViewItem(string name)
        {
            ValueViewItem node = new ValueViewItem(name, Key);
            node.Nodes = new List<ValueViewItem> { new ValueViewItem("Line", Line), new ValueViewItem("Coder", Coder), new ValueViewItem("Preset", Preset),
                new ValueViewItem("URL", URL), new ValueViewItem("Options", URLOptions) };
            return node;
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            // Parses a bare body without an entry header, so the key is reported as 0.
            return new List<ValueViewItem> { new ConfKbdConfigCameraStr(value, 0).GetValueViewItem("Camera") };
        }
    }

    /// <summary>A monitor of the keyboard table; it has the layout of a camera.</summary>
    public static class ConfKbdConfigMonitorStr
    {
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return new List<ValueViewItem> { new ConfKbdConfigCameraStr(value, 0).GetValueViewItem("Monitor") };
        }
    }

    /// <summary>A salvo (camera sequence) under its key: [duration u16][mode u8][repeat u8][count u16][camera keys u16...].</summary>
    public class ConfKbdConfigSalvo2
    {
        /// <summary>
        /// Mode and repeat have no public accessors; they are kept only so that ValueArray can
        /// write them back.
        /// </summary>
        private readonly byte m_mode;
        private readonly byte m_repeat;

        public ushort Key { get; set; }
        public ushort Duration { get; set; }
        public List<ushort> CameraTableKeys { get; set; } = new List<ushort>();

        public ConfKbdConfigSalvo2(ushort duration, byte mode, byte repeat, ushort key)
        {
            Duration = duration;
            m_mode = mode;
            m_repeat = repeat;
            Key = key;
        }

        public ConfKbdConfigSalvo2(byte[] data, ushort key)
        {
            Key = key;
            // A body under 6 bytes leaves the duration at 0 and the list of camera keys empty.
            if (data == null || data.Length < 6)
            {
                return;
            }
            Duration = (ushort)((data[0] << 8) | data[1]);
            m_mode = data[2];
            m_repeat = data[3];
            int count = (data[4] << 8) | data[5];
            // Stops at the declared count or when the next pair would run past the body. Example:
            // count 3 with a 10-byte body yields keys from bytes 6-7 and 8-9; then i = 2 needs
            // byte 11 and the loop ends.
            for (int i = 0; i < count && 7 + 2 * i < data.Length; i++)
            {
                CameraTableKeys.Add((ushort)((data[6 + 2 * i] << 8) | data[7 + 2 * i]));
            }
        }

        public byte[] ValueArray
        {
            get
            {
                // The count is taken from the list, not from the parsed value, so a truncated body
                // is written back with the number of keys it actually holds.
                List<byte> data = new List<byte> { (byte)(Duration >> 8), (byte)Duration, m_mode, m_repeat, (byte)(CameraTableKeys.Count >> 8), (byte)CameraTableKeys.Count };
                foreach (ushort key in CameraTableKeys)
                {
                    data.Add((byte)(key >> 8));
                    data.Add((byte)key);
                }
                return data.ToArray();
            }
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfKbdConfigSalvo2 salvo = new ConfKbdConfigSalvo2(value, 0);
            // Only the duration and the keys are shown; mode and repeat are not displayed.
            return new List<ValueViewItem> { new ValueViewItem("Duration", salvo.Duration), new ValueViewItem("Cameras", string.Join(",", salvo.CameraTableKeys)) };
        }
    }

    /// <summary>Which number each camera key has on the main keyboard: pairs of [key u16][number u16].</summary>
    public class ConfKbdConfigCameraMapping
    {
        public Dictionary<ushort, ushort> Items { get; } = new Dictionary<ushort, ushort>();

        public ConfKbdConfigCameraMapping(byte[] arr)
        {
            // Reads 4-byte pairs; trailing bytes short of a pair are ignored, and a repeated
            // camera key keeps its last number.
            for (int i = 0; arr != null && i + 4 <= arr.Length; i += 4)
            {
                Items[(ushort)((arr[i] << 8) | arr[i + 1])] = (ushort)((arr[i + 2] << 8) | arr[i + 3]);
            }
        }

        public byte[] GetByteArray()
        {
            // Writes the pairs in dictionary enumeration order, each as key then number,
            // big-endian.
            return Items.SelectMany(i => new[] { (byte)(i.Key >> 8), (byte)i.Key, (byte)(i.Value >> 8), (byte)i.Value }).ToArray();
        }

        /// <summary>Keeps the numbers of the cameras that are still in the table.</summary>
        public void Remap(List<ushort> keys)
        {
            // The keys to drop are copied with ToList first, because removing from a Dictionary
            // while enumerating its Keys throws.
            foreach (ushort key in Items.Keys.Where(k => !keys.Contains(k)).ToList())
            {
                Items.Remove(key);
            }
        }
    }

    /// <summary>How the keyboard connects (CONF_KBD_CONNECTION_PARAMS); shown as raw bytes.</summary>
    public class ConfKbdConnectParams : ConfBase
    {
        public ConfKbdConnectParams(byte[] arr) : base(arr)
        {
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            // Shows the payload as hex pairs separated by hyphens, e.g. "0A-FF"; a null payload
            // shows as empty.
            return new List<ValueViewItem> { new ValueViewItem("Value", value == null ? string.Empty : BitConverter.ToString(value)) };
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>Bit rate reduction of one stream: [stream u8][modifier u16, per mille of the bit rate].</summary>
    public class BitrateModifierItem : ConfBase
    {
        public BitrateModifierItem(byte[] arr) : base(arr)
        {
        }

        public byte StreamID { get { return GetByte(0); } }
        public uint BitrateModifier { get { return GetUInt(1, 2); } }
    }

    /// <summary>Audio connectors of a device, one bit each in the u32 of the capabilities.</summary>
    public class AudioOptions
    {
        private uint m_options;

        public void SetOptions(uint options)
        {
            m_options = options;
        }

        public bool LineIn { get { return (m_options & 0x01) != 0; } }
        public bool LineOut { get { return (m_options & 0x02) != 0; } }
        public bool Microphone { get { return (m_options & 0x04) != 0; } }
        public bool Loudspeaker { get { return (m_options & 0x08) != 0; } }
        public bool MicrophoneInternal { get { return (m_options & 0x10) != 0; } }
        public bool MicrophoneExternal { get { return (m_options & 0x20) != 0; } }

        public override int GetHashCode()
        {
            return (int)m_options;
        }
    }

    /// <summary>Licensed video analytics packs: a bit mask, least significant byte first.</summary>
    public class IVAPackList
    {
        private byte[] m_packs;

        public void Set(byte[] packs)
        {
            m_packs = packs;
        }

        /// <summary>True once the device sent its pack list.</summary>
        public bool Valid()
        {
            return m_packs != null;
        }

        private bool Pack(int bit)
        {
            return m_packs != null && bit / 8 < m_packs.Length && (m_packs[bit / 8] & (1 << (bit % 8))) != 0;
        }

        public bool LitePackAvailable { get { return Pack(0); } }
        public bool PerimeterPackAvailable { get { return Pack(1); } }
        public bool BuildingsPackAvailable { get { return Pack(2); } }
        public bool TrafficDetectorPackAvailable { get { return Pack(3); } }
        public bool LPRPackAvailable { get { return Pack(4); } }
        public bool PPEPackAvailable { get { return Pack(5); } }
        public bool AppearancePackAvailable { get { return Pack(6); } }
        public bool VisualGunDetectionPackAvailable { get { return Pack(7); } }

        public int NumPacksAvailable
        {
            get { return m_packs == null ? 0 : m_packs.Sum(b => Enumerable.Range(0, 8).Count(i => (b & (1 << i)) != 0)); }
        }

        public override int GetHashCode()
        {
            return m_packs == null ? 0 : m_packs.Aggregate(17, (h, b) => h * 31 + b);
        }
    }

    /// <summary>
    /// The coders of a video line (RCP coder list, extended): per media type a list of
    /// [coder number u16][capabilities u32].
    /// </summary>
    public class ConfRcpCoderList
    {
        public enum MediaTypeEn : byte
        {
            VideoEncoder = 1,
            AudioEncoder = 2,
            DataEncoder = 3
        }

        public class CoderItem
        {
            public ushort CodingNbr;
            public int CodingCapabilities;
        }

        public List<CoderItem> VideoExtended { get; } = new List<CoderItem>();
        public List<CoderItem> AudioExtended { get; } = new List<CoderItem>();

        public void SetList(MediaTypeEn mediaType, byte[] data)
        {
            List<CoderItem> list = mediaType == MediaTypeEn.AudioEncoder ? AudioExtended : VideoExtended;
            list.Clear();
            for (int i = 0; data != null && i + 6 <= data.Length; i += 6)
            {
                list.Add(new CoderItem
                {
                    CodingNbr = (ushort)((data[i] << 8) | data[i + 1]),
                    CodingCapabilities = (data[i + 2] << 24) | (data[i + 3] << 16) | (data[i + 4] << 8) | data[i + 5]
                });
            }
        }
    }

    /// <summary>Operating modes of the H.264 encoder base, verbose: tagged fields, tag = mode, data = its name.</summary>
    public class ConfH264EncBaseOpModeCapsVerbose
    {
        private readonly Dictionary<ushort, byte[]> m_modes;

        public ConfH264EncBaseOpModeCapsVerbose(byte[] arr)
        {
            m_modes = ConfTaggedFields.Parse(arr);
        }

        /// <summary>Name and mode of each mode, as the page's value map takes them.</summary>
        public List<StringPairObject> GetValueMap()
        {
            return m_modes.Keys.Select(k => new StringPairObject(ConfTaggedFields.GetString(m_modes, k), k.ToString())).ToList();
        }
    }

    /// <summary>Resolutions recommended for JPEG posting: pairs of [width u16][height u16].</summary>
    public class ConfRecommendedJpegPostingResolutions
    {
        private readonly byte[] m_arr;

        public ConfRecommendedJpegPostingResolutions(byte[] arr)
        {
            m_arr = arr;
        }

        public List<IntPairObject> Get()
        {
            List<IntPairObject> result = new List<IntPairObject>();
            for (int i = 0; m_arr != null && i + 4 <= m_arr.Length; i += 4)
            {
                result.Add(new IntPairObject((m_arr[i] << 8) | m_arr[i + 1], (m_arr[i + 2] << 8) | m_arr[i + 3]));
            }
            return result;
        }
    }

    /// <summary>Lists the tagged fields of a payload: text where it reads as text, else the bytes.</summary>
    public static class ConfTaggedValueView
    {
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return ConfTaggedFields.Parse(value).Select(f => new ValueViewItem(string.Format("Tag 0x{0:X4}", f.Key),
                f.Value.All(b => b == 0 || (b >= 0x20 && b < 0x7F)) && f.Value.Length > 1 ? (object)Encoding.ASCII.GetString(f.Value).TrimEnd('\0') : BitConverter.ToString(f.Value))).ToList();
        }
    }

    /// <summary>SNMP user profile (CONF_SNMP_USER_PROFILE), tagged.</summary>
    public static class ConfSnmpUserProfile
    {
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return ConfTaggedValueView.GetValueViewItems(value);
        }
    }

    /// <summary>Stamping (CONF_STAMP), tagged.</summary>
    public static class ConfStamp
    {
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return ConfTaggedValueView.GetValueViewItems(value);
        }
    }
}

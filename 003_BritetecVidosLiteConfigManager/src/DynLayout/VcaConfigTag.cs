/*
 * Reads and writes the tags of a VCA configuration block and turns a tag number into its typed
 * subclass. A tag is parsed from a byte buffer by the offset constructor, or built from a number
 * and a payload. CopyTo writes it back in the same form: a 4-byte header, then the payload. A
 * parsed tag whose size field fit the buffer therefore gives back its original bytes. Create wraps
 * a raw tag in the subclass its number selects. Subclasses reach the payload through GetByte and
 * SetByte, which read zero past the end and grow the array on write.
 */
using System;
using System.Linq;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// A VCA configuration block: a 4-byte big-endian id followed by tags.
    /// </summary>
    public interface IVcaConfiguration
    {
        uint Id { get; }
        /// <summary>Byte count of id and tags, without the 4 zero bytes that end the buffer.</summary>
        uint Length { get; }
        /// <summary>
        /// Length counts the bytes before the 4 trailing zero bytes, so Buffer holds Length + 4
        /// bytes.
        /// </summary>
        byte[] Buffer { get; }
        VcaConfigTag GetTag(uint tag);
        void AddTag(VcaConfigTag tag);
        void RemoveTag(uint tag);
    }

    /// <summary>
    /// One tag of a VCA configuration: 2-byte tag number and 2-byte payload size (both big endian),
    /// then the payload.
    /// </summary>
    public class VcaConfigTag
    {
        /// <summary>Tag numbers of the program's typed tags.</summary>
        public enum TagEnum : uint
        {
            SensitivityMaskBlockBased = 0x0008,
            TamperDetection2 = 0x0012,
            ImageArea = 0x0020,
            LineSettings = 0x0021,
            Limits = 0x0022,
            FrameResolution = 0x0023,
            SensitivityMaskPolygonBased = 0x0044,
            TrackingSettings = 0x0046,
            TamperDetection3 = 0x0049,
            SensitiveArea = 0x004D,
            TamperDetection4 = 0x004E,
            CameraParameterRange = 0x0060,
            DeviceCapabilities = 0x0064,
            ImgFireDetectionMask = 0x0070,
            ImgFireFlameDetection = 0x0071,
            ImgFireSmokeDetection = 0x0072,
            FlowSettings = 0x0080,
            Script = 0x0090,
            AlarmBitMask = 0x0A23,
            AggregationTime = 0x0ACA,
            MotionDebounceTime = 0x0ACB,
            SodSampleCollection = 0x0C97,
            /// <summary>Payload is a whole configuration block (id and tags).</summary>
            Container = 0x0CFF,
            CalibCameraOrientation = 0x1000,
            CalibCameraSurrounding = 0x1002,
            CalibCameraFocalLength = 0x1022,
            ProfileNameGroup = 0x0F00
        }

        public enum TagType : uint
        {
            /// <summary>
            /// Each member has the same value as the TagEnum member it names, so casts between the
            /// two enums keep the number.
            /// </summary>
            TAG_IMAGE_AREA = TagEnum.ImageArea,
            TAG_LINE_SETTINGS = TagEnum.LineSettings
        }

        /// <summary>Ids of the 4-byte block header.</summary>
        public enum TargetEnum : uint
        {
            CompatibilityLayer = 0x00050F02
        }

        /// <summary>Tags read by the "vca:" protocol manager.</summary>
        public enum Index : ushort
        {
            /// <summary>
            /// The casts to ushort keep the values, since every TagEnum number fits in the 16-bit
            /// tag field of the header.
            /// </summary>
            MaskSensitivity = (ushort)TagEnum.SensitivityMaskBlockBased,
            AlarmSensitivity = 0x0061,
            FenceAlarmSensitivity = 0x0062,
            AlarmSensitivityMask = 0x0063,
            DeviceCapabilities = (ushort)TagEnum.DeviceCapabilities
        }

        public uint Tag { get; protected set; }

        public byte[] Payload { get; protected set; }

        /// <summary>Payload length in bytes.</summary>
        public int Length { get { return Payload.Length; } }

        /// <summary>
        /// A null payload becomes an empty array, so Length, CopyTo and Equals never get a null
        /// payload from this constructor.
        /// </summary>
        public VcaConfigTag(uint tag, byte[] payload)
        {
            Tag = tag;
            Payload = payload ?? new byte[0];
        }

        /// <summary>
        /// Reads the tag that starts at offset in data. A size running past the end of data is cut
        /// at the end.
        /// </summary>
        public VcaConfigTag(byte[] data, uint offset)
        {
            int ofs = (int)offset;
            // The 4 header bytes at offset must lie inside data, since ReadUInt16 indexes the
            // array directly.
            Tag = ReadUInt16(data, ofs);
            // The size field is capped at the bytes left after the header. For example, data of 10
            // bytes, offset 2 and a size field of 8 give Min(8, 10 - 2 - 4) = 4, so only 4 payload
            // bytes are copied.
            int size = Math.Min(ReadUInt16(data, ofs + 2), Math.Max(0, data.Length - ofs - 4));
            Payload = new byte[size];
            Array.Copy(data, ofs + 4, Payload, 0, size);
        }

        /// <summary>
        /// The typed tags made by Create use this constructor. The new object gets the same Tag and
        /// the very same Payload array, so writes through one show in the other until EnsureLength
        /// replaces the array.
        /// </summary>
        protected VcaConfigTag(VcaConfigTag tag) : this(tag.Tag, tag.Payload)
        {
        }

        /// <summary>Writes header and payload at offset; returns the bytes written.</summary>
        public int CopyTo(byte[] target, int offset)
        {
            // The tag number and the payload size each take 16 bits, so target needs offset + 4 +
            // Length bytes. The return value lets a caller move its write offset to the next tag.
            WriteUInt16(target, offset, (ushort)Tag);
            WriteUInt16(target, offset + 2, (ushort)Payload.Length);
            Array.Copy(Payload, 0, target, offset + 4, Payload.Length);
            return Payload.Length + 4;
        }

        /// <summary>
        /// The typed tag for the tag number, so callers may cast what GetTag returns.
        /// </summary>
        public static VcaConfigTag Create(uint tag, byte[] payload)
        {
            // The raw tag is built first, and every typed subclass is made from it through the
            // copy constructor. Numbers not listed, such as Container or FlowSettings, come back
            // as a plain VcaConfigTag.
            var raw = new VcaConfigTag(tag, payload);
            switch ((TagEnum)tag)
            {
                case TagEnum.TamperDetection2: return new VcaConfigTamperDetection2(raw);
                case TagEnum.ImageArea: return new VcaConfigImageArea(raw);
                case TagEnum.LineSettings: return new VcaConfigLineSettings(raw);
                case TagEnum.Limits: return new VcaConfigLimits(raw);
                case TagEnum.FrameResolution: return new VcaFrameResolution(raw);
                case TagEnum.SensitivityMaskPolygonBased: return new VcaSensitivityMaskPolygonBased(raw);
                case TagEnum.TrackingSettings: return new VcaTrackingSettings(raw);
                case TagEnum.TamperDetection3: return new VcaConfigTamperDetection3(raw);
                case TagEnum.SensitiveArea: return new VcaSensitiveArea(raw);
                case TagEnum.TamperDetection4: return new VcaConfigTamperDetection4(raw);
                case TagEnum.CameraParameterRange: return new VcaParameterRange(raw);
                case TagEnum.DeviceCapabilities: return new VcaDeviceCapabilities(raw);
                case TagEnum.ImgFireDetectionMask: return new VcaFireDetectionMask(raw);
                case TagEnum.ImgFireFlameDetection: return new VcaConfigFlameDetection(raw);
                case TagEnum.ImgFireSmokeDetection: return new VcaConfigSmokeDetection(raw);
                case TagEnum.Script: return new VcaConfigScript(raw);
                case TagEnum.AlarmBitMask: return new VcaConfigAlarmBitMask(raw);
                case TagEnum.SodSampleCollection: return new VcaSODSampleZipFile(raw);
                case TagEnum.CalibCameraOrientation: return new CalibCameraOrientation(raw);
                case TagEnum.CalibCameraSurrounding: return new CalibCameraSurrounding(raw);
                case TagEnum.CalibCameraFocalLength: return new CalibCameraFocalLength(raw);
                default: return raw;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as VcaConfigTag;
            // Equal means the same tag number and the same payload bytes in the same order. This
            // method does not compare runtime types.
            return other != null && other.Tag == Tag && other.Payload.SequenceEqual(Payload);
        }

        public override int GetHashCode()
        {
            // The hash uses only the tag number and the payload length, which Equals also requires
            // to match, so equal tags always hash alike.
            return (int)Tag ^ Payload.Length;
        }

        public override string ToString()
        {
            return string.Format("tag 0x{0:X4} ({1} bytes)", Tag, Length);
        }

        public static ushort ReadUInt16(byte[] data, int offset)
        {
            // The byte at offset is the high byte; e.g. bytes 0x01 0x2C give 0x012C = 300.
            return (ushort)((data[offset] << 8) | data[offset + 1]);
        }

        public static uint ReadUInt32(byte[] data, int offset)
        {
            // The high word is read first; e.g. bytes 00 05 0F 02 give 0x00050F02, the
            // CompatibilityLayer id.
            return ((uint)ReadUInt16(data, offset) << 16) | ReadUInt16(data, offset + 2);
        }

        public static void WriteUInt16(byte[] data, int offset, ushort value)
        {
            // The high byte is written first, mirroring ReadUInt16; e.g. 300 becomes 0x01 0x2C.
            data[offset] = (byte)(value >> 8);
            data[offset + 1] = (byte)value;
        }

        public static void WriteUInt32(byte[] data, int offset, uint value)
        {
            WriteUInt16(data, offset, (ushort)(value >> 16));
            WriteUInt16(data, offset + 2, (ushort)value);
        }

        /// <summary>Payload with room for at least length bytes; the content is kept.</summary>
        protected void EnsureLength(int length)
        {
            // The payload grows to exactly length and never shrinks, and the new bytes are zero.
            // Payload then refers to a new array, so it is no longer shared with a tag made by the
            // copy constructor.
            if (Payload.Length < length)
            {
                var p = new byte[length];
                Array.Copy(Payload, p, Payload.Length);
                Payload = p;
            }
        }

        protected byte GetByte(int offset)
        {
            // Offsets past the end read as 0, so a short payload reads like one padded with zeros.
            return offset < Payload.Length ? Payload[offset] : (byte)0;
        }

        protected void SetByte(int offset, byte value)
        {
            // For example, a 2-byte payload and SetByte(4, v) give a 5-byte payload whose bytes 2
            // and 3 are zero.
            EnsureLength(offset + 1);
            Payload[offset] = value;
        }
    }

    /// <summary>The rule script of a configuration, as text.</summary>
    public class VcaConfigScript : VcaConfigTag
    {
        /// <summary>
        /// A null text gives an empty payload. The text is stored as UTF-8 with no trailing zero
        /// byte.
        /// </summary>
        public VcaConfigScript(string text) : base((uint)TagEnum.Script, Encoding.UTF8.GetBytes(text ?? ""))
        {
        }

        public VcaConfigScript(VcaConfigTag tag) : base(tag)
        {
        }

        public string Text
        {
            // Trailing zero bytes are dropped, so a zero-padded script reads the same as an
            // unpadded one.
            get { return Encoding.UTF8.GetString(Payload).TrimEnd('\0'); }
        }
    }
}

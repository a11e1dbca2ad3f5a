using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Polygons: a count byte, then per area a byte with the vertex count less 3 (low 6 bits), a
    /// flag byte (bit 7: rectangle) and the vertices (x, y as big-endian 16-bit values).
    /// </summary>
    public class VcaSensitivityMaskPolygonBased : VcaConfigTag
    {
        private readonly byte m_maxNodes = 64;

        /// <summary>A mask of count areas, each empty until SetPolygon fills it.</summary>
        public VcaSensitivityMaskPolygonBased(byte count, byte maxNodes)
            : base((uint)TagEnum.SensitivityMaskPolygonBased, new byte[1 + count * 14])
        {
            Payload[0] = count;
            m_maxNodes = maxNodes;
        }

        public VcaSensitivityMaskPolygonBased(VcaConfigTag tag) : base(tag)
        {
        }

        public byte NumberOfImageAreas
        {
            get { return GetByte(0); }
        }

        /// <summary>Offset of the area in Payload.</summary>
        public int GetImageAreaPos(uint area)
        {
            int pos = 1;
            for (uint i = 0; i < area; i++)
                pos += 2 + (int)AreaVertices(pos) * 4;
            return pos;
        }

        private uint AreaVertices(int pos)
        {
            return (uint)(GetByte(pos) & 0x3F) + 3;
        }

        public uint NumberOfVertices(uint area)
        {
            return AreaVertices(GetImageAreaPos(area));
        }

        public uint VertexX(uint area, uint vertex)
        {
            int pos = GetImageAreaPos(area) + 2 + (int)vertex * 4;
            return pos + 4 <= Payload.Length ? ReadUInt16(Payload, pos) : 0u;
        }

        public uint VertexY(uint area, uint vertex)
        {
            int pos = GetImageAreaPos(area) + 4 + (int)vertex * 4;
            return pos + 2 <= Payload.Length ? ReadUInt16(Payload, pos) : 0u;
        }

        /// <summary>
        /// Sets the area from its encoding (header bytes and vertices); bytes past its vertex
        /// count are not stored.
        /// </summary>
        public void SetPolygon(byte area, byte[] polygon)
        {
            int pos = GetImageAreaPos(area);
            int oldLength = 2 + (int)AreaVertices(pos) * 4;
            int vertices = Math.Min((polygon[0] & 0x3F) + 3, m_maxNodes);
            int newLength = 2 + vertices * 4;
            var p = new byte[Payload.Length - oldLength + newLength];
            Array.Copy(Payload, p, pos);
            Array.Copy(polygon, 0, p, pos, Math.Min(newLength, polygon.Length));
            p[pos] = (byte)((polygon[0] & 0xC0) | (vertices - 3));
            Array.Copy(Payload, pos + oldLength, p, pos + newLength, Payload.Length - pos - oldLength);
            Payload = p;
        }
    }

    /// <summary>A grid of cells: CellsX, CellsY, then one bit per cell, row by row.</summary>
    public class VcaSensitivityMaskBlockBased : VcaConfigTag
    {
        public VcaSensitivityMaskBlockBased(VcaConfigTag tag) : base(tag)
        {
        }

        public byte CellsX { get { return GetByte(0); } }

        public byte CellsY { get { return GetByte(1); } }

        public bool Mask(byte x, byte y)
        {
            int bit = y * CellsX + x;
            return (GetByte(2 + bit / 8) & (1 << (bit % 8))) != 0;
        }
    }

    /// <summary>
    /// A sensitive area: a flag byte (bit 7: polygons), then a polygon mask or a cell grid.
    /// </summary>
    public class VcaSensitiveArea : VcaConfigTag
    {
        public VcaSensitiveArea(VcaConfigTag tag) : base(tag)
        {
        }

        public bool UsePolygon
        {
            get { return (GetByte(0) & 0x80) != 0; }
        }

        public VcaSensitivityMaskPolygonBased SensitivityPolygonMask
        {
            get { return new VcaSensitivityMaskPolygonBased(new VcaConfigTag((uint)TagEnum.SensitivityMaskPolygonBased, Payload.Skip(1).ToArray())); }
        }

        public VcaSensitivityMaskBlockBased SensitivityBlockMask
        {
            get { return new VcaSensitivityMaskBlockBased(new VcaConfigTag((uint)TagEnum.SensitivityMaskBlockBased, Payload.Skip(1).ToArray())); }
        }
    }

    /// <summary>Tamper detection 2: CellsX, CellsY, then one bit per cell, row by row.</summary>
    public class VcaConfigTamperDetection2 : VcaConfigTag
    {
        public VcaConfigTamperDetection2(VcaConfigTag tag) : base(tag)
        {
        }

        public byte CellsX { get { return GetByte(0); } }

        public byte CellsY { get { return GetByte(1); } }

        public BitArray Mask
        {
            get
            {
                var bits = new BitArray(Payload.Skip(2).ToArray());
                bits.Length = Math.Max(bits.Length, CellsX * CellsY);
                return bits;
            }
        }
    }

    /// <summary>Tamper detection 3: a sensitive area.</summary>
    public class VcaConfigTamperDetection3 : VcaConfigTag
    {
        public VcaConfigTamperDetection3(VcaConfigTag tag) : base(tag)
        {
        }

        public VcaSensitiveArea SensitivityMask
        {
            get { return new VcaSensitiveArea(new VcaConfigTag((uint)TagEnum.SensitiveArea, Payload)); }
        }
    }

    /// <summary>
    /// Tamper detection 4: five value bytes (the first counts the enable flags), the enable flag
    /// bytes, then a sensitive area.
    /// </summary>
    public class VcaConfigTamperDetection4 : VcaConfigTag
    {
        public VcaConfigTamperDetection4(VcaConfigTag tag) : base(tag)
        {
        }

        public int BytesForEnableFlags
        {
            get { return (GetByte(0) + 7) / 8; }
        }

        public VcaSensitiveArea SensitiveArea
        {
            get { return new VcaSensitiveArea(new VcaConfigTag((uint)TagEnum.SensitiveArea, Payload.Skip(5 + BytesForEnableFlags).ToArray())); }
        }
    }

    /// <summary>A detector polygon: detector id (4 bytes), vertex count, vertices.</summary>
    public class VcaConfigImageArea : VcaConfigTag
    {
        /// <summary>Bytes before the vertex count.</summary>
        protected virtual int HeaderLength { get { return 4; } }

        public VcaConfigImageArea(byte maxNodes) : this((uint)TagEnum.ImageArea, maxNodes, 4)
        {
        }

        protected VcaConfigImageArea(uint tag, byte maxNodes, int header) : base(tag, new byte[header + 1 + maxNodes * 4])
        {
        }

        public VcaConfigImageArea(VcaConfigTag tag) : base(tag)
        {
        }

        public uint DetectorId
        {
            get { return Payload.Length >= 4 ? ReadUInt32(Payload, 0) : 0u; }
            set { EnsureLength(4); WriteUInt32(Payload, 0, value); }
        }

        public uint NumberOfVertices
        {
            get { return GetByte(HeaderLength); }
        }

        public void SetNumberOfVertices(uint count)
        {
            SetByte(HeaderLength, (byte)count);
            EnsureLength(HeaderLength + 1 + (int)count * 4);
        }

        public uint VertexX(uint vertex)
        {
            return ReadUInt16(Payload, HeaderLength + 1 + (int)vertex * 4);
        }

        public uint VertexY(uint vertex)
        {
            return ReadUInt16(Payload, HeaderLength + 3 + (int)vertex * 4);
        }

        public void SetVertexX(uint vertex, uint x)
        {
            EnsureLength(HeaderLength + 5 + (int)vertex * 4);
            WriteUInt16(Payload, HeaderLength + 1 + (int)vertex * 4, (ushort)x);
        }

        public void SetVertexY(uint vertex, uint y)
        {
            EnsureLength(HeaderLength + 5 + (int)vertex * 4);
            WriteUInt16(Payload, HeaderLength + 3 + (int)vertex * 4, (ushort)y);
        }
    }

    /// <summary>A detector line: detector id (4 bytes), direction, vertex count, vertices.</summary>
    public class VcaConfigLineSettings : VcaConfigImageArea
    {
        public enum DirectionMode : byte
        {
            Any = 0,
            Forward = 1,
            Left = Forward,
            Backward = 2,
            Right = Backward
        }

        protected override int HeaderLength { get { return 5; } }

        public VcaConfigLineSettings(byte maxNodes) : base((uint)TagEnum.LineSettings, maxNodes, 5)
        {
        }

        public VcaConfigLineSettings(VcaConfigTag tag) : base(tag)
        {
        }

        public DirectionMode Direction
        {
            get { return (DirectionMode)GetByte(4); }
            set { SetByte(4, (byte)value); }
        }
    }

    /// <summary>Editor limits: maximum nodes per polygon and rectangle mode.</summary>
    public class VcaConfigLimits : VcaConfigTag
    {
        public VcaConfigLimits() : base((uint)TagEnum.Limits, new byte[2])
        {
        }

        public VcaConfigLimits(VcaConfigTag tag) : base(tag)
        {
        }

        public byte MaximumNodes
        {
            get { return GetByte(0); }
            set { SetByte(0, value); }
        }

        public bool RectangleMode
        {
            get { return GetByte(1) != 0; }
            set { SetByte(1, (byte)(value ? 1 : 0)); }
        }
    }

    /// <summary>The size of the picture the coordinates refer to.</summary>
    public class VcaFrameResolution : VcaConfigTag
    {
        public VcaFrameResolution() : base((uint)TagEnum.FrameResolution, new byte[4])
        {
        }

        public VcaFrameResolution(VcaConfigTag tag) : base(tag)
        {
        }

        public ushort Width
        {
            get { return ReadUInt16(Payload, 0); }
            set { EnsureLength(4); WriteUInt16(Payload, 0, value); }
        }

        public ushort Height
        {
            get { return ReadUInt16(Payload, 2); }
            set { EnsureLength(4); WriteUInt16(Payload, 2, value); }
        }
    }

    /// <summary>The alarm bits of the analytics (4 bytes).</summary>
    public class VcaConfigAlarmBitMask : VcaConfigTag
    {
        public VcaConfigAlarmBitMask() : this(new byte[4])
        {
        }

        public VcaConfigAlarmBitMask(byte[] mask) : base((uint)TagEnum.AlarmBitMask, mask)
        {
        }

        public VcaConfigAlarmBitMask(VcaConfigTag tag) : base(tag)
        {
        }

        public byte[] Mask
        {
            get { return Payload; }
        }
    }

    /// <summary>Tracking settings; the first byte is the tracking mode.</summary>
    public class VcaTrackingSettings : VcaConfigTag
    {
        public enum TrackingModeTypes : byte
        {
            Tracking2D = 1,
            Perimeter2D = 4,
            Traffic2D = 6,
            Weapon2D = 8,
            PPE = 9,
            Appearance2D = 10,
            LiteTracking2D = 11
        }

        public VcaTrackingSettings() : base((uint)TagEnum.TrackingSettings, new byte[1])
        {
        }

        public VcaTrackingSettings(VcaConfigTag tag) : base(tag)
        {
        }

        public byte TrackingMode
        {
            get { return GetByte(0); }
            set { SetByte(0, value); }
        }
    }

    /// <summary>
    /// Device capabilities: one byte each, the capability number in the upper 7 bits and the
    /// supported flag in bit 0.
    /// </summary>
    public class VcaDeviceCapabilities : VcaConfigTag
    {
        public enum Capability : byte
        {
            PPEMonitoring = 1,
            AppearanceTracking = 2
        }

        public VcaDeviceCapabilities() : base((uint)TagEnum.DeviceCapabilities, new byte[0])
        {
        }

        public VcaDeviceCapabilities(VcaConfigTag tag) : base(tag)
        {
        }

        public bool GetCapability(Capability capability)
        {
            return Payload.Any(b => (b >> 1) == (byte)capability && (b & 1) != 0);
        }
    }

    /// <summary>
    /// Parameter ranges: entries of type byte, then minimum, maximum and increment as big-endian
    /// 16-bit values.
    /// </summary>
    public class VcaParameterRange : VcaConfigTag
    {
        public enum Type : byte
        {
            TRIGGER_LENGTH = 1,
            SmokeSensitivity = 2,
            FlameSensitivity = 3,
            SmokeVerificationTime = 4,
            FlameVerificationTime = 5
        }

        /// <summary>Ranges used when the device sends none.</summary>
        private static readonly Dictionary<Type, uint[]> s_defaults = new Dictionary<Type, uint[]>
        {
            { Type.TRIGGER_LENGTH, new uint[] { 5, 9999, 1 } },
            { Type.SmokeSensitivity, new uint[] { 1, 10, 1 } },
            { Type.FlameSensitivity, new uint[] { 1, 10, 1 } },
            { Type.SmokeVerificationTime, new uint[] { 1, 60, 1 } },
            { Type.FlameVerificationTime, new uint[] { 1, 60, 1 } }
        };

        public VcaParameterRange() : base((uint)TagEnum.CameraParameterRange, new byte[0])
        {
        }

        public VcaParameterRange(VcaConfigTag tag) : base(tag)
        {
        }

        private uint Get(Type type, int field)
        {
            for (int pos = 0; pos + 7 <= Payload.Length; pos += 7)
            {
                if (Payload[pos] == (byte)type)
                    return ReadUInt16(Payload, pos + 1 + field * 2);
            }
            return s_defaults[type][field];
        }

        public uint Min(Type type) { return Get(type, 0); }

        public uint Max(Type type) { return Get(type, 1); }

        public uint Increment(Type type) { return Get(type, 2); }
    }

    /// <summary>
    /// Fire detection areas: a count byte, then per area a byte with the vertex count less 3, a
    /// byte with the mask type (high nibble) and the TLV count (low nibble), the vertices and the
    /// TLVs (a byte with length and type nibbles, then length bytes).
    /// </summary>
    public class VcaFireDetectionMask : VcaConfigTag
    {
        public VcaFireDetectionMask(byte[] payload) : base((uint)TagEnum.ImgFireDetectionMask, payload)
        {
        }

        public VcaFireDetectionMask(VcaConfigTag tag) : base(tag)
        {
        }

        public uint NumberOfAreas
        {
            get { return GetByte(0); }
        }

        public int GetImageAreaPos(uint area)
        {
            int pos = 1;
            for (uint i = 0; i < area; i++)
            {
                int tlvs = GetByte(pos + 1) & 0x0F;
                pos += 2 + ((GetByte(pos) & 0x3F) + 3) * VertexLength;
                for (int t = 0; t < tlvs; t++)
                    pos += 1 + (GetByte(pos) >> 4);
            }
            return pos;
        }

        private const int VertexLength = 4;
    }

    /// <summary>Fire detection settings: enabled, sensitivity, verification time.</summary>
    public class VcaConfigFireDetection : VcaConfigTag
    {
        public VcaConfigFireDetection(VcaConfigTag tag) : base(tag)
        {
        }

        public bool DetectionEnabled
        {
            get { return GetByte(0) != 0; }
            set { SetByte(0, (byte)(value ? 1 : 0)); }
        }

        public byte Sensitivity
        {
            get { return GetByte(1); }
            set { SetByte(1, value); }
        }

        public byte VerificationTime
        {
            get { return GetByte(2); }
            set { SetByte(2, value); }
        }
    }

    public class VcaConfigFlameDetection : VcaConfigFireDetection
    {
        public VcaConfigFlameDetection(VcaConfigTag tag) : base(tag)
        {
        }
    }

    public class VcaConfigSmokeDetection : VcaConfigFireDetection
    {
        public VcaConfigSmokeDetection(VcaConfigTag tag) : base(tag)
        {
        }
    }

    /// <summary>The trained samples of the camera trainer: a zip of the sample folder.</summary>
    public class VcaSODSampleZipFile : VcaConfigTag
    {
        /// <summary>Zips the folder; a missing folder gives an empty tag.</summary>
        public VcaSODSampleZipFile(string path) : base((uint)TagEnum.SodSampleCollection, Zip(path))
        {
        }

        public VcaSODSampleZipFile(VcaConfigTag tag) : base(tag)
        {
        }

        private static byte[] Zip(string path)
        {
            if (!Directory.Exists(path) || !Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).Any())
                return new byte[0];
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                        zip.CreateEntryFromFile(file, file.Substring(path.Length).TrimStart('\\', '/').Replace('\\', '/'));
                }
                return ms.ToArray();
            }
        }

        /// <summary>Unpacks the samples into the folder, replacing files of the same name.</summary>
        public void Export(string path)
        {
            if (Length == 0)
                return;
            using (var zip = new ZipArchive(new MemoryStream(Payload), ZipArchiveMode.Read))
            {
                foreach (var entry in zip.Entries)
                {
                    string file = Path.Combine(path, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    entry.ExtractToFile(file, true);
                }
            }
        }

        public void Export(IEnumerable<string> paths)
        {
            foreach (var path in paths)
                Export(path);
        }
    }

    /// <summary>A camera trainer detector name: id count, ids (4 bytes each), then the name.</summary>
    public class VcaSODDetectorName : VcaConfigTag
    {
        public VcaSODDetectorName(VcaConfigTag tag) : base(tag)
        {
        }

        public uint[] DetectorId
        {
            get
            {
                int count = Math.Min(GetByte(0), (Payload.Length - 1) / 4);
                return Enumerable.Range(0, count).Select(i => ReadUInt32(Payload, 1 + i * 4)).ToArray();
            }
        }

        public string Name
        {
            get { return Encoding.UTF8.GetString(Payload, 1 + DetectorId.Length * 4, Payload.Length - 1 - DetectorId.Length * 4).TrimEnd('\0'); }
        }
    }

    /// <summary>Camera orientation for calibration; the info bytes are 0 while an angle is unknown.</summary>
    public class CalibCameraOrientation : VcaConfigTag
    {
        public CalibCameraOrientation(VcaConfigTag tag) : base(tag)
        {
        }

        public byte RollAngleInfo { get { return GetByte(0); } }

        public byte TiltAngleInfo { get { return GetByte(1); } }
    }

    /// <summary>Camera surrounding for calibration; the info byte is 0 while the elevation is unknown.</summary>
    public class CalibCameraSurrounding : VcaConfigTag
    {
        public CalibCameraSurrounding(VcaConfigTag tag) : base(tag)
        {
        }

        public byte ElevationInfo { get { return GetByte(0); } }
    }

    /// <summary>Focal length for calibration; the info byte is 0 while it is unknown.</summary>
    public class CalibCameraFocalLength : VcaConfigTag
    {
        public CalibCameraFocalLength(VcaConfigTag tag) : base(tag)
        {
        }

        public byte Info { get { return GetByte(0); } }
    }
}

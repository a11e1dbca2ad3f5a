using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager
{
    /// <summary>
    /// A VCA configuration as the device and the VCA editor exchange it: a 4-byte big-endian id,
    /// then tags (2-byte tag, 2-byte size, payload), ended by 4 zero bytes. A configuration may
    /// hold whole configurations as container tags: the first is the viproc block, the next ones
    /// the operator (rule engine) and detector parameter blocks.
    /// </summary>
    public class VcaConfiguration : IVcaConfiguration
    {
        private readonly List<VcaConfigTag> m_tags = new List<VcaConfigTag>();

        public uint Id { get; private set; }

        public VcaConfiguration(uint id)
        {
            Id = id;
        }

        /// <summary>
        /// Parses id and tags. Parsing stops at a zero header or at a tag that runs past the end.
        /// </summary>
        public VcaConfiguration(byte[] buffer)
        {
            if (buffer == null || buffer.Length < 4)
                return;
            Id = VcaConfigTag.ReadUInt32(buffer, 0);
            for (int ofs = 4; ofs + 4 <= buffer.Length; )
            {
                ushort tag = VcaConfigTag.ReadUInt16(buffer, ofs);
                ushort size = VcaConfigTag.ReadUInt16(buffer, ofs + 2);
                if ((tag == 0 && size == 0) || ofs + 4 + size > buffer.Length)
                    break;
                var payload = new byte[size];
                Array.Copy(buffer, ofs + 4, payload, 0, size);
                m_tags.Add(VcaConfigTag.Create(tag, payload));
                ofs += 4 + size;
            }
        }

        /// <summary>A configuration with the given id whose tags follow in data (no id in data).</summary>
        public VcaConfiguration(uint id, byte[] data) : this(Prepend(id, data))
        {
        }

        private static byte[] Prepend(uint id, byte[] data)
        {
            data = data ?? new byte[0];
            var buffer = new byte[data.Length + 4];
            VcaConfigTag.WriteUInt32(buffer, 0, id);
            Array.Copy(data, 0, buffer, 4, data.Length);
            return buffer;
        }

        public uint Length
        {
            get { return (uint)(4 + m_tags.Sum(t => t.Length + 4)); }
        }

        public byte[] Buffer
        {
            get
            {
                var buffer = new byte[Length + 4];
                VcaConfigTag.WriteUInt32(buffer, 0, Id);
                int ofs = 4;
                foreach (var tag in m_tags)
                    ofs += tag.CopyTo(buffer, ofs);
                return buffer;
            }
        }

        #region Tags

        public VcaConfigTag GetTag(uint tag)
        {
            return m_tags.FirstOrDefault(t => t.Tag == tag) ?? Containers().Select(c => c.GetTag(tag)).FirstOrDefault(t => t != null);
        }

        /// <summary>The tag in the block with the given id (this one or a container).</summary>
        public VcaConfigTag GetTag(uint tag, uint id)
        {
            return Block(id)?.GetTag(tag);
        }

        public List<VcaConfigTag> GetTags(uint tag)
        {
            return m_tags.Where(t => t.Tag == tag).Concat(Containers().SelectMany(c => c.GetTags(tag))).ToList();
        }

        /// <summary>The tags of the listed numbers in the block with the given id; id 0 means all blocks.</summary>
        public List<VcaConfigTag> GetTags(uint[] tags, uint id)
        {
            if (id == 0)
                return tags.SelectMany(t => GetTags(t)).ToList();
            var block = Block(id);
            return block == null ? null : tags.SelectMany(t => block.GetTags(t)).ToList();
        }

        /// <summary>The tags inside the group tags of the given number (a group's payload is a tag list).</summary>
        public List<VcaConfigTag> GetTags(int groupTag, int innerTag)
        {
            var result = new List<VcaConfigTag>();
            foreach (var group in GetTags((uint)groupTag))
            {
                var inner = new VcaConfiguration(0, group.Payload);
                result.AddRange(inner.m_tags.Where(t => t.Tag == innerTag)
                    .Select(t => groupTag == (int)VcaConfigTag.TagEnum.ProfileNameGroup ? new VcaSODDetectorName(t) : t));
            }
            return result.Count > 0 ? result : null;
        }

        public void AddTag(VcaConfigTag tag)
        {
            m_tags.Add(tag);
        }

        /// <summary>Replaces the first tag of the same number, or adds the tag.</summary>
        public void InsertTag(VcaConfigTag tag)
        {
            int i = m_tags.FindIndex(t => t.Tag == tag.Tag);
            if (i < 0)
                m_tags.Add(tag);
            else
                m_tags[i] = tag;
        }

        /// <summary>Inserts the tag into the block with the given id.</summary>
        public void InsertTag(VcaConfigTag tag, uint id)
        {
            var block = Block(id);
            if (block == null)
                return;
            block.InsertTag(tag);
            if (block != this)
                StoreContainer(block);
        }

        public void RemoveTag(uint tag)
        {
            m_tags.RemoveAll(t => t.Tag == tag);
        }

        #endregion

        #region Containers

        private IEnumerable<VcaConfiguration> Containers()
        {
            return m_tags.Where(t => t.Tag == (uint)VcaConfigTag.TagEnum.Container).Select(t => new VcaConfiguration(t.Payload));
        }

        private VcaConfiguration Block(uint id)
        {
            return Containers().FirstOrDefault(c => c.Id == id) ?? (Id == id ? this : null);
        }

        /// <summary>Writes a changed container back over the container of the same id.</summary>
        private void StoreContainer(VcaConfiguration block)
        {
            int i = m_tags.FindIndex(t => t.Tag == (uint)VcaConfigTag.TagEnum.Container && VcaConfigTag.ReadUInt32(t.Payload, 0) == block.Id);
            m_tags[i] = new VcaConfigTag((uint)VcaConfigTag.TagEnum.Container, block.Buffer);
        }

        public bool HasContainer()
        {
            return Containers().Any();
        }

        /// <summary>
        /// Adds the block as a container, replacing a container of the same id other than the
        /// viproc block.
        /// </summary>
        public void AddContainer(IVcaConfiguration container)
        {
            var tag = new VcaConfigTag((uint)VcaConfigTag.TagEnum.Container, container.Buffer);
            int first = m_tags.FindIndex(t => t.Tag == tag.Tag);
            int i = m_tags.FindIndex(t => t.Tag == tag.Tag && VcaConfigTag.ReadUInt32(t.Payload, 0) == container.Id);
            if (i < 0 || i == first)
                m_tags.Add(tag);
            else
                m_tags[i] = tag;
        }

        public IVcaConfiguration GetContainer(uint id)
        {
            return Containers().FirstOrDefault(c => c.Id == id);
        }

        /// <summary>
        /// Moves the tags of a plain configuration into a viproc container, so that operator and
        /// detector blocks can be added beside it. A configuration with containers stays as it is.
        /// </summary>
        public void BuildContainer()
        {
            if (HasContainer())
                return;
            var viproc = new VcaConfigTag((uint)VcaConfigTag.TagEnum.Container, Buffer);
            m_tags.Clear();
            m_tags.Add(viproc);
        }

        /// <summary>The viproc block: the first container, or this configuration when it has none.</summary>
        public IVcaConfiguration GetViproc()
        {
            return Containers().FirstOrDefault() ?? this;
        }

        /// <summary>The operator (rule engine) block: the second container that is no detector block.</summary>
        public IVcaConfiguration GetOperator()
        {
            return Containers().Skip(1).FirstOrDefault(c => c.Id != DetectorParamsId);
        }

        /// <summary>Id of the detector parameter block.</summary>
        public const uint DetectorParamsId = 0x02000001;

        #endregion

        #region Typed values

        public VcaConfigAlarmBitMask GetAlarmMask()
        {
            return GetTag((uint)VcaConfigTag.TagEnum.AlarmBitMask) as VcaConfigAlarmBitMask;
        }

        public void SetAlarmMask(byte[] mask)
        {
            InsertTag(new VcaConfigAlarmBitMask(mask));
        }

        public byte GetAggregationTime()
        {
            return GetByteTag(VcaConfigTag.TagEnum.AggregationTime);
        }

        public void SetAggregationTime(byte value)
        {
            InsertTag(new VcaConfigTag((uint)VcaConfigTag.TagEnum.AggregationTime, new[] { value }));
        }

        public byte GetMotionDebounceTime()
        {
            return GetByteTag(VcaConfigTag.TagEnum.MotionDebounceTime);
        }

        public void SetMotionDebounceTime(byte value)
        {
            InsertTag(new VcaConfigTag((uint)VcaConfigTag.TagEnum.MotionDebounceTime, new[] { value }));
        }

        private byte GetByteTag(VcaConfigTag.TagEnum tag)
        {
            var t = GetTag((uint)tag);
            return t != null && t.Length > 0 ? t.Payload[0] : (byte)0;
        }

        /// <summary>The capabilities tag; an empty one (nothing supported) when there is none.</summary>
        public VcaDeviceCapabilities GetCapabilities()
        {
            return GetTag((uint)VcaConfigTag.TagEnum.DeviceCapabilities) as VcaDeviceCapabilities ?? new VcaDeviceCapabilities();
        }

        public VcaConfigScript GetScriptTag()
        {
            return GetTag((uint)VcaConfigTag.TagEnum.Script) as VcaConfigScript;
        }

        /// <summary>Sets the script in the viproc block.</summary>
        public void SetScript(string script)
        {
            InsertTag(new VcaConfigScript(script), GetViproc().Id);
        }

        /// <summary>True when orientation, surrounding and focal length of the camera are known.</summary>
        public bool IsCalibrated
        {
            get
            {
                var ori = GetTag((uint)VcaConfigTag.TagEnum.CalibCameraOrientation) as CalibCameraOrientation;
                var sur = GetTag((uint)VcaConfigTag.TagEnum.CalibCameraSurrounding) as CalibCameraSurrounding;
                var foc = GetTag((uint)VcaConfigTag.TagEnum.CalibCameraFocalLength) as CalibCameraFocalLength;
                return ori != null && ori.RollAngleInfo != 0 && ori.TiltAngleInfo != 0 && sur != null && sur.ElevationInfo != 0 && foc != null && foc.Info != 0;
            }
        }

        /// <summary>Motion detection: block based motion settings.</summary>
        public bool IsMotion()
        {
            return GetTag((uint)VcaConfigTag.TagEnum.SensitivityMaskBlockBased) != null;
        }

        public bool IsFlow()
        {
            return GetTag((uint)VcaConfigTag.TagEnum.FlowSettings) != null;
        }

        public bool IsFire()
        {
            return GetTag((uint)VcaConfigTag.TagEnum.ImgFireFlameDetection) != null || GetTag((uint)VcaConfigTag.TagEnum.ImgFireSmokeDetection) != null;
        }

        /// <summary>Intelligent video analytics: object tracking settings.</summary>
        public bool IsIVA()
        {
            return GetTag((uint)VcaConfigTag.TagEnum.TrackingSettings) != null;
        }

        /// <summary>Camera trainer: named detectors.</summary>
        public bool IsCameraTrainer()
        {
            return GetTag((uint)VcaConfigTag.TagEnum.ProfileNameGroup) != null;
        }

        #endregion

        /// <summary>Id and tag list for the log, with at most maxBytes payload bytes per tag.</summary>
        public string Print(int maxBytes)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("id 0x{0:X8}, {1} tags", Id, m_tags.Count);
            foreach (var tag in m_tags)
            {
                sb.AppendFormat("\n  {0}:", tag);
                foreach (byte b in tag.Payload.Take(maxBytes))
                    sb.AppendFormat(" {0:X2}", b);
                if (tag.Length > maxBytes)
                    sb.Append(" ...");
            }
            return sb.ToString();
        }
    }
}

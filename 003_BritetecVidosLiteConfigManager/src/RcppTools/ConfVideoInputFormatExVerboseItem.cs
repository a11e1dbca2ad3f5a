/*
 * Decodes one video input format entry whose payload starts 4 bytes after its offset. The payload
 * holds an id byte, a flag byte, a rotation options byte and a second flag byte. These are
 * followed by little-endian 32-bit width, height, frame rate and, when present, minimum frame
 * rate.
 */
using Britetec.VidosLite.ConfigManager.Utility;
using ByteOrder = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte.ByteOrder;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfVideoInputFormatExVerboseItem : ConfBase
    {
        public ushort Tag { get; private set; }
        public int Id { get; private set; }
        public bool Cropped { get; private set; }
        public bool CustomRotation { get; private set; }
        public bool HDRXMode { get; private set; }
        public bool RebootRequired { get; private set; }
        public bool ElectronicImageStabiliziation { get; private set; }
        public bool Aisp { get; private set; }
        public bool MotionOptimized { get; private set; }
        public int NrOfHDRExposure { get; private set; }
        public byte RotationOptions { get; private set; }
        public uint Width { get; private set; }
        public uint Height { get; private set; }
        public uint FramerateInMHz { get; private set; }
        public uint MinFramerateInMHz { get; private set; }

        public ConfVideoInputFormatExVerboseItem(byte[] data, int index) : base(data)
        {
            // From here on, index points at the payload, past the size and tag fields.
            index = index + 4;
            // The tag is read from this item's own header, two bytes before the fields.
            this.Tag = ConvertArray.ToUInt16(data, index - 2);
            var byte1 = GetByte(index + 1);
            this.Cropped = (byte1 & 0x01) != 0;
            this.CustomRotation = (byte1 & 0x10) != 0;
            this.HDRXMode = (byte1 & 0x20) != 0;
            this.RebootRequired = (byte1 & 0x40) != 0;
            this.ElectronicImageStabiliziation = (byte1 & 0x80) != 0;
            // Bits 1 to 3 hold the exposure count. Example: a flag byte of 0x06 gives (0x06 &
            // 0x0E) >> 1 = 3.
            this.NrOfHDRExposure = (byte1 & 0x0e) >> 1;
            this.Id = GetByte(index);
            this.RotationOptions = GetByte(index + 2);
            this.Width = GetUInt(index + 4, 4, ByteOrder.LittleEndian);
            this.Height = GetUInt(index + 8, 4, ByteOrder.LittleEndian);
            this.FramerateInMHz = GetUInt(index + 12, 4, ByteOrder.LittleEndian);
            var byte3 = GetByte(index + 3);
            this.Aisp = (byte3 & 0x01) != 0;
            this.MotionOptimized = (byte3 & 0x02) != 0;
            // This is checked against the whole data array, not this entry's size. When fewer than
            // 20 payload bytes remain, the minimum frame rate stays 0.
            if (data.Length >= index + 20)
            {
                this.MinFramerateInMHz = GetUInt(index + 16, 4, ByteOrder.LittleEndian);
            }
        }
    }
}

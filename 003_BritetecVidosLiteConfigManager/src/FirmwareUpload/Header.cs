/*
 * Holds the 1024-byte header of a firmware image and decides from it whether the image is valid
 * and fits a given device. An image is valid only when both magic fields equal the constant. Its
 * size comes from Length or, for large images, from the Hi/Lo pair, and its version is parsed
 * lazily from VersionString. IsSuitableFor joins the two 128-byte list areas and checks the
 * device's product and variant IDs against each black or white list block in turn.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    using System.Linq;

    using Britetec.VidosLite.ConfigManager.Logging;
    using Britetec.VidosLite.ConfigManager.Utility;

    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

    public class Header
    {
        public const int HeaderSize = 1024;

        public static readonly uint Magic = 0x10122003; //269623299

        private const uint FLAG_BW_LIST_TYPE_BLACKLIST = 1;

        internal string VersionString = null;

        public int StartPosition { get; private set; } = -1;

        public byte[] AoTargetNegList = new byte[sizeof(uint) * 8]; // 256bit

        public FirmwarePlatform Platform;

        public uint Magic1;

        public UploadTarget Target;

        public uint Variant; // primary product variant

        public uint Length;

        public uint BaseAddr;

        public uint Checksum;

        public uint BspRomArea;

        public uint LengthHi;

        // High part of length (used for big files)

        public uint LengthLo;

        // Low part of length (used for big files)

        public uint SigKeyId;

        byte AecureBootSignFlag;

        public uint Magic2;

        public byte[] AoSignature = new byte[256];

        public byte[] BWList = new byte[128];

        public byte[] BWListExtension = new byte[128];

        public byte[] AESKey = new byte[256];

        public Header(int startPosition)
        {
            StartPosition = startPosition;
        }

        /// <summary>
        /// Parses VersionString only while the cached value is still 0.0.0, so the first successful
        /// parse is kept and later changes are ignored; an empty or unparsable string leaves 0.0.0.
        /// </summary>
        public System.Version Version
        {
            get
            {
                System.Version parsed;
                if (!string.IsNullOrEmpty(this.VersionString) && this.m_version.Equals(new Version(0, 0, 0))
                    && System.Version.TryParse(this.VersionString, out parsed))
                    this.m_version = parsed;

                return this.m_version;
            }
        }

        private Version m_version = new Version(0, 0, 0);

        /// <summary>
        /// Example: a content length of 2048 gives 3072.
        /// </summary>
        public long LengthWithHeader => HeaderSize + LengthWithContent;

        /// <summary>
        /// Gets the length with content. Length is composed of high and low part if needed.
        /// </summary>
        /// <returns>Length of content.</returns>
        public long LengthWithContent
        {
            get
            {
                // All ones in Length selects the 64-bit form, e.g. LengthHi 1 and LengthLo 0x10
                // give 0x100000010 bytes. The cast to long must come before the shift, because C#
                // masks a 32-bit shift count of 32 to 0.
                if (Length == 0xFFFFFFFF)
                    return ((long)LengthHi << 32) | LengthLo;
                return Length;
            }
        }

        public bool IsValid => this.Magic1 == Magic && this.Magic2 == Magic;

        public bool IsSuitableFor(uint productId, uint variantId)
        {
            // Builds an 8-byte key of productId then variantId, each in big-endian order, e.g.
            // 0x1234 and 5 give 00 00 12 34 00 00 00 05.
            byte[] productInfo = new[] { productId, variantId }
                .SelectMany(
                    v =>
                        {
                            var bytes = BitConverter.GetBytes(v);
                            if (BitConverter.IsLittleEndian)
                                bytes = bytes.Reverse().ToArray();
                            return bytes;
                        }).ToArray();

            int bwLength = this.BWList.Length + this.BWListExtension.Length;

            int bwAllEnd = bwLength;
            int offset = 0;

            byte[] combinedBWList = CombineArrays(BWList, BWListExtension);

            // Each block is a count byte, a type byte, an 8-byte mask, then count entries of
            // mask-size bytes; the condition keeps the 10-byte block head inside the combined 256
            // bytes.
            while (offset < bwAllEnd - 10)
            {
                byte bwEntryCount = combinedBWList[offset]; //lower 7 bit
                byte bwEntryType = combinedBWList[offset + 1];  //bit 0 = 0 => white list

                // prepare bit mask for "compare not fully'" entries
                var data = new byte[8];
                // The nonzero mask positions choose which key bytes are compared, and each mask
                // byte filters its key byte bit by bit. A mask of 00 00 FF FF 00 00 00 FF compares
                // key bytes 2, 3 and 7, so each entry is 3 bytes long.
                Array.Copy(combinedBWList, offset + 2, data, 0, 8);

                int bwListBase = offset + 10;

                // end marker found
                if (bwEntryCount == 0)
                    break;

                // prepare bit mask to extract device information from device 8 byte sequence
                byte[] bitMask = new byte[8];
                byte bitMaskSize = 0;
                for (int i = 0; i < 8; i++)
                    if ((data[i] & 0xFF) != 0)
                        bitMask[bitMaskSize++] = (byte)i;

                // mask empty?
                if (bitMaskSize == 0)
                {
                    // Evaluation stops here, and the method returns true unless an earlier block
                    // refused the device.
                    CmLog.Log(LoggingType.Information, "BW list found empty mask -> do not evaluate!");
                    break;
                }

                // bw list correct?
                if ((bwListBase + (bwEntryCount * bitMaskSize)) > bwAllEnd)
                {
                    // Reached when the declared entries would run past the combined area; as with
                    // an empty mask, evaluation ends with true.
                    CmLog.Log(LoggingType.Information, "BW list error: space exceeded!");
                    break;
                }

                // blacklist or whitelist. If (white list) and (not in white list) and (not found any black entry) -> exit!
                bool isWhiteList = (bwEntryType & 0x01) == 0;

                // A clear bit 0 in the type byte means a white list; a set bit means a black list.
                CmLog.Log(LoggingType.Information, "info: " + (isWhiteList ? "white" : "black") + " list found");

                bool foundInWList = false;
                bool foundInBList = false;

                // parse all entries in a list
                for (int entryCnt = 0; entryCnt < bwEntryCount; entryCnt++)
                {
                    bool sameContent = true;

                    for (int dataPairCnt = 0; dataPairCnt < bitMaskSize; dataPairCnt++)
                    {
                        int checkOffsetInDeviceString = bitMask[dataPairCnt];

                        // Compare bit per bit because of the chance to mask out any part of information
                        var opVal = (byte)(productInfo[checkOffsetInDeviceString] & data[(bitMask[dataPairCnt])]);
                        // Entries store only the masked positions, in mask order.
                        var listVal = combinedBWList[bwListBase + (entryCnt * bitMaskSize) + dataPairCnt];

                        if (opVal != listVal)
                        {
                            sameContent = false;
                            break;
                        }
                    }

                    // The first matching entry decides the block, and the remaining entries are
                    // skipped.
                    if (sameContent)
                    {
                        if (isWhiteList)
                        {
                            foundInWList = true;
                            break;
                        }

                        foundInBList = true;
                        break;
                    }
                }

                // blacklist has higher value as whitelist. Black entry overrides any whitelist entry!
                if (foundInBList)
                {
                    CmLog.Log(LoggingType.Information, $"Device vid {variantId} pid {productId} is on black list! -> refused!");
                    return false;
                }

                if (isWhiteList && !foundInWList)
                {
                    // Every white list block must contain the device; the first one that does not
                    // refuses it.
                    CmLog.Log(LoggingType.Information, $"Device vid {variantId} pid {productId} is not on white list! -> refused!");
                    return false;
                }

                // Example: 2 entries with a 3-byte mask advance 16 bytes to the next block head,
                // where a zero count ends the list.
                offset += 10 + (bwEntryCount * bitMaskSize);
            }

            return true;
        }

        static byte[] CombineArrays(byte[] array1, byte[] array2)
        {
            // BWListExtension continues BWList directly, so a block may span both arrays.
            var combinedArray = new byte[array1.Length + array2.Length];

            Array.Copy(array1, 0, combinedArray, 0, array1.Length);

            Array.Copy(array2, 0, combinedArray, array1.Length, array2.Length);

            return combinedArray;
        }
    }
}

/*
 * Holds one relay of a gateway device, an ID and a relay token. It follows the same parse and
 * encode pattern as VSGInput, but under the Relay tags, and is either read from a Relay item's
 * payload or built from values.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class VSGRelay : ConfBase
    {
        public int ID = 0;
        public string RelayToken = "";

        /// <summary>
        /// Walks the sub-items within start..start + length; each has a 2-byte size counting its 4
        /// header bytes and a 2-byte tag, and the loop stops on a truncated or oversized item.
        /// </summary>
        public VSGRelay(byte[] arr, int start, int length)
        {
            int startindex = start;
            int itemSize = 0;
            while (startindex < start + length)
            {
                if (startindex + 4 > arr.Length)
                    break;
                itemSize = GetUInt16(arr, ref startindex);
                VSGDevicesTagEn tag = (VSGDevicesTagEn)GetUInt16(arr, ref startindex);
                if (itemSize < 4 || startindex + itemSize - 4 > arr.Length)
                    break;
                switch (tag)
                {
                    // The ID moves the cursor by the 2 bytes read, the token by its whole payload,
                    // and unknown tags are skipped by their payload size.
                    case VSGDevicesTagEn.RelayID:
                        ID = GetUInt16(arr, ref startindex);
                        break;
                    case VSGDevicesTagEn.RelayProfileToken:
                        RelayToken = GetStringUTF8(arr, ref startindex, itemSize - 4);
                        break;
                    default:
                        startindex += itemSize - 4;
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a relay directly from values, without parsing.
        /// </summary>
        public VSGRelay(int id, string relayToken)
        {
            ID = id;
            RelayToken = relayToken;
        }

        /// <summary>
        /// Always writes both the ID and the token sub-items, even for an empty token, then wraps
        /// them in a single Relay item.
        /// </summary>
        public byte[] GetByteArray()
        {
            List<byte> result = new List<byte>();
            result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.RelayID, ConvertArray.FromUInt16((ushort)ID)));
            result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.RelayProfileToken, ConvertArray.FromStringUTF8(RelayToken)));
            return CreateTagItem((ushort)VSGDevicesTagEn.Relay, result.ToArray());
        }
    }
}

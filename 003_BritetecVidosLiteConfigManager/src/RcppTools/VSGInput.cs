/*
 * Holds one input of a gateway device, an ID and a profile token. It is either parsed from the
 * payload of an Input item or built from values, and it is encoded back as an Input item
 * containing ID and token sub-items.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class VSGInput : ConfBase
    {
        public int ID = 0;
        public string InputToken = "";

        /// <summary>
        /// Walks the sub-items within start..start + length; each has a 2-byte size that includes
        /// its 4 header bytes and a 2-byte tag, and the loop ends on a truncated or oversized item.
        /// </summary>
        public VSGInput(byte[] arr, int start, int length)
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
                    // The ID moves the cursor by the 2 bytes read, the token by its full payload,
                    // and unknown tags by their payload size.
                    case VSGDevicesTagEn.InputID:
                        ID = GetUInt16(arr, ref startindex);
                        break;
                    case VSGDevicesTagEn.InputProfileToken:
                        InputToken = GetStringUTF8(arr, ref startindex, itemSize - 4);
                        break;
                    default:
                        startindex += itemSize - 4;
                        break;
                }
            }
        }

        /// <summary>
        /// Builds an input directly from values, without parsing.
        /// </summary>
        public VSGInput(int id, string inputToken)
        {
			ID = id;
			InputToken = inputToken;
        }

        /// <summary>
        /// Both sub-items are always written, even when the token is empty, and then wrapped in one
        /// Input item.
        /// </summary>
        public byte[] GetByteArray()
        {
            List<byte> result = new List<byte>();
            result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.InputID, ConvertArray.FromUInt16((ushort)ID)));
            result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.InputProfileToken, ConvertArray.FromStringUTF8(InputToken)));
            return CreateTagItem((ushort)VSGDevicesTagEn.Input, result.ToArray());
        }
    }
}

/*
 * Holds one camera of a gateway device and converts it between its fields and a nested list of
 * tagged items. The constructor reads sub-items inside a given window of a larger buffer, which
 * VSGDevice supplies for each Camera item. GetByteArray writes the fields back, choosing which
 * ones to emit from the owning device's protocol.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class VSGCamera : ConfBase
    {
        public int ID = 0;
        public VSGCameraConnectionTypeEn ConnectionType = 0;
        public string OnvifProfileToken = "";
        public string OnvifVideoToken = "";
        public byte JpegFrameRate = 0;
        public byte RcpLineNumber = 0;
        public byte RcpStreamNumber = 0;

        /// <summary>
        /// Walks the sub-items from start up to start + length; each has a 2-byte size that
        /// includes its 4 header bytes, followed by a 2-byte tag.
        /// </summary>
        public VSGCamera(byte[] arr, int start, int length)
        {
            int startindex = start;
            int itemSize = 0;
            while (startindex < start + length)
            {
                // Stops on a header that does not fit in the array, a size under 4, or a payload
                // that runs past the end of the array.
                if (startindex + 4 > arr.Length)
                    break;
                itemSize = GetUInt16(arr, ref startindex);
                VSGDevicesTagEn tag = (VSGDevicesTagEn)GetUInt16(arr, ref startindex);
                if (itemSize < 4 || startindex + itemSize - 4 > arr.Length)
                    break;
                switch (tag)
                {
                    // For fixed-width fields the cursor moves by the bytes actually read, 2 for
                    // the ID and 1 for each byte value, so these items are expected to carry
                    // exactly that payload; strings take the full itemSize - 4 bytes.
                    case VSGDevicesTagEn.CameraID:
                        ID = GetUInt16(arr, ref startindex);
                        break;
                    case VSGDevicesTagEn.CameraConnectionType:
                        ConnectionType = (VSGCameraConnectionTypeEn)arr[startindex];
                        startindex += 1;
                        break;
                    case VSGDevicesTagEn.OnvifProfileToken:
                        OnvifProfileToken = GetStringUTF8(arr, ref startindex, itemSize - 4);
                        break;
                    case VSGDevicesTagEn.OnvifVideoToken:
                        OnvifVideoToken = GetStringUTF8(arr, ref startindex, itemSize - 4);
                        break;
                    case VSGDevicesTagEn.JpegFrameRate:
                        JpegFrameRate = arr[startindex];
                        startindex += 1;
                        break;
                    case VSGDevicesTagEn.RcpLineNumber:
                        RcpLineNumber = arr[startindex];
                        startindex += 1;
                        break;
                    case VSGDevicesTagEn.RcpStreamNumber:
                        RcpStreamNumber = arr[startindex];
                        startindex += 1;
                        break;
                    // Unknown tags are skipped by their whole payload.
                    default:
                        startindex += itemSize - 4;
                        break;
                }
            }
        }

        /// <summary>
        /// The ID is always written; which other items follow depends on device.Protocol.
        /// </summary>
        public byte[] GetByteArray(VSGDevice device)
        {
            List<byte> result = new List<byte>();
            result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.CameraID, ConvertArray.FromUInt16((ushort)ID)));
            switch (device.Protocol)
            {
                // For ONVIF at most one token is written: the profile token when set, otherwise
                // the video token when set, otherwise neither.
                case VSGDeviceProtocolEn.Onvif:
                    result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.CameraConnectionType, new byte[] { (byte)ConnectionType }));
                    if (string.IsNullOrEmpty(OnvifProfileToken) == false)
                        result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.OnvifProfileToken, ConvertArray.FromStringUTF8(OnvifProfileToken)));
                    else if (string.IsNullOrEmpty(OnvifVideoToken) == false)
                        result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.OnvifVideoToken, ConvertArray.FromStringUTF8(OnvifVideoToken)));
                    break;
                case VSGDeviceProtocolEn.Ixdalin:
                    result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.CameraConnectionType, new byte[] { (byte)ConnectionType }));
                    result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.RcpLineNumber, new byte[] { RcpLineNumber }));
                    result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.RcpStreamNumber, new byte[] { RcpStreamNumber }));
                    break;
                // JPEG cameras carry only the frame rate and no connection type; a protocol not
                // handled here yields an item holding the ID alone.
                case VSGDeviceProtocolEn.Jpeg:
                    result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.JpegFrameRate, new byte[] { JpegFrameRate }));
                    break;
                case VSGDeviceProtocolEn.Rtsp:
                    result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.CameraConnectionType, new byte[] { (byte)ConnectionType }));
                    break;
            }
            // Wraps all sub-items in one Camera item, the form the VSGDevice parser reads.
            return CreateTagItem((ushort)VSGDevicesTagEn.Camera, result.ToArray());
        }
    }
}

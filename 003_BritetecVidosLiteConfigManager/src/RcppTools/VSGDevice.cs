/*
 * Holds one gateway device with its cameras, inputs and relays, and converts it between fields and
 * nested tagged items. The constructor walks the device's payload window, reading scalar items
 * directly and passing Camera, Input and Relay items to their own classes, which each parse just
 * that item's payload. GetByteArray reverses this: it writes the device's scalar items, then asks
 * each child to encode itself.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class VSGDevice : ConfBase
    {
        public int ID;
        public string URL = "";
        public string Name = "";
        public VSGDeviceProtocolEn Protocol;
        /// <summary>
        /// The default 0xFF is above 1, so GetByteArray leaves this item out until it is set to 0
        /// or 1.
        /// </summary>
        public byte SubscribeToEvent = 0xFF;
        /// <summary>
        /// Each dictionary is keyed by the child's ID; when parsing, the first child with a given
        /// ID is kept and later ones with the same ID are dropped.
        /// </summary>
        public Dictionary<int, VSGCamera> Cameras = new Dictionary<int, VSGCamera>();
        public Dictionary<int, VSGInput> Inputs = new Dictionary<int, VSGInput>();
        public Dictionary<int, VSGRelay> Relays = new Dictionary<int, VSGRelay>();

        public VSGDevice(byte[] arr, int start, int length)
        {
            int startindex = start;
            int itemSize = 0;
            // Same sub-item walk as the child classes: a 2-byte size that counts the 4 header
            // bytes, a 2-byte tag, and a stop on a truncated or oversized item.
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
                    case VSGDevicesTagEn.DeviceId:
                        ID = GetUInt16(arr, ref startindex);
                        break;
                    case VSGDevicesTagEn.DeviceUrl:
                        URL = GetStringUTF8(arr, ref startindex, itemSize - 4);
                        break;
                    case VSGDevicesTagEn.DeviceName:
                        Name = GetStringUTF8(arr, ref startindex, itemSize - 4);
                        break;
                    case VSGDevicesTagEn.DeviceProtocol:
                        Protocol = (VSGDeviceProtocolEn)arr[startindex];
                        startindex += 1;
                        break;
                    case VSGDevicesTagEn.SubscribeToEvent:
                        SubscribeToEvent = arr[startindex];
                        startindex += 1;
                        break;
                    case VSGDevicesTagEn.Camera:
                        // After the child parses, the cursor advances by the item's payload size,
                        // however much the child itself consumed.
                        VSGCamera camera = new VSGCamera(arr, startindex, itemSize - 4);
                        if (Cameras.ContainsKey(camera.ID) == false)
                            Cameras.Add(camera.ID, camera);
                        startindex += itemSize - 4;
                        break;
                    case VSGDevicesTagEn.Input:
                        VSGInput input = new VSGInput(arr, startindex, itemSize - 4);
                        if (Inputs.ContainsKey(input.ID) == false)
                            Inputs.Add(input.ID, input);
                        startindex += itemSize - 4;
                        break;
                    case VSGDevicesTagEn.Relay:
                        VSGRelay relay = new VSGRelay(arr, startindex, itemSize - 4);
                        if (Relays.ContainsKey(relay.ID) == false)
                            Relays.Add(relay.ID, relay);
                        startindex += itemSize - 4;
                        break;
                    default:
                        startindex += itemSize - 4;
                        break;
                }
            }
        }

        /// <summary>
        /// The ID is always written, so a device with an empty URL or a Protocol of 0 encodes as a
        /// Device item holding only its ID.
        /// </summary>
        public byte[] GetByteArray()
        {
            List<byte> result = new List<byte>();
            result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.DeviceId, ConvertArray.FromUInt16((ushort)ID)));
            if (string.IsNullOrEmpty(URL) == false && Protocol != 0)
            {
                result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.DeviceName, ConvertArray.FromStringUTF8(Name)));
                result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.DeviceUrl, ConvertArray.FromStringUTF8(URL)));
                result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.DeviceProtocol, new byte[] { (byte)Protocol }));
                if (SubscribeToEvent <= 1)
                    result.AddRange(CreateTagItem((ushort)VSGDevicesTagEn.SubscribeToEvent, new byte[] { SubscribeToEvent }));
                // Each camera receives this device so it can choose its items by Protocol.
                foreach (KeyValuePair<int, VSGCamera> camera in Cameras)
                    result.AddRange(camera.Value.GetByteArray(this));
                // Inputs and relays are written only for ONVIF devices; for other protocols they
                // stay in memory but are left out of the bytes.
                if (Protocol == VSGDeviceProtocolEn.Onvif)
                {
                    foreach (KeyValuePair<int, VSGInput> input in Inputs)
                        result.AddRange(input.Value.GetByteArray());
                    foreach (KeyValuePair<int, VSGRelay> relay in Relays)
                        result.AddRange(relay.Value.GetByteArray());
                }
            }
            return CreateTagItem((ushort)VSGDevicesTagEn.Device, result.ToArray());
        }

    }
}

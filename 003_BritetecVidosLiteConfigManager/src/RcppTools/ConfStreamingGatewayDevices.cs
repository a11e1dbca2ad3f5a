/*
 * Holds a streaming gateway device list that is decoded from, and encoded back into, nested
 * tag-length-value items. Set walks the outer buffer: first a configuration mode item, then Device
 * items that VSGDevice parses into devices, each with its cameras, inputs and relays and each
 * keyed by ID. GetByteArray rebuilds a buffer of the same shape from the current mode and
 * dictionary. GetValueViewItems turns the parsed result into an expandable tree for display.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfStreamingGatewayDevices : ConfBase, IValueView, IReflectionAware
    {
        public string[,] VVItems
        {
            get
            {
                return new string[,] {
                    {"Items", "Items"}
                    };
            }
        }
        /// <summary>
        /// Decodes the bytes, lists the configuration mode first, then adds one expanded "Device"
        /// node per device. Each device node holds its scalar fields, followed by one child node
        /// per camera, input and relay. Here every camera, input and relay appears regardless of
        /// protocol, although VSGDevice leaves some of them out when encoding.
        /// </summary>
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfStreamingGatewayDevices streamingGatewayDevices = new ConfStreamingGatewayDevices(value);
            List<ValueViewItem> result = new List<ValueViewItem>();

            ValueViewItem configmode = new ValueViewItem("ConfigurationMode", streamingGatewayDevices.ConfigurationMode);


            result.Add(configmode);
            foreach (var device in streamingGatewayDevices.Devices)
            {
                ValueViewItem deviceitem = new ValueViewItem("Device", "");
                deviceitem.Expand = true;
                deviceitem.Nodes = new List<ValueViewItem>();
                deviceitem.Nodes.Add(new ValueViewItem("Id", device.Value.ID));
                deviceitem.Nodes.Add(new ValueViewItem("URL", device.Value.URL));
                deviceitem.Nodes.Add(new ValueViewItem("Name", device.Value.Name));
                deviceitem.Nodes.Add(new ValueViewItem("Protocol", device.Value.Protocol));
                deviceitem.Nodes.Add(new ValueViewItem("Subscribe to event", device.Value.SubscribeToEvent));

                foreach (var camera in device.Value.Cameras)
                {
                    ValueViewItem cameraitem = new ValueViewItem("Camera", "");
                    cameraitem.Expand = true;
                    cameraitem.Nodes = new List<ValueViewItem>();
                    cameraitem.Nodes.Add(new ValueViewItem("Id", camera.Value.ID));
                    cameraitem.Nodes.Add(new ValueViewItem("Connection type", camera.Value.ConnectionType));
                    cameraitem.Nodes.Add(new ValueViewItem("Onvif profile token", camera.Value.OnvifProfileToken));
                    cameraitem.Nodes.Add(new ValueViewItem("Onvif video token", camera.Value.OnvifVideoToken));
                    cameraitem.Nodes.Add(new ValueViewItem("Jpeg frame rate", camera.Value.JpegFrameRate));
                    cameraitem.Nodes.Add(new ValueViewItem("Rcp line number", camera.Value.RcpLineNumber));
                    cameraitem.Nodes.Add(new ValueViewItem("Rcp stream number", camera.Value.RcpStreamNumber));
                    deviceitem.Nodes.Add(cameraitem);
                }

                foreach (var input in device.Value.Inputs)
                {
                    ValueViewItem inputitem = new ValueViewItem("Input", "");
                    inputitem.Expand = true;
                    inputitem.Nodes = new List<ValueViewItem>();
                    inputitem.Nodes.Add(new ValueViewItem("Id", input.Value.ID));
                    inputitem.Nodes.Add(new ValueViewItem("Profile token", input.Value.InputToken));
                    deviceitem.Nodes.Add(inputitem);
                }

                foreach (var relay in device.Value.Relays)
                {
                    ValueViewItem relayitem = new ValueViewItem("Relay", "");
                    relayitem.Expand = true;
                    relayitem.Nodes = new List<ValueViewItem>();
                    relayitem.Nodes.Add(new ValueViewItem("Id", relay.Value.ID));
                    relayitem.Nodes.Add(new ValueViewItem("Profile token", relay.Value.RelayToken));
                    deviceitem.Nodes.Add(relayitem);
                }

                result.Add(deviceitem);
            }
            return result;

        }

        private VSGConfigurationModeEn m_configurationMode;
        public VSGConfigurationModeEn ConfigurationMode { get { return m_configurationMode; } }
        public Dictionary<int, VSGDevice> Devices
        {
            get
            {
                return m_devices;
            }
        }
        /// <summary>
        /// Keyed by device ID; Set adds to it but never clears it.
        /// </summary>
        private Dictionary<int, VSGDevice> m_devices = new Dictionary<int, VSGDevice>();

        public ConfStreamingGatewayDevices(byte[] arr)
        {
            Set(arr);
        }

        /// <summary>
        /// Emits a fixed five-byte leading item whose last byte is the configuration mode, then
        /// each device's encoded Device item in the dictionary's enumeration order.
        /// </summary>
        public byte[] GetByteArray()
        {
            List<byte> result = new List<byte>();
            result.AddRange(new byte[] { 0x00, 0x05, 0x10, 0x00, (byte)m_configurationMode });
            foreach (var item in m_devices)
            {
                result.AddRange(item.Value.GetByteArray());
            }
            return result.ToArray();
        }

        public void Set(byte[] arr)
        {
            // Returns without changes for a null or short buffer, a first item length of 4 or
            // less, or a first tag other than ConfigurationMode.
            if (arr == null || arr.Length < 4) return;
            int curposition = 0;
            int length = GetUInt16(arr, ref curposition);
            if (length <= 4) return;
            VSGDevicesTagEn tagconfigurationmode = (VSGDevicesTagEn)GetUInt16(arr, ref curposition);
            if (tagconfigurationmode != VSGDevicesTagEn.ConfigurationMode) return;
            // The mode is the single byte right after the first header, so the cursor then stands
            // at offset 5 whatever length was read.
            m_configurationMode = (VSGConfigurationModeEn)arr[curposition];
            curposition = curposition + 1;
            // Each later item has a 2-byte length that counts its own 4 header bytes, then a
            // 2-byte tag. The loop stops on a truncated header, a length under 5, or a payload
            // that would run past the buffer.
            while (curposition < arr.Length)
            {
                if (curposition + 4 > arr.Length) break;
                length = GetUInt16(arr, ref curposition);
                if (length < 5) break;
                VSGDevicesTagEn tag = (VSGDevicesTagEn)GetUInt16(arr, ref curposition);
                if (curposition + length - 4 > arr.Length) break;
                switch (tag)
                {
                    case VSGDevicesTagEn.Device:
                        // The device parses only this item's payload, the length - 4 bytes after
                        // its header.
                        VSGDevice device = new VSGDevice(arr, curposition, length - 4);
                        if (device == null) break;
                        // A device whose ID is already present is dropped, so the first one wins;
                        // because the dictionary is not cleared, a second call to Set adds to the
                        // devices already held.
                        if (m_devices.ContainsKey(device.ID) == false)
                            m_devices.Add(device.ID, device);
                        curposition = curposition + length - 4;
                        break;
                    default:
                        // Items with unknown tags are skipped by their payload size.
                        curposition = curposition + length - 4;
                        break;
                }
            }
        }
    }
}

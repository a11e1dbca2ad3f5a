using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.RcppTools;
using System;
using System.Collections;
using Enumerators = Garnerex.DormeTra.ConfigManager.Shared.Enumerators;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class CommonDeviceCapabilities : ICommonDeviceCapabilities, IReflectionAware, IDisposable
    {
        protected IDevice m_device;

        /// <summary>
        /// Properties of this class try RCP+ capabilities first, then the common capability list.
        /// If neither is available, they fall back to 0 or false.
        /// </summary>
        public virtual int VideoInputCount
        {
            get
            {
                // first, try RCP+
                ConfDeviceCapabilities rcpp_capabilities;
                if (this.TryGetRcpp(out rcpp_capabilities))
                {
                    return rcpp_capabilities.NbrVideoIn;
                }
                // second, try common capability list to follow device replaced with the one with RCP+ functionality
                ConfCapabilityList common_capabilities;
                if (this.TryGetCommon(out common_capabilities))
                {
                    return common_capabilities.VideoInputCount;
                }
                return 0;
            }
        }

        public virtual int VideoInputCountNonVirtual
        {
            get
            {
                // first, try RCP+
                ConfDeviceCapabilities rcpp_capabilities;
                if (this.TryGetRcpp(out rcpp_capabilities))
                {
                    // RCP+ properties
                    if (rcpp_capabilities.VirtualLines > 0 && m_device.ConfVirtualLines != null)
                    {
                        // Virtual lines count towards NbrVideoIn, so they are subtracted. For
                        // example, 4 inputs with 2 virtual lines gives 2.
                        return rcpp_capabilities.NbrVideoIn - m_device.ConfVirtualLines.LinesCount;
                    }
                    else
                    {
                        return rcpp_capabilities.NbrVideoIn;
                    }

                }
                // second, try common capability list to follow device replaced with the one with RCP+ functionality
                ConfCapabilityList common_capabilities;
                if (this.TryGetCommon(out common_capabilities))
                {
                    // not fully compatible replacement
                    return common_capabilities.VideoInputCount;
                }
                return 0;
            }
        }

        public virtual int VideoOutputCount
        {
            get
            {
                // try common capability list to follow device replaced with the one with RCP+ functionality
                ConfCapabilityList common_capabilities;
                if (this.TryGetCommon(out common_capabilities))
                {
                    return common_capabilities.VideoOutputCount;
                }
                return 0;
            }
        }

        public virtual int AudioInputCount
        {
            get
            {
                // first, try RCP+
                ConfDeviceCapabilities rcpp_capabilities;
                if (this.TryGetRcpp(out rcpp_capabilities))
                {
                    return rcpp_capabilities.NbrAudioIn;
                }
                // second, try common capability list to follow device replaced with the one with RCP+ functionality
                ConfCapabilityList common_capabilities;
                if (this.TryGetCommon(out common_capabilities))
                {
                    return common_capabilities.AudioInputCount;
                }
                return 0;
            }
        }

        public virtual int AudioOutputCount
        {
            get
            {
                // first, try RCP+
                ConfDeviceCapabilities rcpp_capabilities;
                if (this.TryGetRcpp(out rcpp_capabilities))
                {
                    return rcpp_capabilities.NbrAudioOut;
                }
                // second, try common capability list to follow device replaced with the one with RCP+ functionality
                ConfCapabilityList common_capabilities;
                if (this.TryGetCommon(out common_capabilities))
                {
                    return common_capabilities.AudioOutputCount;
                }
                return 0;
            }
        }

        public virtual bool AudioLineIn
        {
            get
            {
                ConfDeviceCapabilities rcpp_capabilities;
                if (this.TryGetRcpp(out rcpp_capabilities))
                {
                    return rcpp_capabilities.AudioOptions.LineIn;
                }
                return false;
            }
        }

        public virtual bool AudioLineOut
        {
            get
            {
                ConfDeviceCapabilities rcpp_capabilities;
                if (this.TryGetRcpp(out rcpp_capabilities))
                {
                    return rcpp_capabilities.AudioOptions.LineOut;
                }
                return false;
            }
        }

        public virtual bool AudioMic
        {
            get
            {
                ConfDeviceCapabilities rcpp_capabilities;
                if (this.TryGetRcpp(out rcpp_capabilities))
                {
                    return rcpp_capabilities.AudioOptions.Microphone;
                }
                return false;
            }
        }

        public virtual bool AudioLoudspeaker
        {
            get
            {
                ConfDeviceCapabilities rcpp_capabilities;
                if (this.TryGetRcpp(out rcpp_capabilities))
                {
                    return rcpp_capabilities.AudioOptions.Loudspeaker;
                }
                return false;
            }
        }

        public virtual int DigitalInputCount
        {
            get
            {
                // try common capability list to follow device replaced with the one with RCP+ functionality
                ConfCapabilityList common_capabilities;
                if (this.TryGetCommon(out common_capabilities))
                {
                    return common_capabilities.DigitalInputCount;
                }
                return 0;
            }

        }

        public virtual int DigitalOutputCount
        {
            get
            {
                // try common capability list to follow device replaced with the one with RCP+ connection
                ConfCapabilityList common_capabilities;
                if (this.TryGetCommon(out common_capabilities))
                {
                    return common_capabilities.DigitalOutputCount;
                }
                return 0;
            }
        }

        public virtual int TranscoderCount
        {
            get
            {
                // first, try RCP+
                ConfDeviceCapabilities rcpp_capabilities;
                if (this.TryGetRcpp(out rcpp_capabilities))
                {
                    return rcpp_capabilities.NbrTranscoder;
                }
                // second, check if server else return 0
                Enumerators.Devices.DeviceType type = m_device.Type;
                // check if device is Divar AN or VRM. If yes, return 4, else zero.
                if (type == Enumerators.Devices.DeviceType.DivarAN5000 || type == Enumerators.Devices.DeviceType.GARTEVO_VREC_5000)
                {
                    return 4;
                }
                return 0;
            }
        }


        public virtual int RecordingStreamCount
        {
            get
            {
                if (m_device.RcppDeviceClass == null)
                {
                    // common device, can not tell
                    return 0;
                }
                // rcp+ device
                Enumerators.Devices.DeviceType type = m_device.Type;
                // This type is checked before the camera and version rule and always gives one
                // stream.
                if (type == Enumerators.Devices.DeviceType.VIP_X1600_XFM4)
                {
                    // sideloading is not possible
                    return 1;
                }
                DeviceTypeInfo info = m_device.TypeInfo;
                bool is_camera = ((info.FeatureSet & DeviceFeature.Camera) != 0);
                // A software version of 1040 or higher counts as sideloading. A camera below that
                // gets one recording stream, and every other RCP+ device gets two.
                bool is_sideloading = (m_device.SWVersionInt >= 1040);
                if (is_camera && !is_sideloading)
                {
                    // non-sideloading cameras always have one recording stream.
                    return 1;
                }
                // encoders or sideloading cameras
                return 2;
            }
        }

        public virtual DeviceCategoryEn DeviceCategory
        {
            get
            {
                // first, try RCP+
                ConfDeviceCapabilities rcpp_capabilities;
                if (this.TryGetRcpp(out rcpp_capabilities))
                {
                    switch (rcpp_capabilities.DeviceType)
                    {
                        case ConfDeviceCapabilities.DeviceTypeEn.Camera:
                            return DeviceCategoryEn.Camera;
                        case ConfDeviceCapabilities.DeviceTypeEn.Encoder:
                            return DeviceCategoryEn.Encoder;
                        case ConfDeviceCapabilities.DeviceTypeEn.Decoder:
                            return DeviceCategoryEn.Decoder;
                        case ConfDeviceCapabilities.DeviceTypeEn.Transcoder:
                            return DeviceCategoryEn.Transcoder;
                        case ConfDeviceCapabilities.DeviceTypeEn.VRM:
                            return DeviceCategoryEn.VRM;
                        // Any other RCP+ device type falls through to the feature flags below.
                        default:
                            break;
                    }
                }
                // then, fallback to feature flags
                if ((m_device.TypeInfo.FeatureSet & DeviceFeature.Camera) != 0)
                {
                    return DeviceCategoryEn.Camera;
                }
                // then this a decoder
                if ((m_device.TypeInfo.FeatureSet & DeviceFeature.Decoder) != 0)
                {
                    return DeviceCategoryEn.Decoder;
                }
                // or VRM
                if (m_device.IsStorageManagerFamily)
                {
                    return DeviceCategoryEn.VRM;
                }
                // we know RCP+ but still can not tell what kind of device is it
                // in this case it probably device of type Other
                if (rcpp_capabilities != null && rcpp_capabilities.DeviceType == ConfDeviceCapabilities.DeviceTypeEn.Other)
                {
                    return DeviceCategoryEn.Other;
                }
                return DeviceCategoryEn.Unknown;
            }
        }

        public virtual ushort HTTPPort
        {
            get
            {
                // first, try XML device file
                if (m_device.XmlDeviceDetails != null)
                {
                    return m_device.XmlDeviceDetails.HTTPPort;
                }
                // Without XML details, the standard HTTP port is assumed.
                return 80;
            }
        }
        public virtual ushort HTTPSPort
        {
            get
            {
                // first, try XML device file if HTTPS is enabled
                if (m_device.XmlDeviceDetails != null && m_device.XmlDeviceDetails.HTTPSPortEnabled)
                {
                    return m_device.XmlDeviceDetails.HTTPSPort;
                }
                // second, try onvif support information for transport layer security support
                if (m_device.OnvifDeviceClass != null)
                {
                    if (m_device.OnvifDeviceClass.OnvifDeviceInfo.TLS == OnvifDeviceInfo.TLSEn.None)
                    {
                        return 0;
                    }
                    else
                    {
                        return 443;
                    }
                }
                // else return default HTTPS port
                return 443;
            }
        }
        public bool SerialPort
        {
            get
            {
                ConfDeviceCapabilities rcpp_capabilities;
                if (this.TryGetRcpp(out rcpp_capabilities))
                {
                    return rcpp_capabilities.SerialPort;
                }
                // try common capability list to follow device replaced with the one with RCP+ functionality
                ConfCapabilityList common_capabilities;
                if (this.TryGetCommon(out common_capabilities))
                {
                    return common_capabilities.SerialPortCount > 0;
                }
                // if all loading fails, no.
                return false;
            }
        }

        public bool IsInForcePwdMode
        {
            get
            {
                ConfDeviceCapabilities rcpp_capabilities;
                if (TryGetRcpp(out rcpp_capabilities))
                {
                    return rcpp_capabilities.IsInForcePwdMode;
                }
                return false;
            }
        }
        /// <summary>
        /// Tries to get BiCom capabilities of a device if the device supports BiCom configuration. 
        /// Works without checking support flag which need to be checked separately.
        /// </summary>
        /// <param name="caps">BiCom device capabilities</param>
        /// <returns>True on success, false and null of failure</returns>
        public bool TryGetBiCom(out BiComDeviceProperties caps)
        {
            caps = null;
            // Only RcppDevice carries these properties. For any other device, caps stays null and
            // false is returned.
            if (!(m_device is RcppDevice))
            {
                return false;
            }
            caps = (m_device as RcppDevice).BiComDeviceProperties;
            return (caps != null);
        }

        /// <summary>
        /// Tries to get RCP+ capabilities of a device if device supports RCP+. Works
        /// without checking support flag which need to be checked separately.
        /// </summary>
        /// <param name="caps">RCP+ device capabilities</param>
        /// <returns>True on success, false on failure with null retrn</returns>
        public bool TryGetRcpp(out ConfDeviceCapabilities caps)
        {
            caps = null;
            // Does not check the support flag. A false result also means caps is null.
            if (!(m_device is RcppDevice))
            {
                return false;
            }
            caps = (m_device as RcppDevice).ConfDeviceCapabilities;
            return (caps != null);
        }

        /// <summary>
        /// Tries to get common capabilities. These capabilities are compatible to ALL device
        /// types.
        /// </summary>
        /// <param name="list">Capability list object, if found</param>
        /// <returns>True if list is found, false if it is not</returns>
        public bool TryGetCommon(out ConfCapabilityList list)
        {
            list = m_device.DeviceCapability;
            return list != null;
        }

        /// <summary>
        /// Attempts to determine whether this device is HD, i.e. it supports High Definition
        /// video formats.
        /// </summary>
        public bool IsHD
        {
            get
            {
                ConfCapabilityList list;
                return (TryGetCommon(out list) && list.IsHD());
            }
        }

        public CommonDeviceCapabilities(IDevice device)
        {
            m_device = device;
        }


        /// <summary>
        /// For the specified property, returns a lowest common denominator value among the specified
        /// cameras.
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="property">Ie. AudioInputCount</param>
        /// <returns>Lowest common value (for AudioInputCount, returns 0 if at least one device doesn't
        /// support audio input, otherwise minimum of device support).</returns>
        public static string Get(ArrayList devices, string property)
        {
            int min = int.MaxValue;

            foreach (IDevice dev in devices)
            {
                int val = 0;
                if (dev.Capabilities == null)
                {
                    return "0";
                }
                switch (property)
                {
                    case "VideoInputCount": val = dev.Capabilities.VideoInputCount; break;
                    case "VideoOutputCount": val = dev.Capabilities.VideoOutputCount; break;
                    case "AudioInputCount": val = dev.Capabilities.AudioInputCount; break;
                    case "AudioOutputCount": val = dev.Capabilities.AudioOutputCount; break;
                    case "AudioLineIn": val = dev.Capabilities.AudioLineIn ? 1 : 0; break;
                    case "AudioLineOut": val = dev.Capabilities.AudioLineOut ? 1 : 0; break;
                    case "AudioMic": val = dev.Capabilities.AudioMic ? 1 : 0; break;
                    case "AudioLoudspeaker": val = dev.Capabilities.AudioLoudspeaker ? 1 : 0; break;
                    case "DigitalInputCount": val = dev.Capabilities.DigitalInputCount; break;
                    case "DigitalOutputCount": val = dev.Capabilities.DigitalOutputCount; break;
                    case "HTTPPort": val = dev.Capabilities.HTTPPort; break;
                    case "HTTPSPort": val = dev.Capabilities.HTTPSPort; break;
                    case "SerialPort": val = dev.Capabilities.SerialPort ? 1 : 0; break;
                }

                if (val < min) min = val;
            }

            return min.ToString();
        }

        public void Dispose()
        {
            // Drops the device reference. Any property read after this throws
            // NullReferenceException.
            m_device = null;
        }

        #region various device categories
        public enum DeviceCategoryEn : int
        {
            Unknown = 0,
            Other,
            Camera,
            Encoder,
            Decoder,
            Transcoder,
            VRM
        }
        #endregion
    }
}

/*
 * Describes one device type by unpacking the 32-bit DeviceType code into its bit fields and
 * mapping the platform to protocols, features and a device class. Bits 8–15 give the product or
 * variant ID, the low byte gives the RCPP hardware ID, bits 24–27 give the type scheme and bits
 * 28–31 mark OEM codes. The three-argument constructor sets protocol and features from the
 * platform, and the name-based overloads chain to it. The JSON-item constructor and the clone
 * constructor fill everything themselves and leave ID at 0. Properties have private setters, and
 * the shown code assigns them only in constructors.
 */
using System;

using Garnerex.DormeTra.ConfigManager.Shared.Converters;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class DeviceTypeInfo : IDeviceTypeInfo
    {

        public DeviceType      DeviceType { get; private set; }

        public string          Name { get; private set; } = "";

        public ushort          ID;       // must be visible within DeviceTypeDB!

        public DTPlatform      Platform { get; private set; }

        public string          PlatformSubType { get; private set; }

        public DTProtocol      Protocol { get; private set; } = DTProtocol.RcpPlus;

        public DeviceFeature   FeatureSet { get; private set; } = DeviceFeature.Encoder;

        public DeviceClassEn   DeviceClass { get; private set; } = DeviceClassEn.Unknown;

        public string          ProjectCodeName { get; private set; } = "";

        public int ProductID
        {
            get
            {
                // eliminate all module and sensor infos from deviceType's LowByte
                int dt = DeviceTypeConverters.ToInt( DeviceType );
                // Keeps bits 8–15 and shifts them down. For example, 0x10012A05 masks to 0x2A00,
                // which gives 0x2A.
                dt &= 0xFF00;
                return dt >> 8;
            }
        }

        public byte RcppHwId
        {
            get { return GetRcppHwID( DeviceType ); }
        }

        public static byte GetRcppHwID( DeviceType deviceType )
        {
            uint dt = DeviceTypeConverters.ToUint( deviceType );

            // Codes whose top nibble is 0xF have no RCPP hardware ID and return 0. Any other code
            // returns its low byte, so 0x00001234 gives 0x34.
            if ( (dt & 0xF0000000) == 0xF0000000 )
                return 0;

            return (byte)(dt & 0xFF);
        }

        public uint HwSubID
        {
            get
            {
                uint dt = DeviceTypeConverters.ToUint( DeviceType );

                // Swaps two bytes into new places: bits 16–23 move up to 24–31, and bits 8–15 move
                // down to 0–7. For example, 0x00AB1200 becomes 0xAB000012.
                uint x = dt & 0x00FF0000;  x <<= 8;
                uint y = dt & 0x0000FF00;  y >>= 8;

                return x | y;
            }
        }

        internal TypeSchemeEn TypeScheme
        {
            get { return GetTypeScheme( DeviceType ); }
        }

        public static TypeSchemeEn GetTypeScheme( DeviceType deviceType )
        {
            // The scheme is bits 24–27 only, so the OEM nibble above them is dropped. For example,
            // 0x12000000 gives scheme 2. A value with no named enum member is still cast and
            // returned.
            int ts = ( int )( ( DeviceTypeConverters.ToUint( deviceType ) >> 24 ) & 0xF );

            return ( TypeSchemeEn )ts;
        }

        /// <summary>
        /// get the "upper bits" part of deviceType
        /// e.g. LTC 8090     -> 0x00000000
        /// e.g. LTC 8090-M06 -> 0x10010001
        /// </summary>
        public DeviceType BaseType
        {
            get
            {
                // Clears only bits 8–15, the field that the clone constructor fills with a variant
                // ID. For example, 0x10012A01 gives 0x10010001.
                return ( DeviceType )( DeviceTypeConverters.ToUint( DeviceType ) & 0xFFFF00FF );
            }
        }


        public bool IsOEM
        {
            get
            {
                // The cast to int comes before the shift, so a code with its top bit set shifts in
                // sign bits. The 0xF0 mask drops those bits, so the result is true when any of
                // bits 28–31 is set. This includes the 0xF… codes that GetRcppHwID maps to 0.
                int x = ( ( int )DeviceTypeConverters.ToUint( DeviceType ) >> 24 ) & 0x000000F0;

                return ( x != 0 );
            }
        }

        public bool IsFirmware
        {
            get
            {
                // Only the listed platforms count as firmware. For any other platform, only the
                // GenericVca device type does.
                switch ( Platform )
                {
                    case DTPlatform.CPP3 :
                    case DTPlatform.CPP4 :
                    case DTPlatform.CPP_ENC :
                    case DTPlatform.CPP5 :
                    case DTPlatform.CPP6 :
                    case DTPlatform.CPP7 :
                    case DTPlatform.CPP7_3 :
                    case DTPlatform.CPP13 :
                    case DTPlatform.CPP14 :
                    case DTPlatform.CPP16 :
                    case DTPlatform.CPP15 :
                    case DTPlatform.VideoJet :
                    case DTPlatform.VideoJetDecoder :
                    case DTPlatform.CPP0 :
                    case DTPlatform.VRM_Proxy :
                        return true;

                    default :
                        return DeviceType == DeviceType.GenericVca;
                }
            }
        }

        public bool IsCPPxCamera
        {
            get { return IsCPPXCamera( Platform, DeviceType ); }
        }

        public static bool IsCPPXCamera( DTPlatform platform, DeviceType deviceType )
        {
            // This test uses the enum's numeric value, not its name. Any platform valued 1–254 or
            // 1000–1998 counts, so a new enum member in those ranges becomes a camera here and in
            // the class chosen by the name-based constructor.
            if ( ( ( int )platform >= 1 && ( int )platform < 255 ) || ( ( int )platform >= 1000 && ( int )platform < 1999 ) )
                return true;

            if ( deviceType == DeviceType.IxdalinFlexidome )
                return true;

            return false;
        }


        public string PlatformVersion
        {
            get
            {
                // Drops the "CPP" prefix from the enum name, so CPP7_3 gives "7_3" and CPP_ENC
                // gives "_ENC". Any name without the prefix gives "U".
                string sPlatform = Platform.ToString();

                if ( sPlatform.StartsWith( "CPP" ) )
                    return sPlatform.Substring( 3 );
                else
                    return "U";
            }
        }

        public bool PlatformVersionBeCPP14
        {
            get
            {
                // This is a fixed list, not a numeric comparison, so a newer platform returns
                // false until it is added here.
                switch ( Platform )
                {
                    case DTPlatform.CPP14 :
                    case DTPlatform.CPP16 :
                    case DTPlatform.CPP15 :
                        return true;

                    default :
                        return false;
                }
            }
        }

        public string PlatformGuiString
        {
            get
            {
                // A non-null sub type always wins, even an empty one, which returns an empty
                // string rather than the platform name. Outside expert mode, every ".SMARC" is
                // removed from the sub type.
                if ( PlatformSubType != null )
                {
                    if ( Settings.Settings.ExpertMode )
                    {
                        return PlatformSubType;
                    }
                    else
                    {
                        return ( PlatformSubType.Replace( ".SMARC", "" ) );
                    }
                }
                else
                {
                    return Platform.ToString();
                }

            }
        }

        /// <summary>
        /// This constructor skips the platform switch, so ID stays 0. A DeviceClass string it does
        /// not recognise leaves the class Unknown, the protocol RcpPlus only and FeatureSet 0,
        /// replacing the Encoder default.
        /// </summary>
        public DeviceTypeInfo (DeviceType deviceType, DTPlatform platform, string platformSubType, IdJsonReaderItem dti)
        {
            DeviceClassEn deviceClassType = DeviceClassEn.Unknown;
            DTProtocol protocols = DTProtocol.RcpPlus;
            DeviceFeature deviceFeature = 0;

            switch ( dti.DeviceClass )
            {
                case "FixedCamera" :
                    deviceClassType = DeviceClassEn.FixedCamera;
                    protocols = DTProtocol.RcpPlus | DTProtocol.BiCom;
                    deviceFeature = DeviceFeature.Encoder | DeviceFeature.Camera | DeviceFeature.VCA;
                    break;

                case "MovingCamera" :
                    deviceClassType = DeviceClassEn.MovingCamera;
                    protocols = DTProtocol.RcpPlus | DTProtocol.BiCom;
                    deviceFeature = DeviceFeature.Encoder | DeviceFeature.Camera | DeviceFeature.PTZ | DeviceFeature.VCA;
                    break;

                case "MultiSensorCamera" :
                    deviceClassType = DeviceClassEn.MultiSensorCamera;
                    protocols = DTProtocol.RcpPlus | DTProtocol.BiCom;
                    deviceFeature = DeviceFeature.Encoder | DeviceFeature.Camera | DeviceFeature.VCA;
                    break;

                case "PanoramicCamera" :
                    deviceClassType = DeviceClassEn.PanoramicCamera;
                    protocols = DTProtocol.RcpPlus | DTProtocol.BiCom;
                    deviceFeature = DeviceFeature.Encoder | DeviceFeature.Camera | DeviceFeature.VCA;
                    break;
            }

            Name                  = dti.MaterialDescription;
            DeviceType            = deviceType;
            DeviceClass           = deviceClassType;
            Platform              = platform;
            PlatformSubType       = platformSubType;
            Protocol              = protocols;
            FeatureSet            = deviceFeature;
            ProjectCodeName       = dti.Project;
        }

        /// <summary>
        /// The chained constructor sets Protocol from the platform first, and this overload then
        /// replaces it with the caller's protocol. DeviceClass stays Unknown.
        /// </summary>
        public DeviceTypeInfo(DeviceType deviceType, ushort id, DTPlatform platform, string name, DTProtocol protocol ) :
        this( deviceType, id, platform )
        {
            Name     = name;
            Protocol = protocol;
        }

        /// <summary>
        /// The first matching rule picks the class: the PTZ flag, then "panoramic" anywhere in the
        /// name, then an encoder platform or name prefix, then the camera ranges. If none match,
        /// the class is Unknown. For example, "VIP X1600" on CPP4 without PTZ becomes Encoder,
        /// because the encoder test comes before the camera test. The name must not be null,
        /// because it is lowercased.
        /// </summary>
        public DeviceTypeInfo(DeviceType deviceType, ushort id, DTPlatform platform, string name, DeviceFeature features = 0, string codename = "" ) :
            this( deviceType, id, platform )
        {
            DeviceClassEn deviceClass = DeviceClassEn.Unknown;

            if ( features.HasFlag( DeviceFeature.PTZ ) ) 
            {
                deviceClass = DeviceClassEn.MovingCamera;
            }
            else if ( name.ToLowerInvariant().Contains( "panoramic" ) )
            {
                deviceClass = DeviceClassEn.PanoramicCamera;
            }
            else if ( platform == DTPlatform.VideoJet || platform == DTPlatform.CPP_ENC || name.StartsWith( "VideoJet", StringComparison.OrdinalIgnoreCase ) || name.StartsWith( "VIP X", StringComparison.OrdinalIgnoreCase ) )
            {
                deviceClass = DeviceClassEn.Encoder;
            }
            else if ( IsCPPXCamera( platform, deviceType ) )
            {
                deviceClass = DeviceClassEn.FixedCamera;
            }

            Name            = name;
            DeviceClass     = deviceClass;
            // The caller's features are ORed onto the set chosen by the platform switch, so they
            // can only add flags. For example, CPP7 with PTZ gives Encoder, Camera, VCA and PTZ.
            FeatureSet      |= features;
            ProjectCodeName = codename;
        }

        public DeviceTypeInfo(DeviceType deviceType, ushort id, DTPlatform platform)
        {
            DeviceType = deviceType;
            ID         = id;
            Platform   = platform;

            // FeatureSet starts as Encoder. The cases that use |= keep that flag, while the
            // decoder and Gartevo cases replace the whole set.
            switch ( platform )
            {
                case DTPlatform.CPP3 :
                case DTPlatform.CPP4 :
                case DTPlatform.CPP5 :
                case DTPlatform.CPP6 :
                case DTPlatform.CPP7 :
                case DTPlatform.CPP7_3 :
                case DTPlatform.CPP13 :
                case DTPlatform.CPP14 :
                case DTPlatform.CPP16:
                case DTPlatform.CPP15:
                case DTPlatform.CPP0:
                {
                    Protocol = DTProtocol.RcpPlus | DTProtocol.BiCom;
                    FeatureSet |= DeviceFeature.Camera | DeviceFeature.VCA;
                }
                break;

                case DTPlatform.CPP_ENC :
                {
                    Protocol = DTProtocol.RcpPlus;
                    FeatureSet |= DeviceFeature.VCA;
                }
                break;

                // VideoJet keeps the Encoder default as its only feature.
                case DTPlatform.VideoJet :
                {
                    Protocol = DTProtocol.RcpPlus;
                }
                break;

                case DTPlatform.VideoJetDecoder :
                {
                    Protocol = DTProtocol.RcpPlus;
                    FeatureSet = DeviceFeature.Decoder;
                }
                break;

                // Gartevo and DEC leave Protocol at the RcpPlus default. Platforms not listed keep
                // both defaults.
                case DTPlatform.Gartevo:
                    FeatureSet = 0;
                break;

                case DTPlatform.DEC:
                    FeatureSet = DeviceFeature.Decoder;
                break;
            }

        }

        #region  Clone, cloning, cloned, ...

        /// <summary>
        /// The variant ID is ORed in after a shift of 8 without masking. For example, base
        /// 0x10010001 with variant 0x2A gives 0x10012A01, but a variant above 0xFF also sets bits
        /// from 16 up. ID and PlatformSubType are not copied, so they stay 0 and null.
        /// </summary>
        public DeviceTypeInfo(DeviceTypeInfo clone, uint variantID, string typeName = "", DTPlatform platform = DTPlatform.Unknown ) 
        {
            DeviceType      = (DeviceType)( ( DeviceTypeConverters.ToUint( clone.DeviceType ) & 0xFFFF00FF) | variantID << 8 );
            Name            = string.IsNullOrEmpty(typeName) ? clone.Name : typeName;
            Protocol        = clone.Protocol;
            Platform        = platform == DTPlatform.Unknown ? clone.Platform : platform;
            FeatureSet      = clone.FeatureSet;
            DeviceClass     = clone.DeviceClass;
            ProjectCodeName = clone.ProjectCodeName;
        }
        #endregion

    };
}

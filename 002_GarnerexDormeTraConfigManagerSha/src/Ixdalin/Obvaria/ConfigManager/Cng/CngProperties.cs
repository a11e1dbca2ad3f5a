/*
 * String names of Windows CNG properties for lengths and for smart card reader, certificate, PIN
 * and GUID data. The string value, not the constant's name, identifies a property; PinID, for
 * example, holds "SmartCardPinId".
 */
namespace Ixdalin.Obvaria.ConfigManager.Cng
{
    public static class CngProperties
    {
        public const string Length = "Length";
        public const string Lengths = "Lengths";
        public const string SmartCardReader = "SmartCardReader";
        public const string SmartCardKeyCertificate = "SmartCardKeyCertificate";
        public const string PinID = "SmartCardPinId";
        public const string PinInfo = "SmartCardPinInfo";
        public const string SmartCardGuid = "SmartCardGuid";
    }
}

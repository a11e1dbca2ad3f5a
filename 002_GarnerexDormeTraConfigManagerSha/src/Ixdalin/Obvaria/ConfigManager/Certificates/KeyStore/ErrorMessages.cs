/*
 * Message texts for smart card reader and card failures. ConnectionError is a format string whose
 * {0:X} renders the error code in uppercase hex, so 255 shows as FF.
 */
namespace Ixdalin.Obvaria.ConfigManager.Certificates.KeyStore
{
    public static class ErrorMessages
    {
        public const string ReaderNotFound = "Smart Card reader not found.";
        public const string CardNotFound = "Smart Card not present.";
        public const string UnsupportedCard = "Unsupported Smart card found";
        public const string ConnectionError = "Connection to Smart Card reader could not be established. Error code: {0:X}";
    }
}

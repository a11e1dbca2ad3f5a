namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    /// <summary>
    /// Key of a device's pages in a cache: the device's page key (hardware/software key) and a
    /// hash of its capabilities, as two devices with one key can offer different settings.
    /// </summary>
    public class ConfigCacheDeviceKey
    {
        public readonly string Key;
        public readonly int Hash;

        public ConfigCacheDeviceKey(string key, int hash)
        {
            Key = key;
            Hash = hash;
        }

        public override bool Equals(object obj)
        {
            return obj is ConfigCacheDeviceKey other && other.Key == Key && other.Hash == Hash;
        }

        public override int GetHashCode()
        {
            return (Key?.GetHashCode() ?? 0) ^ Hash;
        }
    }
}

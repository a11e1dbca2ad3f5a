/*
 * Holds one camera's JSON record, binding camelCase keys to properties. The key "name" fills
 * CameraName, and under Newtonsoft.Json absent keys leave strings null and VideoLine 0.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Models
{
    using Newtonsoft.Json;

    public class JsonCamera
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("name")]
        public string CameraName { get; set; }

        [JsonProperty("videoLine")]
        public int VideoLine { get; set; }

        [JsonProperty("mac")]
        public string Mac { get; set; }

        [JsonProperty("ctn")]
        public string CTN { get; set; }
    }
}

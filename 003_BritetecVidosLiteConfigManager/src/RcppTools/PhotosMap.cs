/*
 * Picks the photo file name for a device from a JSON photo map. It deserializes the map and looks
 * up the device's product and variant IDs, and a variant-specific photo wins over the product's
 * photo. Whenever nothing usable is found, GetDefaultName supplies a fallback that depends on
 * camera type and software version.
 */
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class PhotosMap
    {
        /// <summary>
        /// Returns "" for a null device or device class; an empty jsonData goes to GetDefaultName
        /// first, which returns "" for those as well.
        /// </summary>
        public static string GetPhotoName(string jsonData, IDevice device)
        {
            if (string.IsNullOrEmpty(jsonData))
            {
                return GetDefaultName(device);
            }
            if (device == null || device.RcppDeviceClass == null)
            {
                return "";
            }

            DevicePhotosJson devicePhotosJson = null;
            try
            {
                // System.Text.Json matches property names case-sensitively by default, so the
                // lowercase property names below must equal the JSON keys.
                devicePhotosJson = JsonSerializer.Deserialize<DevicePhotosJson>(jsonData);
            }
            catch (JsonException e)
            {
                // Only the start of the data is logged, and a malformed map falls back to the
                // default name instead of failing.
                CmLog.Log(LoggingCategory.Error, "Error parsing Photos json data: " + e.Message + ". Data: " + StringTools.GetStringPrefix(jsonData, 50, true));
                return GetDefaultName(device);
            }
            if (devicePhotosJson == null || devicePhotosJson.devicephotos == null)
            {
                return GetDefaultName(device);
            }

            // Get product and variant id
            uint prodId, variantId;
            prodId = 0;
            variantId = 0;
            device.RcppDeviceClass.GetDeviceTypeIDs(out prodId, out variantId);

            foreach (DevicePhotoItem item in devicePhotosJson.devicephotos)
            {
                // Only the first entry with a matching product ID is used, because every path
                // inside it returns.
                if (item.productid == prodId)
                {
                    if (item.variants != null && item.variants.Count > 0)
                    {
                        // Try to match variant
                        foreach (VariantItem var in item.variants)
                        {
                            // Variant groups are tried in file order, and the first whose list
                            // contains the device's variant wins.
                            if (var.variantids != null && var.variantids.Contains((int)variantId))
                            {
                                // Variant found, return photo name
                                return var.photo;
                            }
                        }
                    }

                    // Product found only, return product photo only
                    if (!string.IsNullOrEmpty(item.photo))
                    {
                        return item.photo;
                    }
                    return GetDefaultName(device);
                }
            }

            // Nothing found
            return GetDefaultName(device);
        }

        public static string GetDefaultName(IDevice device)
        {
            if (device == null || device.RcppDeviceClass == null)
            {
                return "";
            }

            // CPPx cameras at or above this software version get the path inside photos/; every
            // other device gets the plain name.
            if (device.TypeInfo.IsCPPxCamera && device.SWVersionInt >= 4192u)
            {
                return "photos/photo_default.jpg";
            }
            else
            {
                // Existing naming
                return "photo.jpg";
            }
        }

        /// <summary>
        /// Shape of the photo map JSON: a devicephotos array of products, each with an optional
        /// photo and optional variant groups.
        /// </summary>
        public class DevicePhotosJson
        {
            public List<DevicePhotoItem> devicephotos { get; set; }
        }

        public class DevicePhotoItem
        {
            public string comment { get; set; }
            public int productid { get; set; }
            public string photo { get; set; }
            public List<VariantItem> variants { get; set; }
        }

        public class VariantItem
        {
            public List<int> variantids { get; set; }
            public string photo { get; set; }
        }
    }
}

/*
 * Treats two cameras as equal only when all six listed members are equal.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Models;
using System.Collections.Generic;

namespace Garnerex.DormeTra.ConfigManager.Shared.Comparators
{
    public class JsonCameraComparer : IEqualityComparer<JsonCamera>
    {
        public bool Equals(JsonCamera x, JsonCamera y)
        {
            return
                x.Id == y.Id &&
                x.DeviceName == y.DeviceName &&
                x.CameraName == y.CameraName &&
                x.VideoLine == y.VideoLine &&
                x.Mac == y.Mac &&
                x.CTN == y.CTN;
        }

        public int GetHashCode(JsonCamera obj)
        {
            // XORs the hashes of the same six members Equals compares; because XOR ignores order,
            // swapping values between two members leaves the hash unchanged.
            return obj.Id.GetHashCode()
                 ^ obj.DeviceName.GetHashCode()
                 ^ obj.CameraName.GetHashCode()
                 ^ obj.VideoLine.GetHashCode()
                 ^ obj.Mac.GetHashCode()
                 ^ obj.CTN.GetHashCode();
        }
    }
}

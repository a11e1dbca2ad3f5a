/*
 * Compares bytes by value and hashes each with the byte's own hash code, keeping both consistent.
 */
using System.Collections.Generic;

namespace Garnerex.DormeTra.ConfigManager.Shared.Comparators
{
    public class ByteArrayComparer : IEqualityComparer<byte>
    {
        public bool Equals(byte x, byte y)
        {
            return x == y;
        }

        public int GetHashCode(byte obj)
        {
            return obj.GetHashCode();
        }
    }
}

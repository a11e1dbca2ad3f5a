/*
 * Holds a size, a native key handle and a key spec. C# structs default to sequential layout, so
 * the fields stay in this order.
 */
using System;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates;

namespace Garnerex.DormeTra.ConfigManager.Shared.Models
{
    //  Structure from Win32 native certificate object.
    public struct CertKeyContext
    {
        public int cbSize;
        public IntPtr hNCryptKey;
        public CertificateKeySpecType dwKeySpec;
    }
}

/*
 * Mirrors a native data blob for interop: a byte count followed by a pointer to the bytes, in
 * sequential layout.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Models;
using System.Runtime.InteropServices;

namespace Garnerex.DormeTra.ConfigManager.Shared.Certificates
{
    [StructLayout( LayoutKind.Sequential )]
    public struct CryptDataBlob
    {
        public int cbData;
        public nint pbData;
    }
}

/*
 * Sequential-layout structs mirroring the native public key info: an algorithm identifier followed
 * by a bit blob made of a byte count, a pointer, and the number of unused bits in the last byte.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Models;
using System.Runtime.InteropServices;

namespace Ixdalin.Obvaria.ConfigManager.MicroCA.Certificates.Csr
{
    [StructLayout( LayoutKind.Sequential )]
    public struct CryptBitBlob
    {
        public uint cbData;
        public nint pbData;
        public uint cUnusedBits;
    }

    [StructLayout( LayoutKind.Sequential )]
    public struct CertPublicKeyInfo
    {
        public CryptAlgorithmIdentifier Algorithm;
        public CryptBitBlob PublicKey;
    }
}

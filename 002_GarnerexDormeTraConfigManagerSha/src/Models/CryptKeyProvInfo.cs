using System;
using System.Runtime.InteropServices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates;

namespace Garnerex.DormeTra.ConfigManager.Shared.Models
{
    //  http://msdn.microsoft.com/en-us/library/windows/desktop/aa380258.aspx
    /// <summary>
    /// CRYPT_KEY_PROV_INFO structure.
    /// </summary>
    //  This structure specifies the container name, the CSP name, the CSP type, the KeySpec value, and any flags used to acquire the CSP.
    public struct CryptKeyProvInfo
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwszContainerName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwszProvName;
        /// <summary>
        /// Provider type, matching the numbers in CryptProviderType.
        /// </summary>
        public int dwProvType;
        public int dwFlags;
        /// <summary>
        /// Number of provider parameter entries that rgProvParam points to; zero means none.
        /// </summary>
        public int cProvParam;
        public IntPtr rgProvParam;
        /// <summary>
        /// Key spec; kept as an int so values such as minus one can be passed unchanged.
        /// </summary>
        public int dwKeySpec;
    }
}

using System;
using System.Runtime.InteropServices;

namespace Garnerex.DormeTra.ConfigManager.Shared.Models
{
    //  http://msdn.microsoft.com/en-us/library/windows/desktop/aa382379.aspx  
    /// <summary>
    /// CRYPT_ALGORITHM_IDENTIFIER structure.
    /// </summary>
    /// <remarks>
    /// Identifies a cryptographic algorithm that does not require parameters.
    /// </remarks>
    public struct CryptAlgorithmIdentifier
    {
        /// <summary>
        /// The object identifier is marshalled as an ANSI string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string pszObjId;
        /// <summary>
        /// Byte count of the parameter data that pbData points to; zero with a null pointer means
        /// no parameters.
        /// </summary>
        public int cbData;
        public IntPtr pbData;
    };
}

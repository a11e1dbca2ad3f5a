using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Garnerex.DormeTra.ConfigManager.Shared.Models
{
    //  http://msdn.microsoft.com/en-us/library/windows/desktop/aa382367.aspx    
    /// <summary>
    /// NCRYPT_UI_POLICY structure.
    /// </summary>
    /// <remarks>
    /// This structure specifies the user interface protection settings of a key.
    /// </remarks>
    public struct NCryptUiPolicy
    {
        /// <summary>
        /// Version of the policy structure, expected by the native side.
        /// </summary>
        public int dwVersion;
        /// <summary>
        /// Protection level flags from the managed CNG enum, stored in the native flags field.
        /// </summary>
        public CngUIProtectionLevels dwFlags;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszCreationTitle;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszFriendlyName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszDescription;
    };
}

/*
 * Consecutive ushort tags from 0x0 to 0xE name the certificate request fields, for example
 * CommonName at 0x5, and None sits apart at 255.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{	
    /// <summary>Certificate Request Command Tags.</summary>

    public enum ConfCertificateRequestTagEn : ushort 
    {
        CertificateKeyLabel = 0x0000,
        KeyType = 0x0001,
        Type = 0x0002,       
        CAServerIP = 0x0003,
        CAServerPort = 0x0004,
        CommonName = 0x0005,
        OrganizationName = 0x0006,
        OrganizationalUnitName = 0x0007,
        LocalityName = 0x0008,
        CountryName = 0x0009,
        StateOrProvinceName = 0x000a,
        /// <summary>
        /// Password and ChallengePassword are separate tags, 0xB and 0xE.
        /// </summary>
        Password = 0x000b,
        ASN1Extension = 0x000c,
        ServicePath = 0x000d,
        ChallengePassword = 0x000e,
        None = 255,
    } 
}

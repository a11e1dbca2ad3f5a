namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    /// <summary>
    /// Certificate use case. These values are hardcoded assigned in the device for naming convention reasons.
    /// </summary>
    public enum CertificateUsageType : uint
    {
        /// <summary>
        /// Values with the top bit set (0x80000000) are trusted CA entries, values with 0x40000000
        /// are recording encryption keys, and plain values are client or server certificates. The
        /// low part pairs them, for example EapTlsClient 1 with EapTlsTrusted 0x80000001 only by
        /// the low bits of UserAuthenticationTrusted, so check the low part before reusing a
        /// number.
        /// </summary>
        HttpsServer = 0x00000000,       //  Set a new HTTPS certificate
        EapTlsClient = 0x00000001,      //  Set a new 802.11x certificate
        EapTlsTrusted = 0x80000000,     //  Set  a new 802.11x CA certificate
        TlsDateClient = 0x00000002,     //  Set  a new RCPP Secure certificate
        TlsDateTrusted = 0x80000002,    //  Set  a new RCPP Secure CA certificate
        AdfsCaTrusted = 0x80000003,     //  VRM certificate store Certificate used for ADFS. 
        CbsTrusted = 0x80000004,        //  Backup CA certificate of central Backup Server    
        Rec1Trusted = 0x80000006,       //  Backup CA certificate of Production Recorder
        Rec2Trusted = 0x80000007,       //  Backup CA certificate of Recovery Recorder
        VrmTrusted = 0x80000021,        //  Set a new Vesion 2 VRM certificate ( VRM proxy )
        VrmImmediate = 0x80000022,      //  Set a new Vesion 3 VRM certificate ( VRM proxy )
        UserAuthenticationTrusted = 0x80000001,

        /// <summary>
        /// Members here are not in numeric order; look at the whole list before picking a new
        /// value.
        /// </summary>
        SyslogClient = 0x00000003,      //  Set a new Syslog client certificate
        SyslogTrusted = 0x80000005,     //  Set a new Server certificate for future syslog connections
        CbsClient = 0x00000007,         //  Set a new Client certificate for backup server to identify itself when connecting to Production Recorder
        Rec1 = 0x40000006,              //  Set a new End-to-End Recording Encryption key for Production Recorder
        Rec2 = 0x40000007,              //  Set a new End-to-End Recording Encryption key for Recovery Recorder
        Recording1Enc = 0x00000009,     //  Encryption Certificate for Production Storage Pool
        Recording2Enc = 0x0000000A,     //  Encryption Certificate for Recovery Storage Pool
    }
}

/*
 * Static lookup tables that turn TLS handshake facts into DeviceRating grades or display text.
 * They cover RSA and elliptic-curve key sizes in bits, TLS protocol version codes and their
 * display names, and cipher suite codes and their grades. Callers such as ConnectionCyphers in
 * TextMethods cast raw integers reported by a device connection to Protocol or CipherSuites and
 * look them up with TryGetValue, so a value with no entry yields no name or grade rather than an
 * error. Every lookup is exact-key: nothing here matches a value that falls between listed sizes
 * or codes.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    /// <summary>
    /// Holds only static tables and no instance state. No code in this class reads them; the
    /// grading logic lives with the callers.
    /// </summary>
    class SSLRating
    {
        /// <summary>
        /// The values are the two-byte protocol version numbers carried on the TLS wire, major byte
        /// first: SSL 3.0 is 3.0 and TLS 1.0 is 3.1. ConnectionCyphers casts the protocol number
        /// reported by the connection to this type in order to look it up in SSL_Protocol.
        /// </summary>
        public enum Protocol : uint
        {
            SSL3 = 0x0300,
            TLS10 = 0x0301,
            TLS11 = 0x0302,
            /// <summary>
            /// TLS12 is the highest member. A larger number still casts to this type without error
            /// but has no SSL_Protocol entry, so ConnectionCyphers then appends no protocol name.
            /// </summary>
            TLS12 = 0x0303
        }
        /// <summary>
        /// Maps an RSA key length in bits to a grade. Keys are written in hex with the decimal size
        /// beside each. Only the three listed sizes match, so a 3072-bit key (0xC00), for example,
        /// has no entry and TryGetValue on it returns false.
        /// </summary>
        public static System.Collections.Generic.Dictionary<uint, DeviceRating> RSARating = new System.Collections.Generic.Dictionary<uint, DeviceRating>()
        {
            {     0x400, DeviceRating.B }, //1024
            {     0x800, DeviceRating.A }, //2048
            {    0x1000, DeviceRating.APlus } //4096
        };
        /// <summary>
        /// Maps an elliptic-curve key size in bits to a grade. 224 and 256 both grade A, and 384
        /// and 521 both grade A+. The 521 entry (0x209) matches the P-521 curve, which is why it is
        /// not a power of two. As with RSARating, only exact sizes match.
        /// </summary>
        public static System.Collections.Generic.Dictionary<uint, DeviceRating> ECCRating = new System.Collections.Generic.Dictionary<uint, DeviceRating>()
        {
            {     0xA0, DeviceRating.B },     //160
            {     0xE0, DeviceRating.A },   //224
            {    0x100, DeviceRating.A },   //256
            {    0x180, DeviceRating.APlus }, //384
            {    0x209, DeviceRating.APlus }, //521
        };
        /// <summary>
        /// Display names for the four Protocol members, used by ConnectionCyphers for the protocol
        /// part of its text. A Protocol value missing here is left out of that text.
        /// </summary>
        public static System.Collections.Generic.Dictionary<Protocol, string> SSL_Protocol = new Dictionary<Protocol, string>()
        {
            {Protocol.SSL3, "SSL 3.0"},
            {Protocol.TLS10, "TLS 1.0"},
            {Protocol.TLS11, "TLS 1.1"},
            {Protocol.TLS12, "TLS 1.2"},
        };
        // use https://www.ssllabs.com/ssltest/viewMyClient.html to get iana_value
        public enum CipherSuites : uint
        {
            /// <summary>
            /// Members are grouped in the same order as CipherSuitesRating: AES-256 suites first,
            /// then 3DES, AES-128, IDEA, RC4, DES, export-grade and finally the renegotiation
            /// signalling value. Within each group the order runs ECDHE, SRP, DHE, ECDH, then plain
            /// RSA. The values are the two-byte registry codes for TLS cipher suites, so a raw
            /// cipher number from the connection casts straight to its member. ConnectionCyphers
            /// prints Enum.GetName of the member, so renaming a member changes the text users see.
            /// </summary>
            TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384 = 0xC030,
            TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384 = 0xC02C,
            TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384 = 0xC028,
            TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384 = 0xC024,
            TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA = 0xC014,
            TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA = 0xC00A,
            TLS_SRP_SHA_DSS_WITH_AES_256_CBC_SHA = 0xC022,
            TLS_SRP_SHA_RSA_WITH_AES_256_CBC_SHA = 0xC021,
            TLS_DHE_DSS_WITH_AES_256_GCM_SHA384 = 0x00A3,
            TLS_DHE_RSA_WITH_AES_256_GCM_SHA384 = 0x009F,
            TLS_DHE_RSA_WITH_AES_256_CBC_SHA256 = 0x006B,
            TLS_DHE_DSS_WITH_AES_256_CBC_SHA256 = 0x006A,
            TLS_DHE_RSA_WITH_AES_256_CBC_SHA = 0x0039,
            TLS_DHE_DSS_WITH_AES_256_CBC_SHA = 0x0038,
            TLS_ECDH_RSA_WITH_AES_256_GCM_SHA384 = 0xC032,
            TLS_ECDH_ECDSA_WITH_AES_256_GCM_SHA384 = 0xC02E,
            TLS_ECDH_RSA_WITH_AES_256_CBC_SHA384 = 0xC02A,
            TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA384 = 0xC026,
            TLS_ECDH_RSA_WITH_AES_256_CBC_SHA = 0xC00F,
            TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA = 0xC005,
            TLS_RSA_WITH_AES_256_GCM_SHA384 = 0x009D,
            TLS_RSA_WITH_AES_256_CBC_SHA256 = 0x003D,
            TLS_RSA_WITH_AES_256_CBC_SHA = 0x0035,
            /// <summary>
            /// The 3DES group: every one of these suites grades D in CipherSuitesRating.
            /// </summary>
            TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA = 0xC012,
            TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA = 0xC008,
            TLS_SRP_SHA_DSS_WITH_3DES_EDE_CBC_SHA = 0xC01C,
            TLS_SRP_SHA_RSA_WITH_3DES_EDE_CBC_SHA = 0xC01B,
            TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA = 0x0016,
            TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA = 0x0013,
            TLS_ECDH_RSA_WITH_3DES_EDE_CBC_SHA = 0xC00D,
            TLS_ECDH_ECDSA_WITH_3DES_EDE_CBC_SHA = 0xC003,
            TLS_RSA_WITH_3DES_EDE_CBC_SHA = 0x000A,
            /// <summary>
            /// The AES-128 group. In CipherSuitesRating the ECDHE suites and the DHE_RSA suites
            /// grade B, while the SRP, DHE_DSS, ECDH and plain RSA suites grade C.
            /// </summary>
            TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256 = 0xC02F,
            TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256 = 0xC02B,
            TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256 = 0xC027,
            TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256 = 0xC023,
            TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA = 0xC013,
            TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA = 0xC009,
            TLS_SRP_SHA_DSS_WITH_AES_128_CBC_SHA = 0xC01F,
            TLS_SRP_SHA_RSA_WITH_AES_128_CBC_SHA = 0xC01E,
            TLS_DHE_DSS_WITH_AES_128_GCM_SHA256 = 0x00A2,
            TLS_DHE_RSA_WITH_AES_128_GCM_SHA256 = 0x009E,
            TLS_DHE_RSA_WITH_AES_128_CBC_SHA256 = 0x0067,
            TLS_DHE_DSS_WITH_AES_128_CBC_SHA256 = 0x0040,
            TLS_DHE_RSA_WITH_AES_128_CBC_SHA = 0x0033,
            TLS_DHE_DSS_WITH_AES_128_CBC_SHA = 0x0032,
            TLS_ECDH_RSA_WITH_AES_128_GCM_SHA256 = 0xC031,
            TLS_ECDH_ECDSA_WITH_AES_128_GCM_SHA256 = 0xC02D,
            TLS_ECDH_RSA_WITH_AES_128_CBC_SHA256 = 0xC029,
            TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA256 = 0xC025,
            TLS_ECDH_RSA_WITH_AES_128_CBC_SHA = 0xC00E,
            TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA = 0xC004,
            TLS_RSA_WITH_AES_128_GCM_SHA256 = 0x009C,
            TLS_RSA_WITH_AES_128_CBC_SHA256 = 0x003C,
            TLS_RSA_WITH_AES_128_CBC_SHA = 0x002F,
            /// <summary>
            /// IDEA is listed after the AES-128 suites and grades D.
            /// </summary>
            TLS_RSA_WITH_IDEA_CBC_SHA = 0x0007,
            /// <summary>
            /// The RC4 suites: every one of them grades F, including both the SHA and MD5 variants
            /// of plain RSA.
            /// </summary>
            TLS_ECDHE_RSA_WITH_RC4_128_SHA = 0xC011,
            TLS_ECDHE_ECDSA_WITH_RC4_128_SHA = 0xC007,
            TLS_ECDH_RSA_WITH_RC4_128_SHA = 0xC00C,
            TLS_ECDH_ECDSA_WITH_RC4_128_SHA = 0xC002,
            TLS_RSA_WITH_RC4_128_SHA = 0x0005,
            TLS_RSA_WITH_RC4_128_MD5 = 0x0004,
            /// <summary>
            /// Single DES and the 40-bit export suites that follow all grade F.
            /// </summary>
            TLS_DHE_RSA_WITH_DES_CBC_SHA = 0x0015,
            TLS_DHE_DSS_WITH_DES_CBC_SHA = 0x0012,
            TLS_RSA_WITH_DES_CBC_SHA = 0x0009,
            TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA = 0x0014,
            TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA = 0x0011,
            TLS_RSA_EXPORT_WITH_DES40_CBC_SHA = 0x0008,
            TLS_RSA_EXPORT_WITH_RC2_CBC_40_MD5 = 0x0006,
            TLS_RSA_EXPORT_WITH_RC4_40_MD5 = 0x0003,
            /// <summary>
            /// This code signals renegotiation support and is not a real cipher. It still has an F
            /// entry, so a lookup on it succeeds like any other code, and it can take part in the
            /// rating comparison in ConnectionCyphers.
            /// </summary>
            TLS_EMPTY_RENEGOTIATION_INFO_SCSV = 0x00FF,
        }
        /// <summary>
        /// Every CipherSuites member has exactly one entry here: 71 members and 71 entries. The
        /// collection initializer calls Add, so a duplicate key would throw while the static fields
        /// are initialised, and the first use of SSLRating would then fail. The value in each
        /// entry, not the group comment above it, decides the grade. For example, in the A group
        /// the DHE_RSA suites are APlus, and in the B group the SRP, DHE_DSS, ECDH and plain RSA
        /// suites are C and IDEA is D.
        /// </summary>
        public static System.Collections.Generic.Dictionary<CipherSuites, DeviceRating> CipherSuitesRating = new System.Collections.Generic.Dictionary<CipherSuites, DeviceRating>()
        {
            // Cipher suites suite A+ (https://www.ssllabs.com/ssltest/viewMyClient.html)
            { CipherSuites.TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384,         DeviceRating.APlus },
            { CipherSuites.TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384,       DeviceRating.APlus },
            { CipherSuites.TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384,         DeviceRating.APlus },
            { CipherSuites.TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384,       DeviceRating.APlus },
            { CipherSuites.TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA,            DeviceRating.APlus },
            { CipherSuites.TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA,          DeviceRating.APlus },
            // Cipher suites suite A
            { CipherSuites.TLS_SRP_SHA_DSS_WITH_AES_256_CBC_SHA,          DeviceRating.A },
            { CipherSuites.TLS_SRP_SHA_RSA_WITH_AES_256_CBC_SHA,          DeviceRating.A },
            { CipherSuites.TLS_DHE_DSS_WITH_AES_256_GCM_SHA384,           DeviceRating.A },
            { CipherSuites.TLS_DHE_RSA_WITH_AES_256_GCM_SHA384,           DeviceRating.APlus },
            { CipherSuites.TLS_DHE_RSA_WITH_AES_256_CBC_SHA256,           DeviceRating.APlus },
            { CipherSuites.TLS_DHE_DSS_WITH_AES_256_CBC_SHA256,           DeviceRating.A },
            { CipherSuites.TLS_DHE_RSA_WITH_AES_256_CBC_SHA,              DeviceRating.APlus },
            { CipherSuites.TLS_DHE_DSS_WITH_AES_256_CBC_SHA,              DeviceRating.A },
            { CipherSuites.TLS_ECDH_RSA_WITH_AES_256_GCM_SHA384,          DeviceRating.A },
            { CipherSuites.TLS_ECDH_ECDSA_WITH_AES_256_GCM_SHA384,        DeviceRating.A },
            { CipherSuites.TLS_ECDH_RSA_WITH_AES_256_CBC_SHA384,          DeviceRating.A },
            { CipherSuites.TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA384,        DeviceRating.A },
            { CipherSuites.TLS_ECDH_RSA_WITH_AES_256_CBC_SHA,             DeviceRating.A },
            { CipherSuites.TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA,           DeviceRating.A },
            { CipherSuites.TLS_RSA_WITH_AES_256_GCM_SHA384,               DeviceRating.A },
            { CipherSuites.TLS_RSA_WITH_AES_256_CBC_SHA256,               DeviceRating.A },
            { CipherSuites.TLS_RSA_WITH_AES_256_CBC_SHA,                  DeviceRating.A  },
            // Cipher suites suite D
            { CipherSuites.TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA,           DeviceRating.D },
            { CipherSuites.TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA,         DeviceRating.D },
            { CipherSuites.TLS_SRP_SHA_DSS_WITH_3DES_EDE_CBC_SHA,         DeviceRating.D },
            { CipherSuites.TLS_SRP_SHA_RSA_WITH_3DES_EDE_CBC_SHA,         DeviceRating.D },
            { CipherSuites.TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA,             DeviceRating.D },
            { CipherSuites.TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA,             DeviceRating.D },
            { CipherSuites.TLS_ECDH_RSA_WITH_3DES_EDE_CBC_SHA,            DeviceRating.D },
            { CipherSuites.TLS_ECDH_ECDSA_WITH_3DES_EDE_CBC_SHA,          DeviceRating.D },
            { CipherSuites.TLS_RSA_WITH_3DES_EDE_CBC_SHA,                 DeviceRating.D },
            // Cipher suites suite B
            { CipherSuites.TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256,         DeviceRating.B },
            { CipherSuites.TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256,       DeviceRating.B },
            { CipherSuites.TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256,         DeviceRating.B },
            { CipherSuites.TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256,       DeviceRating.B },
            { CipherSuites.TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA,            DeviceRating.B },
            { CipherSuites.TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA,          DeviceRating.B },
            { CipherSuites.TLS_SRP_SHA_DSS_WITH_AES_128_CBC_SHA,          DeviceRating.C },
            { CipherSuites.TLS_SRP_SHA_RSA_WITH_AES_128_CBC_SHA,          DeviceRating.C },
            { CipherSuites.TLS_DHE_DSS_WITH_AES_128_GCM_SHA256,           DeviceRating.C },
            { CipherSuites.TLS_DHE_RSA_WITH_AES_128_GCM_SHA256,           DeviceRating.B },
            { CipherSuites.TLS_DHE_RSA_WITH_AES_128_CBC_SHA256,           DeviceRating.B },
            { CipherSuites.TLS_DHE_DSS_WITH_AES_128_CBC_SHA256,           DeviceRating.C },
            { CipherSuites.TLS_DHE_RSA_WITH_AES_128_CBC_SHA,              DeviceRating.B },
            { CipherSuites.TLS_DHE_DSS_WITH_AES_128_CBC_SHA,              DeviceRating.C },
            { CipherSuites.TLS_ECDH_RSA_WITH_AES_128_GCM_SHA256,          DeviceRating.C },
            { CipherSuites.TLS_ECDH_ECDSA_WITH_AES_128_GCM_SHA256,        DeviceRating.C },
            { CipherSuites.TLS_ECDH_RSA_WITH_AES_128_CBC_SHA256,          DeviceRating.C },
            { CipherSuites.TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA256,        DeviceRating.C },
            { CipherSuites.TLS_ECDH_RSA_WITH_AES_128_CBC_SHA,             DeviceRating.C },
            { CipherSuites.TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA,           DeviceRating.C },
            { CipherSuites.TLS_RSA_WITH_AES_128_GCM_SHA256,               DeviceRating.C },
            { CipherSuites.TLS_RSA_WITH_AES_128_CBC_SHA256,               DeviceRating.C },
            { CipherSuites.TLS_RSA_WITH_AES_128_CBC_SHA,                  DeviceRating.C },
            { CipherSuites.TLS_RSA_WITH_IDEA_CBC_SHA,                     DeviceRating.D },
            // Cipher suites suite F
            { CipherSuites.TLS_ECDHE_RSA_WITH_RC4_128_SHA,                DeviceRating.F },
            { CipherSuites.TLS_ECDHE_ECDSA_WITH_RC4_128_SHA,              DeviceRating.F },
            { CipherSuites.TLS_ECDH_RSA_WITH_RC4_128_SHA,                 DeviceRating.F },
            { CipherSuites.TLS_ECDH_ECDSA_WITH_RC4_128_SHA,               DeviceRating.F },
            { CipherSuites.TLS_RSA_WITH_RC4_128_SHA,                      DeviceRating.F },
            { CipherSuites.TLS_RSA_WITH_RC4_128_MD5,                      DeviceRating.F },
            { CipherSuites.TLS_DHE_RSA_WITH_DES_CBC_SHA,                  DeviceRating.F },
            { CipherSuites.TLS_DHE_DSS_WITH_DES_CBC_SHA,                  DeviceRating.F },
            { CipherSuites.TLS_RSA_WITH_DES_CBC_SHA,                      DeviceRating.F },
            { CipherSuites.TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA,         DeviceRating.F },
            { CipherSuites.TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA,         DeviceRating.F },
            { CipherSuites.TLS_RSA_EXPORT_WITH_DES40_CBC_SHA,             DeviceRating.F },
            { CipherSuites.TLS_RSA_EXPORT_WITH_RC2_CBC_40_MD5,            DeviceRating.F },
            { CipherSuites.TLS_RSA_EXPORT_WITH_RC4_40_MD5,                DeviceRating.F },
            { CipherSuites.TLS_EMPTY_RENEGOTIATION_INFO_SCSV,             DeviceRating.F },
        };
    }
}

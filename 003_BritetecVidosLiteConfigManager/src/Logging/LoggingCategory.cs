/*
 * Logging categories are 64-bit flags, and a selection is their bitwise OR, for example Error |
 * NetRead = 0x2 | 0x80 = 0x82. Because the base type is long, bits above 31 fit up to SSTStore at
 * bit 53.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Logging
{
	/// <summary>Categories for console output.</summary>

	[Flags] public enum LoggingCategory : long
	{
        /// <summary>
        /// None and NONE are both zero, and x.HasFlag(None) is true for every x, so test for an
        /// empty selection with == None.
        /// </summary>
        None                            = 0x00000000,
        NONE                            = None,
        /// <summary>
        /// The bits 0x1 and 0x8 have no member; Error starts at 0x2.
        /// </summary>
        Error                           = 0x00000002,
		PrintTimeStamp                  = 0x00000004,
        System                          = 0x00000010,
		Script                          = 0x00000020,
        DynLayout                       = 0x00000040,
        NetRead                         = 0x00000080,
        NetReceived                     = 0x00000100,
        NetWrite                        = 0x00000200,
        NetWritten                      = 0x00000400,
        NetMessage                      = 0x00000800,
        HTTPClient                      = 0x00001000,
        DiscoveryRCPP                   = 0x00002000,
        DiscoveryONVIF                  = 0x00004000,
        DiscoveryVSDK                   = 0x00008000,
        DiscoveryESeries                = 0x00010000,
        DiscoveryDivar                  = 0x00020000,
        DiscoveryUdp                    = 0x00040000,
        SettingsDownUpload              = 0x00080000,
		Recording						= 0x00100000,
		LiveVideo						= 0x00200000,
        BoolEngineScript                = 0x00400000,
        Database                        = 0x00800000,
        RemoteControl                   = 0x01000000,
        Performance                     = 0x02000000,
        ConfigService                   = 0x04000000,
        ConfigControl                   = 0x08000000,
        /// <summary>
        /// 0x20000000 is left unassigned between VCA and Oauth2.
        /// </summary>
        VCA                             = 0x10000000,
        Oauth2                          = 0x40000000,
        /// <summary>
        /// The literal 0x80000000 is a uint that widens to long, so Rcpp stays positive at
        /// 2147483648; with an int base it would not fit.
        /// </summary>
        Rcpp                            = 0x80000000,
    
        /// <summary>
        /// Bit 32 (0x100000000) is skipped, and the Content categories begin at bit 33.
        /// </summary>
        ContentRCPP                     = 0x0200000000,
        ContentDiscoveryUDP             = 0x0400000000,
        ContentHTTP                     = 0x0800000000,
        ContentDatabase                 = 0x1000000000,
        ONVIF                           = 0x2000000000,

        ONVIFEvents                     = 0x4000000000,
        ONVIFEventsManager              = 0x8000000000,
        Divar                           = 0x10000000000,
        CBSLicensing                    = 0x20000000000,
        TestProcessor                   = 0x40000000000,
        HTTPWriteToFile                 = 0x80000000000,
        ONVIFWriteToFile                = 0x100000000000,
        DiscoveryWriteToFile            = 0x200000000000,
        Telemetry                       = 0x400000000000,
        NetworkDataTransferTask         = 0x800000000000,
        WebView2                        = 0x1000000000000,
        WebServer                       = 0x2000000000000,
        RTPStreaming                    = 0x4000000000000,
        FirmwareUpload             = 0x8000000000000,
        TelemetryVerbose = 0x10000000000000, // separate flag to avoid logging too much
        /// <summary>
        /// SSTStore at bit 53 is the highest flag, so OR-ing every category still gives a positive
        /// long.
        /// </summary>
        SSTStore                        = 0x20000000000000
	}
}

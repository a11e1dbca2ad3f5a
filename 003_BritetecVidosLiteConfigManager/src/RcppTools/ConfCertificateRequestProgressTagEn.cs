/*
 * Short tag codes 0 to 2 within a progress message, with None at 255.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{	
    /// <summary>Progress tags.</summary>

    public enum ConfCertificateRequestProgressTagEn : short
    {
        CommandTypeAndStatus            = 0x0000,
        Label                           = 0x0001,
        NewLabel                        = 0x0002,
        None                            = 255
    } 
}

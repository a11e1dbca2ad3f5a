/*
 * Non-error codes 25, 50 and 100 rise with progress, the error codes run from 129 to 137, and None
 * is 255.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{	
    /// <summary>Progress status of request.</summary>

    public enum ConfCertificateRequestProgressStatusEn : int
    {                
		GeneratingRequest				= 25,
		SendingRequest				    = 50,
		RequestCompletedSuccessfully	= 100,
        /// <summary>
        /// Every error code and None are above 128, so status &gt; 128 separates them from the
        /// progress values.
        /// </summary>
        GeneralError                    = 129,
        FileAlreadyExistsError          = 130,
        NoFreeKeyEntryError             = 131,
        NoStorageSpaceError             = 132,
        ServerError                     = 133,
        DecryptError                    = 134,
        EntryNotfoundError              = 135,
        NoCertificateFoundForKeyError   = 136,
        ErrorParsingTheKeyStructureOrKeyTypeNotSupported = 137,
        None    						    = 255
    } 
}

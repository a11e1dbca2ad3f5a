namespace Britetec.VidosLite.ConfigManager.RcppTools
{    
	/// <summary>Define height reference of camera in rel. to sea level.</summary>

    public enum ConfCameraPositionTagEn : byte
    {
        /// <summary>
        /// The String variants 0x03 and 0x04 carry the Local and Wgs1984 references in text form.
        /// </summary>
        No                       = 0x00,        
        Local                    = 0x01,
        Wgs1984				     = 0x02,
        LocalString              = 0x03,
        Wgs1984String            = 0x04 
    } 
}

/*
 * Byte tag values; 0x02 has no member, and ParallelString is 0x03.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{    
    /// <summary>Camera surrounding demeter unit.</summary>
	
	public enum ConfCameraSurroundingTagEn : byte
	{
		No				         = 0x00,
        Parallel                 = 0x01,
        ParallelString           = 0x03
	}
}

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	/// <summary>Check valid account settings.</summary>
	
	public enum ConfAccountSettingsFlagsEn : uint
	{
        /// <summary>
        /// A bit mask; more flags must take further single bits.
        /// </summary>
        Encryption		    = 0x00000001
    }
}

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	/// <summary>
	/// Certificate format type 
	/// </summary>

	public enum ConfCertificateFormatEn : uint
	{
		/// <summary>
		/// Zero is the only defined format.
		/// </summary>
		Base64PEM				= 0x00000000
	}
}

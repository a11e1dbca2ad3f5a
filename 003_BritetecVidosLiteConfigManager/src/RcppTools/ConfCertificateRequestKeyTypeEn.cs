namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	/// <summary>
	/// A request key type.
	/// </summary>

	public enum ConfCertificateRequestKeyTypeEn : uint
	{
		/// <summary>
		/// Zero is RSA 1024, so an unset key type ends up as the smallest RSA key.
		/// </summary>
		RSA1024bit              = 0x00000000,
        RSA2048bit              = 0x00000001,
        EllipticCurveP256       = 0x00000002
	}
}

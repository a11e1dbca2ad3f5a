namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    /// <summary>
    /// Flags controlling certificate key handling.
    /// </summary>
    public enum CertificateKeyOptions
    {
        None = 0x00,
        /// <summary>
        /// Single bit flag, combined with other key flags in the same integer.
        /// </summary>
        OnlyNCryptKeyFlag = 0x00040000
    }
}

/*
 * Lists server states with implicit values zero to five, Unknown first, so a default value reads
 * as Unknown.
 */
namespace Britetec.VidosLite.ConfigManager.Components.CBSLicensing
{
    /// <summary>
    /// Status of CBSLC-Server
    /// </summary>
    public enum CBSLCStatusEn : int
    {
        Unknown,
        CredentialNotSet,
        TryConnect,
        Available,
        Error,
        AuthFailed
    }
}

namespace Britetec.VidosLite.ConfigManager;

/// <summary>
/// Standard Port-Numbers
/// </summary>
public enum DefaultPorts: ushort
{
    /// <summary>
    /// Default RCPP port.
    /// </summary>
    Rcpp = 1756,

    /// <summary>
    /// Default HTTP-Port.
    /// </summary>
    Http = 80,

    /// <summary>
    /// Default HTTPS-Port.
    /// </summary>
    Https = 443
}

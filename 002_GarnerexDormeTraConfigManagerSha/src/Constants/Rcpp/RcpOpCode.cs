namespace Garnerex.DormeTra.ConfigManager.Shared.Constants.Rcpp
{
    /// <summary> RCP+ command code: tag &lt;&lt; 16 | data type &lt;&lt; 8 | 0x30 (read) or 0x31 (write). </summary>
    public enum RcpOpCode : uint
    {
    }
}

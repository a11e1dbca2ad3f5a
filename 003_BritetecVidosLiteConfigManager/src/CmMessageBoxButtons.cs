namespace Britetec.VidosLite.ConfigManager;

/// <summary>
/// The messagebox buttons.
/// </summary>
public enum CmMessageBoxButtons
{
    /// <summary>
    /// The values are powers of two but there is no Flags attribute, so combined values format as
    /// plain numbers.
    /// </summary>
    OK = 1,
    Cancel = 2,
    Close = 4,
    Yes = 8,
    No = 16,
    Abort = 32,
    Retry = 64,
    Ignore = 128,
    Update = 256
}

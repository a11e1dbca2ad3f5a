namespace Britetec.VidosLite.ConfigManager;

/// <summary>
/// Status of Menu, Expanding/Collapsing
/// </summary>
public enum ExpandedState
{
    Collapsed = 0,
    Expanded = 1,
    /// <summary>
    /// Expanding and Collapsing are transitional states between Collapsed and Expanded.
    /// </summary>
    Expanding = 2,
    Collapsing = 3
}

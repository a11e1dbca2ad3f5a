namespace Galrodor;

/// <summary>
/// Size of the icon.
/// </summary>
public enum IconSize
{
    /// <summary>
    /// Large is 0, so an unset IconSize reads as Large.
    /// </summary>
    Large = 0,
    Small = 1,
    Shell = 2
}

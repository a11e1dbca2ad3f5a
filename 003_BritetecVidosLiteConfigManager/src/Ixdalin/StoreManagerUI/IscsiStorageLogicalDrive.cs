namespace Ixdalin.StoreManagerUI;

/// <summary>
/// Provides access attributes of an iSCSI LUN.
/// </summary>
public interface IscsiStorageLogicalDrive
{
    int InitializingProgress { get; }

    /// <summary>
    /// The result is int megabytes, which caps at 2,147,483,647 MB, roughly 2 PiB.
    /// </summary>
    int AvailableCapacityDisksMB(int raidLevel, int spares);

    string InfoText { get; }

    int NumberOfLuns { get; }

    int getMinNumberOfLuns();

    int NumberOfSpares { get; }

    int MaximumNumberOfSpares { get; }
}

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    /// <summary>
    /// Root of the names the filter box offers: "Device.Name", "Target.ReadonlyLUNs", "Iscsi.IP", ...
    /// </summary>
    public interface IRootAutocompleteFilter
    {
        IDeviceAutocompleteFilter Device { get; }
        ITargetNodeAutocompleteFilter Target { get; }
        IIscsiNodeAutocompleteFilter Iscsi { get; }
    }

    /// <summary>Properties of an iSCSI target node the filter box offers by name.</summary>
    public interface ITargetNodeAutocompleteFilter
    {
        bool ReadonlyLUNs { get; }
    }

    /// <summary>Properties of an iSCSI storage node the filter box offers by name.</summary>
    public interface IIscsiNodeAutocompleteFilter
    {
        string IP { get; }
        string ManagementIP { get; }
    }
}

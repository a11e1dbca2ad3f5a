using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    /// <summary>
    /// Root of the tree filter's expressions. The names the filter box proposes and evaluates are
    /// the properties of the filter interfaces of the node kinds (PropertySolver.SupportedTypes).
    /// </summary>
    public interface IRootAutocompleteFilter
    {
    }

    /// <summary>
    /// Device properties that the tree filter searches, e.g. contains(name, "Gate") or an
    /// address range.
    /// </summary>
    public interface IDeviceAutocompleteFilter : IRootAutocompleteFilter
    {
        string Name { get; }
        Url URL { get; }
        string MacAddress { get; }
        string HWVersion { get; }
        string SWVersion { get; }
        string SerialNumber { get; }
        string TypeStringOEM { get; }
        DeviceStatus Status { get; }
        bool HasError { get; }
        bool Unconfigured { get; }
    }

    public interface IIscsiNodeAutocompleteFilter : IRootAutocompleteFilter
    {
        string IP { get; }
        string ManagementIP { get; }
    }

    public interface ITargetNodeAutocompleteFilter : IRootAutocompleteFilter
    {
        bool ReadonlyLUNs { get; }
    }

    /// <summary>
    /// Node type bits of the tree itself, above those of SCTreeNodeType: children that are built
    /// when the node expands, and whether those are sorted then.
    /// </summary>
    [System.Flags]
    public enum eTreeListViewType : uint
    {
        SortedOnDemandNode = 0x20000000,
        ExpandOnDemandNode = 0x40000000,
    }
}

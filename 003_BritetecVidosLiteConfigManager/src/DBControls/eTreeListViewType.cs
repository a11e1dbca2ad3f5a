namespace Britetec.VidosLite.ConfigManager.DBControls
{
    /// <summary>
    /// Flags of a tree node's Type above the node kinds (SCTreeNodeType uses up to 0x100000): a node
    /// whose children are only created when it is expanded, and one whose children are still
    /// sorted then.
    /// </summary>
    [System.Flags]
    public enum eTreeListViewType : uint
    {
        ExpandOnDemandNode = 0x10000000,
        SortedOnDemandNode = 0x20000000
    }
}

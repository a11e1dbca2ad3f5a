namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>Attribute names the dyn controls answer to in SetAttribute and Get.</summary>
    public static class CmAtt
    {
        public const string valuemap = "valuemap";
        public const string itemscount = "itemscount";
    }

    /// <summary>Commands the dyn controls take through Set.</summary>
    public static class CmCmd
    {
        public const string AddNodes = "AddNodes";
    }
}

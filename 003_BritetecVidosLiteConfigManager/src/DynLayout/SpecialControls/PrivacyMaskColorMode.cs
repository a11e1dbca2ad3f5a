namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Mode byte of a privacy mask colour record (PrivMaskColor.ColorMode); ConfigColor uses the
    /// record's red, green and blue.
    /// </summary>
    public enum PrivacyMaskColorMode : byte
    {
        ConfigColor = 0,
        Auto = 1,
        Pixelized = 2,
        BlurredCPP13 = 3,
        BlurredCPP14 = 4,
        Off = 5
    }
}

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Web variant of the index tab; the tabs are kept as state of WebDynIndexTabControl.
    /// </summary>
    public class WebDynIndexTab : DynIndexTabBase<WebDynIndexTabControl>
    {
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new WebDynIndexTab();
        }
    }
}

namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    //a wrapper to cover the different states of the interactive links
    public enum CSLinkLabelStateColor
    {
        /// <summary>
        /// Each member covers two link states that share one colour.
        /// </summary>
        DisabledReadonly,
        FocusedHover,
        MouseDown,
        DefaultVisited,
        DefaultNotVisited
    }
}

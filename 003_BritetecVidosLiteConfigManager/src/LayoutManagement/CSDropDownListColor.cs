/*
 * Back and fore colours for each drop-down state: not selected, selected, hover and disabled.
 */
namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    public enum CSDropDownListColor
    {
        BackColorNotSelected,
        BackColorSelected,
        BackColorHover,
        BackColorDisabled,
        ForeColorNotSelected,
        ForeColorSelected,
        ForeColorHover,
        ForeColorDisabled
    }
}

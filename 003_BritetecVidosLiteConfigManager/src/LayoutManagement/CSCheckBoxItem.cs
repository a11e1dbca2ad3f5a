using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    /// <summary>
    /// The CSCheckBoxItem is actually part of the CSObjectItem, but the CSCheckBox should
    /// be more specific. The items are one to one to fields in the CSCheckbox. 
    /// </summary>
    public enum CSCheckBoxItem
    {
        /// <summary>
        /// Each item has its own bit, starting at 2, so items can be combined into one mask; the
        /// bit 1 is never used.
        /// </summary>
        CheckBackgroundDefaultChecked = 2,
        CheckBackgroundDefaultUnchecked = 4,
        CheckBackgroundDisabled = 8,
        CheckBackgroundHover = 16,
        CheckForegroundEnabled = 32,
        CheckForegroundDisabled = 64,
        TextForegroundEnabled = 128,
        TextForegroundDisabled = 256,
        BorderDefault = 512,
        BorderHover = 1024,
        BorderDisabled = 2048,
        BorderError = 4096,
        BackgroundHoverUnchecked = 8192,
    }
}

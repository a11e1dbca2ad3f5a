using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Colours that tell index tabs apart (the n-th tab takes the n-th colour) when the tabs do
    /// not use the icon colours of the style.
    /// </summary>
    public static class ColorQueue
    {
        public static readonly Color[] Colors =
        {
            Color.SteelBlue, Color.DarkOrange, Color.ForestGreen, Color.Firebrick, Color.MediumPurple,
            Color.SaddleBrown, Color.HotPink, Color.Gray, Color.Olive, Color.DarkCyan,
        };
    }
}

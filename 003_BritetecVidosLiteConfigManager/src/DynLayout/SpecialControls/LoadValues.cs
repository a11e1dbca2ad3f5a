/*
 * A progress callback that reports a step number with its progress and maximum.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public delegate void LoadProgress(int step, int progress, int max);
}

using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// One motion detection area of a camera picture: the area drawn in the grid editor, with
    /// the sensitivity and state the camera keeps for it.
    /// </summary>
    public class MotionArea : Area
    {
        public ushort Sensitivity;
        public ushort Active;
    }
}

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public partial class ConfigHelper
    {
        /// <summary>Routes the state notifications of the connected VCA plugin into the state machine.</summary>
        private void SetConfigEventHandler()
        {
            Config.StateChanged -= OnVcaStateChanged;
            Config.StateChanged += OnVcaStateChanged;
        }
    }
}

/*
 * A PTZ preset contract: presets are addressed by a string id, SetPreset also takes a name, and
 * parametersChanged notifies listeners.
 */
namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public interface IPtzController
    {
        event OnvifPtzController.ParametersChangedEvent parametersChanged;

        /// <summary>
        /// Goto preset
        /// </summary>
        /// <param name="id">preset id</param>		
        void GotoPreset( string id );
        void SetPreset( string id, string name );
        void RemovePreset( string id );
    }
}

/*
 * A contract for an ONVIF settings panel, covering its lifecycle calls, callbacks for each value,
 * validation, freezing, and registration of dynamic controls by attribute name and key.
 */
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{ 
    public interface IOnvifSettings
    {
        void Dispose();
        void Init();
        void LoadValues();
        void SaveValues();
        void Reset();

        void SetValue( string id, object val, ValueOptions vo );
        void ValueWritten( string id, ValueOptions vo );
        bool RWError( string id, ValueOptions vo );

        void Freeze( bool on );
        /// <summary>
        /// The verdict comes back as a bool, and the ref parameter lets the implementer hand back
        /// message text.
        /// </summary>
        bool IsValidData( ref string message );

        void OnValueChanged( IDynControl idc );
        /// <summary>
        /// A call with only idc binds to the one-parameter overload, because C# prefers candidates
        /// that need no default arguments.
        /// </summary>
        void OnValueChanged( IDynControl idc, string key = null );
        void IndexControlIndexChanged( IDynControl iDynControl, ValueChangedAction action, CancelEventArgs cancelEventArgs );
        bool OnValuesReceived( bool successful );
        void OnValuesSaved( bool successful );

        void RegisterControl( IDynControl iDynControl, string attibuteName, string key );
        void DeregisterControl( IDynControl iDynControl, string attibuteName, string key );
    }
}

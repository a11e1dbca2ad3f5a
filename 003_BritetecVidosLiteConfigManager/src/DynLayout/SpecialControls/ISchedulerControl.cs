/*
 * A contract for a scheduler control that initialises from, writes to and reads from one shared
 * SharedSettingsRS object, and raises valueChanged and toggleRecording events.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public interface ISchedulerControl
    {
        event Action valueChanged;
        event Action toggleRecording;

        void Initialize(SharedSettingsRS settings);
        bool SetSchedulerValues(SharedSettingsRS settings);
        void GetForwarderValues(SharedSettingsRS settings);
        void Freeze(bool on);
        /// <summary>
        /// enabled defaults to true and isSave defaults to false, so a bare Enable(settings) passes
        /// true and false.
        /// </summary>
        void Enable(SharedSettingsRS settings, bool enabled = true, bool isSave=false);
        bool Enabled { get; set; }
        void Reset();
        bool CanToggleRecordingDualVRM();
        bool IsValidData(SharedSettingsRS settings);
        void ErrorMessage(String error);
        void EnableStartRecording(bool enabled);
    }
}

/*
 * A contract for the privacy-mask control group: it exposes shared values and pages keyed by int,
 * and it sends commands to the device with optional continuation callbacks.
 */
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.PrivacyMasks;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public interface IPrivacyMaskDynControl : IDynControlGroup
    {
        void SaveValues(bool autoReload);
        PMSharedValues SharedValues { get; }
        bool Init { get; }

        System.Collections.Generic.Dictionary<int, IPrivacyMasksPage> Pages { get; }

        void SetValueChanged();
        /// <summary>
        /// continueWith defaults to null, so a caller can send without supplying a response
        /// callback.
        /// </summary>
        void SendValue(string cmd, object val, Device.ValueResponseEvent continueWith = null);
        void SendValue(string cmd, Device.ValueResponseEvent continueWith = null);

        void ActivatePages(int currentIndex);

        void ValueWritten(string id, ValueOptions vo);

        int LoadSelectedSettings(int index);
    }
}

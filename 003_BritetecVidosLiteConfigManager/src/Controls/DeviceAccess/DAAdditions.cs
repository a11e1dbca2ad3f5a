using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Controls.DeviceAccess
{
    /// <summary>
    /// Maps each permission type to three things: display text, an indicator color and a
    /// one-character database code. The texts live in a static table that the first constructed
    /// instance fills through the translator. GetText therefore works only after some instance has
    /// been constructed. GetColor and GetDBValue are plain switches and need no instance.
    /// </summary>
    public class DAAdditions
    {

        #region Enumerationen
        public enum PermissionType
        {
            CameraPTZconfiguration,
            CameraPTZcontrol,
            CameraLiveViewOnly,
            CameraAccessDenied,
            DigitalInputAccessDenied,
            DigitalInputControllAllowed,
            DigitalInputViewOnly,
            RelayAccessDenied,
            RelayControllAllowed,
            RelayViewOnly,
            /// <summary>
            /// unknown never gets a text entry. It falls to the default branches of GetColor
            /// (black) and GetDBValue ('0').
            /// </summary>
            unknown
        }
        #endregion iEnumerationen



        #region Public Static Functions
        public static string GetText(PermissionType permissionType)
        {
            // The Dictionary indexer throws KeyNotFoundException for a missing key. That happens
            // for unknown, or when no DAAdditions instance has been constructed yet.
            return m_text[permissionType];
        }
        public static System.Drawing.Color GetColor(PermissionType permissionType)
        {
            // Colors follow the kind of permission, not the device type. Full rights are green,
            // denied is gray, view-only is orange, and camera PTZ control alone is yellow.
            switch (permissionType)
            {
                case PermissionType.CameraPTZconfiguration:
                case PermissionType.DigitalInputControllAllowed:
                case PermissionType.RelayControllAllowed:
                    return m_green;
                case PermissionType.CameraAccessDenied:
                case PermissionType.DigitalInputAccessDenied:
                case PermissionType.RelayAccessDenied:
                    return m_gray;
                case PermissionType.CameraLiveViewOnly:
                case PermissionType.DigitalInputViewOnly:
                case PermissionType.RelayViewOnly:
                    return m_orange;
                case PermissionType.CameraPTZcontrol:
                    return m_yellow;
                default:
                    return System.Drawing.Color.Black;

            }
        }
        public static char GetDBValue(PermissionType permissionType)
        {
            // The codes do not follow the color groups. For cameras, denied is '0', PTZ
            // configuration '1', live view '2' and PTZ control '3'. For digital inputs and relays,
            // view only is '0', control '1' and denied '2'. So CameraAccessDenied and
            // RelayViewOnly both yield '0'.
            switch (permissionType)
            {
                case PermissionType.CameraPTZconfiguration:
                case PermissionType.DigitalInputControllAllowed:
                case PermissionType.RelayControllAllowed:
                    return '1';
                case PermissionType.CameraAccessDenied:
                case PermissionType.DigitalInputViewOnly:
                case PermissionType.RelayViewOnly:
                    return '0';
                case PermissionType.CameraLiveViewOnly:
                case PermissionType.DigitalInputAccessDenied:
                case PermissionType.RelayAccessDenied:
                    return '2';
                case PermissionType.CameraPTZcontrol:
                    return '3';
                default:
                    return '0';
            }
        }
        #endregion Public Static Functions



        #region Variablen
        /// <summary>
        /// Shared by all instances and filled once. View only, Control allowed and Access denied
        /// are each translated once and reused across camera, input and relay entries.
        /// </summary>
        private static Dictionary<PermissionType, string> m_text = new Dictionary<PermissionType, string>();
        #endregion Variablen


        #region Farben
        private static System.Drawing.Color m_green = System.Drawing.Color.FromArgb(56, 222, 56);
        private static System.Drawing.Color m_yellow = System.Drawing.Color.FromArgb(255, 255, 64);
        private static System.Drawing.Color m_gray = System.Drawing.Color.FromArgb(128, 128, 128);
        private static System.Drawing.Color m_orange = System.Drawing.Color.FromArgb(255, 187, 64);
        #endregion Farben



        #region Translate
        /// <summary>
        /// Falls back to the untranslated English text if the translator throws, so constructing an
        /// instance never fails because translation failed.
        /// </summary>
        private string tr(string text)
        {
            try
            {
                return Britetec.Translator.Translate("DACaptionPanel", text);
            }
            catch (Exception)
            {
                return text;
            }
        }
        #endregion Translate



        public DAAdditions()
        {

           

            // The Count check makes only the first construction fill the table. Later instances
            // leave it unchanged, and texts keep the language active at that first call.
            if (m_text.Count == 0)
            {
                string viewOnly = tr("View only");
                m_text.Add(PermissionType.CameraLiveViewOnly, viewOnly);
                m_text.Add(PermissionType.CameraPTZcontrol, tr("PTZ control"));
                m_text.Add(PermissionType.CameraPTZconfiguration, tr("PTZ configuration"));
                string controlAllowed = tr("Control allowed");
                m_text.Add(PermissionType.DigitalInputControllAllowed, controlAllowed);
                m_text.Add(PermissionType.RelayControllAllowed, controlAllowed);
                string accessDenied = tr("Access denied");
                m_text.Add(PermissionType.CameraAccessDenied, accessDenied);
                m_text.Add(PermissionType.DigitalInputAccessDenied, accessDenied);
                m_text.Add(PermissionType.RelayAccessDenied, accessDenied);
                m_text.Add(PermissionType.DigitalInputViewOnly, viewOnly);
                m_text.Add(PermissionType.RelayViewOnly, viewOnly);
            }

        }


    }
}

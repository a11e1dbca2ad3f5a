/*
 * Holds app-wide constants and static values: the OEM name, translated warnings shown before
 * removing devices, and whether the code runs as the config manager or as a library.
 * bExpertModeHash stays null until Init parses the hex ExpertModeHash into bytes.
 */
using Garnerex.DormeTra.ConfigManager.Shared;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager {
    public class CommonDefs {
        public const bool ReleaseBuild = true;
        public const string ExpertModeHash = "784E9906B09C7B846A3D7AE252926D3AEEDB00D7F00185B2F7E94A5DC47DBF258718857E6F25CB735891D929D1835FA8";

        public static string OemName = Design.ToolStrip.IxdalinToolStripColorTable.OemName;

        /// <summary>
        /// Translated on each read through tr under the "CommonDefs" context.
        /// </summary>
        public static string DefaultWarningRemoveDevice => tr("Selected items will be deleted.");
        public static string EnhanceWarningRemoveDevice => tr("The allocation to the recorder will be removed and corresponding recordings will be deleted. \n\nDo you want to continue?");

        /// <summary>
        /// False when MainStartup.m_library is set.
        /// </summary>
        public static bool IsConfigManager { get { bool result = true; if (MainStartup.m_library) result = false; return result; } }

        public static byte[] bExpertModeHash = null;
        static string tr(string text) {
            return Translator.Translate("CommonDefs", text);
        }
        public static void Init() {
            bExpertModeHash = Ut.ParseAsciiHexToByteArr(ExpertModeHash);
        }
    }
}

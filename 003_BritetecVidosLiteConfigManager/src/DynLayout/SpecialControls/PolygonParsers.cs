/*
 * Pairs each polygon editor mode with a way to build its parser and with a display label, held in
 * two static lookup tables keyed by the same ten modes. Callers look up a mode in Parsers and
 * invoke the stored function to get a parser, and read its caption from Labels.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class PolygonParsers
    {

        /// <summary>
        /// Translates under the "PolygonEditor" context, so every label here shares one translation
        /// scope.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("PolygonEditor", text);
        }

        public PolygonParsers() { }

        /// <summary>
        /// Each value is a factory, so every invocation yields a new parser rather than a shared
        /// instance; VcaMask and VcaMaskP differ only by the flag passed to VcaMaskParser.
        /// </summary>
        public static Dictionary<PolygonEditor.Mode, Func<PolygonParser>> Parsers = new Dictionary<PolygonEditor.Mode, Func<PolygonParser>>
        {
            { PolygonEditor.Mode.EncoderRegion, () => new EncoderRegionParser() },
            { PolygonEditor.Mode.ExposurePriority, () => new ExposurePriorityParser() },
            { PolygonEditor.Mode.PrivacyMask, () => new PrivacyMaskParser() },
            { PolygonEditor.Mode.ReferenceImageMask, () => new ReferenceImageMask() },
            { PolygonEditor.Mode.VcaMask, () => new VcaMaskParser(false) },
            { PolygonEditor.Mode.VcaMaskP, () => new VcaMaskParser(true) },
            { PolygonEditor.Mode.VirtualMask, () => new VirtualMasksParser() },
            { PolygonEditor.Mode.ExposureArea, () => new CmPrePositionSettings.ExposureAreaParser() },
            { PolygonEditor.Mode.FireMask, () => new FireMaskParser() },
            { PolygonEditor.Mode.AutoContrast, () => new AutoContrastParser() }
        };

        /// <summary>
        /// These strings are translated once, during static initialization; VcaMask and VcaMaskP
        /// share the same caption.
        /// </summary>
        public static Dictionary<PolygonEditor.Mode, string> Labels = new Dictionary<PolygonEditor.Mode, string>
        {
            { PolygonEditor.Mode.EncoderRegion, tr("Encoder region") },
            { PolygonEditor.Mode.ExposurePriority,  tr("Exposure priority region") },
            { PolygonEditor.Mode.PrivacyMask,  tr("Privacy mask") },
            { PolygonEditor.Mode.ReferenceImageMask,  tr("Reference image mask") },
            { PolygonEditor.Mode.VcaMask,  tr("VCA mask") },
            { PolygonEditor.Mode.VcaMaskP,  tr("VCA mask") },
            { PolygonEditor.Mode.VirtualMask, tr("Virtual Mask")},
            { PolygonEditor.Mode.ExposureArea, tr("Exposure area")},
            { PolygonEditor.Mode.FireMask, tr("Fire mask") },
            { PolygonEditor.Mode.AutoContrast, tr("Auto contrast") }
        };
    }
}

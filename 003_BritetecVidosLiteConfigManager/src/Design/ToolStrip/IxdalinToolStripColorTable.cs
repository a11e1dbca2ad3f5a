/*
 * Provides two professional color tables for tool strip renderers, plus some shared static
 * strings. The page group table makes the strip border and content panel transparent and gives
 * hovered and pressed buttons a Gray25 to White gradient with Gray50 borders. Its checked gradient
 * is set to red. The other table gives a half-transparent gray border, a light blue panel gradient
 * and borderless buttons.
 */
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.Design.ToolStrip
{
    /// <summary>
    /// The color table for the page group toolbar
    /// </summary>
    internal class IxdalinPageGroupColorTable : ProfessionalColorTable
    {
        public override Color ToolStripBorder
        {
            get { return Color.Transparent; }
        }

        public override Color ToolStripContentPanelGradientBegin
        {
            get { return Color.Transparent; }
        }

        public override Color ToolStripContentPanelGradientEnd
        {
            get { return Color.Transparent; }
        }

        /// <summary>
        /// Hover and pressed use identical gradients in this table, so the two states look alike.
        /// </summary>
        public override Color ButtonSelectedGradientBegin
        {
            get { return IxdalinColors.IxdalinGray25; }
        }

        public override Color ButtonSelectedGradientEnd
        {
            get { return IxdalinColors.IxdalinWhite; }
        }

        public override Color ButtonPressedGradientBegin
        {
            get { return IxdalinColors.IxdalinGray25; }
        }

        public override Color ButtonPressedGradientEnd
        {
            get { return IxdalinColors.IxdalinWhite; }
        }

        public override Color ButtonPressedBorder
        {
            get { return IxdalinColors.IxdalinGray50; }
        }

        public override Color ButtonSelectedBorder
        {
            get { return IxdalinColors.IxdalinGray50; }
        }

        public override Color ButtonCheckedGradientBegin
        {
            get { return Color.Red; }
        }

        public override Color ButtonCheckedGradientEnd
        {
            get { return Color.Red; }
        }
    }

    public class IxdalinToolStripColorTable : ProfessionalColorTable
    {
        /// <summary>
        /// Built once when the class is first initialized, by running each phrase through
        /// Translator with the InfoDialog context, and the field is not recomputed afterwards.
        /// </summary>
        public static string CopyrightStatement = Translate("Copyright") + " © 2005-2026 MivoTra B.V.\n" +
            Translate("All rights reserved.") + "\n\n" +
            "http://www.mivotra.com";
        public static string OemName = string.Empty; // Original Equipment Manufacturer
        public static string OemCompanyName = "MivoTra";
        public static string OemCompanyNameFull = Translate("MivoTra B.V.");
        public static string OemHomeDir = "\\Ixdalin\\VIDOS";

        /// <summary>
        /// Called by the static field initializers above, so it runs during type initialization,
        /// and an exception thrown by Translator there would surface as a
        /// TypeInitializationException.
        /// </summary>
        private static string Translate(string text)
        {
            return Translator.Translate("InfoDialog", text);
        }

        public override Color ToolStripBorder
        {
            get
            {
                // Gray25 at alpha 128, about half opacity, rebuilt on every read.
                Color transparentBlue = Color.FromArgb(128,
                    IxdalinColors.IxdalinGray25.R,
                    IxdalinColors.IxdalinGray25.G,
                    IxdalinColors.IxdalinGray25.B);
                return transparentBlue;
            }
        }

        public override Color ToolStripContentPanelGradientBegin
        {
            get { return IxdalinColors.IxdalinBlue50; }
        }

        public override Color ToolStripContentPanelGradientEnd
        {
            get { return IxdalinColors.IxdalinBlue100; }
        }

        /// <summary>
        /// Hover runs Gray50 to Gray25 and pressed runs the reverse, and with the transparent
        /// borders below, button states show through fill alone.
        /// </summary>
        public override Color ButtonSelectedGradientBegin
        {
            get { return IxdalinColors.IxdalinGray50; }
        }

        public override Color ButtonSelectedGradientEnd
        {
            get { return IxdalinColors.IxdalinGray25; }
        }

        public override Color ButtonPressedGradientBegin
        {
            get { return IxdalinColors.IxdalinGray25; }
        }

        public override Color ButtonPressedGradientEnd
        {
            get { return IxdalinColors.IxdalinGray50; }
        }

        public override Color ButtonPressedBorder
        {
            get { return Color.Transparent; }
        }

        public override Color ButtonSelectedBorder
        {
            get { return Color.Transparent; }
        }

        /// <summary>
        /// Checked buttons here fade from Gray25 to White, the same pair the page group table uses
        /// for hover and press.
        /// </summary>
        public override Color ButtonCheckedGradientBegin
        {
            get { return IxdalinColors.IxdalinGray25; }
        }

        public override Color ButtonCheckedGradientEnd
        {
            get { return IxdalinColors.IxdalinWhite; }
        }

        /// <summary>
        /// Always returns null, so any caller must handle having no picture.
        /// </summary>
        public static Image VideoBackgroundPicture
        {
            get { return null; }
        }
    }
}

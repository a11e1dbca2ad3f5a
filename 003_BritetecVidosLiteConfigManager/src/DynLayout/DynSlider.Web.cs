/*
 * Web slider: behaves exactly like the web spin box, adding only public access to its mapper's
 * value map and its own factory.
 */
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using static Britetec.VidosLite.ConfigManager.DynLayout.DynLayoutDefs;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Settings;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebDynSlider : WebDynSpinBox
    {
        public ValueMap ValueMap => m_mapper.ValueMap;

        protected WebDynSlider()
        {
        }

        /// <summary>
        /// Hides the base factory so slider registrations create this type.
        /// </summary>
        public static new IDynControl CreateDynControl(Attributes a)
        {
            return new WebDynSlider();
        }
    }
}

/*
 * Keeps a static record, for each HighlightMode, of which groups, pages and controls are
 * highlighted, along with a colour for each mode. Set replaces one mode's three id arrays and asks
 * any UI pieces it is given to redraw. GetHighlightColor finds the ConfigXmlPage behind a tab page
 * and returns the colour of the first mode whose page list contains that page's AbsoluteCID. Both
 * modes start with empty lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Design;
using System.Windows.Forms;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    class Highlight
    {
        /// <summary>
        /// GetHighlightColor indexes this with the keys of HighlightedPages, so each mode listed
        /// there needs a colour here.
        /// </summary>
        public static Dictionary<HighlightMode, Color> HighlightColor = new Dictionary<HighlightMode, Color>() 
        {
            {HighlightMode.ConfigDifferences, Color.Wheat },
            {HighlightMode.Translations, IxdalinColors2.IxdalinLightGreen}
        };
        /// <summary>
        /// These arrays are replaced as a whole by Set and start empty, so nothing is highlighted
        /// initially.
        /// </summary>
        public static Dictionary<HighlightMode, string[]> HighlightedGroups =new Dictionary<HighlightMode, string[]>() 
        {
            {HighlightMode.ConfigDifferences, new string[0] },
            {HighlightMode.Translations, new string[0] }
        };
        public static Dictionary<HighlightMode, string[]> HighlightedControls =new Dictionary<HighlightMode, string[]>() 
        {
            {HighlightMode.ConfigDifferences, new string[0] },
            {HighlightMode.Translations, new string[0] }
        };
        public static Dictionary<HighlightMode, string[]> HighlightedPages =new Dictionary<HighlightMode, string[]>() 
        {
            {HighlightMode.ConfigDifferences, new string[0] },
            {HighlightMode.Translations, new string[0] }
        };
        
        /// <summary>
        /// Stores the given arrays for one mode, then triggers each redraw target that is not null;
        /// the other mode's lists are left untouched.
        /// </summary>
        public static void Set(HighlightMode mode, string[] groups, string[] pages, string[] cids, DynToolStrip toolStrip, 
            Control tabControl,  FormsDynTabPage page)
        {
            HighlightedGroups[mode] = groups;
            HighlightedPages[mode] = pages;
            HighlightedControls[mode] = cids;
            // The tool strip, tab control and page each redraw independently, so a caller passes
            // only the ones on screen.
            if (toolStrip != null)
                toolStrip.TriggerHighlight();
            if (tabControl != null)
                tabControl.Invalidate();
            if (page != null)
                page.Highlight();
        }

        public static Color GetHighlightColor(TabPage tabpage)
        {
            if (tabpage == null)
                return Color.Empty;
            // The tag may hold the page itself or a LogicDynTabPage that wraps it.
            ConfigXmlPage configXmlPage = tabpage.Tag as ConfigXmlPage;
            if (configXmlPage == null)
            {
                LogicDynTabPage dynTabPage = tabpage.Tag as LogicDynTabPage;
                if (dynTabPage != null)
                    configXmlPage = dynTabPage.ConfigXmlPage;
            }
            if (configXmlPage == null)
                return Color.Empty;
            // If a page appears under both modes, the colour comes from whichever pair the
            // dictionary enumerates first.
            foreach (var pair in HighlightedPages)
            {
                if (pair.Value.Contains(configXmlPage.AbsoluteCID))
                    return Highlight.HighlightColor[pair.Key];
            }
            // Color.Empty tells callers the tab page is not highlighted.
            return Color.Empty;
        }
    }
}

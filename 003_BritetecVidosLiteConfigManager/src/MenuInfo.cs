/*
 * Plain data holder describing one menu entry and, through SubMenu, a tree of nested entries.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager
{
    public class MenuInfo
    {
        public string Text;
        public string Icon;
        public bool HotTracking = true;
        /// <summary>
        /// Child entries by key; each is another MenuInfo, so menus can nest.
        /// </summary>
        public Dictionary<string, MenuInfo> SubMenu;
        public Design.IxdalinStyle2018.ListItem.ThemeEnum Theme = Design.IxdalinStyle2018.ListItem.ThemeEnum.Dark;
        public Design.IxdalinStyle2018.ListItem.ExpandDirection ExpandDirection = Design.IxdalinStyle2018.ListItem.ExpandDirection.Right;
        public bool Selectable;
    }

}

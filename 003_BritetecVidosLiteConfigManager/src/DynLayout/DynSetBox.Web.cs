/*
 * Web-side set box: a list-backed control that holds the available value-map items and a selected
 * subset, and the layout wrapper created for web layouts. SetValueMap parses a '|'-separated map
 * into items. SelectedValue or SelectedItemsVM then choose a subset of those items, skipping
 * entries that repeat both display string and value. The wrapper adds handling of an "itemName"
 * attribute to DynSetBoxBase and otherwise behaves like the base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Logging;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Controls.Web;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebSetBoxControl : WebUserControl, ISetBoxControl
    {
        /// <summary>
        /// All entries from the latest non-empty SetValueMap call, in map order.
        /// </summary>
        List<ValueMapItem> m_items = new List<ValueMapItem>();
        /// <summary>
        /// Selected subset; no two entries share both DisplayString and Value.
        /// </summary>
        List<ValueMapItem> m_selectedItems = new List<ValueMapItem>();

        public bool SuppressEmpty
        { set { m_suppressEmpty = value; } }

        public bool MultipleValue { get; set; }

        bool m_suppressEmpty;

        public string SelectedValue
        {
            set
            {
                // A null selection throws. An empty string splits into one empty token, which only
                // matches an item whose Value is empty.
                if (value == null) throw new ArgumentNullException();
                m_selectedItems.Clear();
                var vec = value.Split('|');
                foreach (var s in vec)
                {
                    foreach (var vmi in m_items)
                    {
                        // Each token is compared with every item, so the selection follows token
                        // order, then item order. A repeated token such as "2|2" adds the matching
                        // item only once.
                        if (s == vmi.Value && !(m_selectedItems.Any(item => item.DisplayString == vmi.DisplayString && item.Value == vmi.Value)))
                        {
                            m_selectedItems.Add(vmi);
                        }
                    }
                }
            }
        }

        public List<ValueMapItem> SelectedItemsVM
        {
            get { return m_selectedItems; }
            set
            {
                m_selectedItems.Clear();
                // Null leaves the selection empty.
                if (value == null)
                    return;
                foreach (var i in value)
                {
                    // The first of any duplicate pair is kept and later ones are skipped.
                    if (m_selectedItems.Count > 0 && m_selectedItems.Any(item => item.DisplayString == i.DisplayString && item.Value == i.Value))
                        continue;
                    m_selectedItems.Add(i);
                }
            }
        }

        public List<ValueMapItem> Items
        {
            get { return m_items; }
        }

        public void Clear()
        {
        }

        public bool SendEventSelectedIndexChangedEnabled
        {
            get { return false; }
            set
            {
            }
        }

        public void SetValueMap(string valueMap)
        {
            // An empty map keeps the current items; a non-empty one replaces them all.
            if (valueMap.Length == 0) return;

            m_items.Clear();
            var vec = valueMap.Split("|".ToCharArray());

            foreach (var s in vec)
            {
                var vmi = new ValueMapItem(s);
                // With SuppressEmpty set, entries whose display string is empty are dropped.
                if (!m_suppressEmpty || vmi.DisplayString.Length != 0)
                {
                    m_items.Add(vmi);
                }
            }
        }

        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        public string GetValueMapKeys()
        {
            return "";
        }

        public void Reset()
        {
            // Only the selection is cleared; the items stay.
            m_selectedItems.Clear();
        }
    }

    public class WebDynSetBox : DynSetBoxBase<WebSetBoxControl>
    {
        /// <summary>
        /// Static, so the last "itemName" value set on any instance is shared by all instances.
        /// </summary>
        private static string Item = "item";

        public override void SetAttribute(string key, string val)
        {
            if (key == "itemName")
            {
                // Stored before the base sees the attribute.
                Item = val;
            }

            base.SetAttribute(key, val);
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            // The attributes are not used; configuration arrives later through SetAttribute.
            return new WebDynSetBox();
        }

        protected WebDynSetBox()
        {
        }
    }
}

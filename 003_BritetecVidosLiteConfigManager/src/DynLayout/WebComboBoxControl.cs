/*
 * An in-memory IComboBox for the web layout. Items live in a plain list and the selection is an
 * index guarded by a lock on the instance. BeginUpdate, EndUpdate, SetTooltipMap and the MaxLength
 * setter have empty bodies, and MaxLength always reads 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Controls.Web;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebComboBoxControl : WebUserControl, IComboBox, Controls.Forms.Interfaces.IControl
    {
        List<object> m_items = new List<object>();

        private int m_selectedIndex;

        public int SelectedIndex
        {
            get
            {
                return m_selectedIndex;
            }
            // Any index other than -1 reads m_items[value], so it must lie within the list. -1
            // clears the selection.
            set
            {
                lock (this)
                {
                    m_selectedIndex = value;
                    if (m_selectedIndex != -1)
                        SelectedItem = m_items[value];
                }
            }
        }

        public object SelectedItem
        {
            get
            {
                lock (this)
                {
                    if (m_selectedIndex != -1 && m_items.Count > m_selectedIndex)
                        return m_items[m_selectedIndex];
                    else
                        return null;
                }
            }
            set
            {
                lock (this)
                {
                    // Setting an item that is not in the list leaves the selection unchanged.
                    if (m_items.Contains(value))
                    {
                        int index = m_items.IndexOf(value);
                        if (index != -1)
                            m_selectedIndex = index;
                    }
                }
            }
        }

        public IList Items
        {
            get { return m_items; }
        }

        /// <summary>
        /// Always reports false, and assignments are ignored.
        /// </summary>
        public bool SendEventSelectedIndexChangedEnabled { get { return false; } set { } }

        public int FindStringExact(string s)
        {
            // Compares item values, not display text, and every entry must be a ValueMapItem.
            // Returns -1 when nothing matches.
            for (int a = 0; a < Items.Count; a++)
                if ((Items[a] as ValueMapItem).Value == s)
                    return a;
            return -1;
        }

        private bool m_readOnly = false;

        public int MaxLength
        {
            get
            {
                return 0;
            }
            set
            {
                
            }
        }

        public bool ReadOnly
        {
            get
            {
                return m_readOnly;
            }
            set
            {
                m_readOnly = value;
            }
        }
        
        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        public void SetTooltipMap(ValueMap map)
        {
        }
    }
}

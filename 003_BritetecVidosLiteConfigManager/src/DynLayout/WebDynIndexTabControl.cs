/*
 * A web-side tab control that satisfies the tab interface without drawing anything: it keeps only
 * the selected position and the edit flags. Its events discard their handlers, page operations do
 * nothing, and the capability flags all depend on Editable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebDynIndexTabControl : Controls.Web.Control, Controls.Forms.Interfaces.IControl, IIndexTab
    {
        public WebDynIndexTabControl()
        {

        }
        /// <summary>
        /// Subscriptions are discarded, so none of these events ever fires and the base's handlers
        /// stay idle.
        /// </summary>
        public event Action<int, string, string> tabTextChanged
        {
            add { }
            remove { }
        }
        public event Action<int, CancelEventArgs> tabDeleteButtonPressed
        {
            add { }
            remove { }
        }
        public event Action<int, CancelEventArgs> Selecting
        {
            add { }
            remove { }
        }
        public event Action<int> Selected
        {
            add { }
            remove { }
        }
        public event Action<int> Deselecting
        {
            add { }
            remove { }
        }

        /// <summary>
        /// -1 means nothing is selected; SetTabPage stores any value unchecked.
        /// </summary>
        private int m_selectedIndex = -1;
        private bool m_editable = true;
        private bool m_canAddTab = false;
        private bool m_canRemoveTab = false;
        private bool m_tabNamesEditable = false;
        public void SetTabPage(int index)
        {
            m_selectedIndex = index;
        }

        public int GetSelectedTabPageIndex()
        {
            return m_selectedIndex;
        }

        /// <summary>
        /// Always reports position 0, which DeleteTabPage then passes to SetIdIndex.
        /// </summary>
        public int RemoveTabPages(IEnumerable<int> indexes = null)
        {
            return 0;
        }

        public void AddTabPage(int index, string key, string displayValue)
        {

        }

        public void EditTabName(int index, string itemKey, string defaultName = null)
        {

        }

        public void AddControl(Control control, int column)
        {

        }

        public void RemoveControl(Control control, int column)
        {

        }

        public bool Editable
        {
            get
            {
                return m_editable;
            }
            set
            {
                m_editable = value;
            }
        }
        public bool TabsRemovable
        {
            get
            {
                // A capability counts only while editable: TabsRemovable set true with Editable
                // false reads false.
                return m_canRemoveTab && m_editable;
            }
            set
            {
                m_canRemoveTab = value;
            }
        }
        public bool TabsAppendable
        {
            get
            {
                return m_canAddTab && m_editable;
            }
            set
            {
                m_canAddTab = value;
            }
        }
        public bool TabNamesEditable
        {
            get
            {
                return m_tabNamesEditable && m_editable;
            }
            set
            {
                m_tabNamesEditable = value;
            }
        }
    }
}

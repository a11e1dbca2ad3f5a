/*
 * Keeps a group's text and a list of its child controls without creating any Windows Forms
 * control. AddControl skips a child already present and RemoveControl ignores one that is absent,
 * so each child appears once, in the order added.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Windows.Forms;

    public class WebDynGroupBoxControl : IGroup, IControlGroup
    {
        string m_text = string.Empty;

        public WebDynGroupBoxControl()
        {
        }

        public string Text
        {
            get => m_text;
            set => m_text = value;
        }

        List<IDynControl> m_childControls = new List<IDynControl>();

        public IEnumerable<IDynControl> ChildControls => m_childControls;

        /// <summary>
        /// Contains scans the whole list, so the duplicate check costs time proportional to the
        /// number of children.
        /// </summary>
        public void AddControl(IDynControl idcElement)
        {
            if (!m_childControls.Contains(idcElement))
            {
                m_childControls.Add(idcElement);
            }
        }

        public void RemoveControl(IDynControl idcElement)
        {
            if (m_childControls.Contains(idcElement))
            {
                m_childControls.Remove(idcElement);
            }
        }
    }
}

using System;
using System.Windows.Forms;

namespace FlatTabControl
{
    /// <summary>
    /// Hooks the window procedure of a native child window. A handler that returns non-zero has
    /// handled the message; otherwise the window's own procedure runs.
    /// </summary>
    public class SubClass : NativeWindow
    {
        public delegate int SubClassWndProcEventHandler(ref Message m);

        public event SubClassWndProcEventHandler SubClassedWndProc;

        private bool m_subClassed;

        public SubClass(IntPtr handle, bool subClass)
        {
            AssignHandle(handle);
            m_subClassed = subClass;
        }

        public bool SubClassed
        {
            get { return m_subClassed; }
            set { m_subClassed = value; }
        }

        protected override void WndProc(ref Message m)
        {
            if (m_subClassed && SubClassedWndProc != null && SubClassedWndProc(ref m) != 0)
                return;
            base.WndProc(ref m);
        }
    }
}

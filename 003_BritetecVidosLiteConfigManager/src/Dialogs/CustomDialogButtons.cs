using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// While alive, message dialogs opened on this thread without their own button texts use the
    /// given texts for the standard buttons (their results stay the standard ones).
    /// </summary>
    public class CustomDialogButtons : IDisposable
    {
        [ThreadStatic]
        private static Dictionary<DialogResult, string> s_current;
        private readonly Dictionary<DialogResult, string> m_previous;

        internal static Dictionary<DialogResult, string> Current => s_current;

        public CustomDialogButtons(IWin32Window owner, Dictionary<DialogResult, string> buttonTexts)
        {
            m_previous = s_current;
            s_current = buttonTexts;
        }

        public void Dispose()
        {
            s_current = m_previous;
        }
    }
}

/*
 * Raises a mouseDown event whenever the application's message loop sees a left-button press,
 * without consuming the message. Subscribing installs the filter with the application;
 * unsubscribing or disposing removes it.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager
{
    public class MessageFilter : IMessageFilter, IDisposable
    {
        private const int WM_LBUTTONDOWN = 0x201;

        private event Action mouseDownPriv;
        public event Action mouseDown
        {
            // Keeps at most one handler: adding the sole existing handler again returns early,
            // otherwise every existing handler is dropped before the new one is attached.
            add
            {
                // remove same All events so double-subscription do not happen
                Delegate[] listeners = null;
                if (mouseDownPriv != null)
                    listeners = mouseDownPriv.GetInvocationList();

                if (listeners?.Count() > 0)
                {
                    if ((listeners.Count() == 1) && listeners[0] == (Delegate)value)
                        return;

                    foreach (var itemToDelete in listeners.Cast<Action>())
                        mouseDownPriv -= itemToDelete;
                }

                mouseDownPriv += value;

                // install the message filter
                Application.RemoveMessageFilter(this);
                Application.AddMessageFilter(this);
            }
            remove
            {
                if(mouseDownPriv != null)
                    mouseDownPriv -= value;

                // remove the message filter
                Application.RemoveMessageFilter(this);
            }

        }

        public MessageFilter()
        {
        }

        public bool PreFilterMessage(ref Message m)
        {
            if ((m.Msg == WM_LBUTTONDOWN) && mouseDownPriv != null)
                mouseDownPriv();
            
            // Returning false lets the click continue on to its target control.
            return false;
        }

        public void Dispose()
        {
            Application.RemoveMessageFilter(this);
        }
    }
}

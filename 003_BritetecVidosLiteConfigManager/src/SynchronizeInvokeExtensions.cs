using System;
using System.ComponentModel;

namespace Britetec.VidosLite.ConfigManager
{
    public static class SynchronizeInvokeExtensions
    {
        /// <summary>
        /// Runs a delegate without arguments on the thread of the synchronizing object, as
        /// Control.BeginInvoke(Delegate) does.
        /// </summary>
        public static IAsyncResult BeginInvoke(this ISynchronizeInvoke sync, Delegate method)
        {
            return sync.BeginInvoke(method, null);
        }
    }
}

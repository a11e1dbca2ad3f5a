using System;
using System.ComponentModel;
using System.Linq;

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

        /// <summary>
        /// Runs a delegate on the thread of the synchronizing object with its arguments given one by one.
        /// </summary>
        public static IAsyncResult BeginInvoke(this ISynchronizeInvoke sync, Delegate method, object arg, params object[] args)
        {
            return sync.BeginInvoke(method, new[] { arg }.Concat(args).ToArray());
        }
    }
}

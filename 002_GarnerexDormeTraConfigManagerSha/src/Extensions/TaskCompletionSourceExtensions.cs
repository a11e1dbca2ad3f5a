/*
 * Faults a TaskCompletionSource with an exception whose message is errorDescription formatted with
 * args, and does nothing if the task has already completed.
 */
using System;
using System.Threading.Tasks;

namespace Garnerex.DormeTra.ConfigManager.Shared.Extensions
{
    public static class TaskCompletionSourceExtensions
    {
        public static void RaiseException<T>(this TaskCompletionSource<T> taskCompletionSource, string errorDescription, params object[] args)
        {
            if (taskCompletionSource == null)
            {
                throw new ArgumentNullException(nameof(taskCompletionSource));
            }

            // A task that completes between this check and the call is handled by TrySetException,
            // which returns false rather than throwing.
            if (taskCompletionSource.Task.IsCompleted)
            {
                return;
            }

            var exception = new Exception(string.Format(errorDescription, args));

            try
            {
                taskCompletionSource.TrySetException(exception);
            }
            catch
            {
                // ignored
            }
        }
    }
}

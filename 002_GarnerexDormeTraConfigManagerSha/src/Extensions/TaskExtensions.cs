/*
 * Waits on a task for at most the given seconds. If the delay finishes first it throws
 * TimeoutException and leaves the task running. Otherwise it cancels the token source, including
 * one supplied by the caller, and awaits the task to pass on its result or exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Garnerex.DormeTra.ConfigManager.Shared.Extensions
{
    public static class TaskExtensions
    {
        public static async Task<T> TimeoutAfter<T>(this Task<T> task,
            uint seconds, CancellationTokenSource cancellationTokenSource = null)
        {
            var timeSpan = TimeSpan.FromSeconds(seconds);
            var cts = cancellationTokenSource ?? new CancellationTokenSource();
            var delay = Task.Delay(timeSpan, cts.Token);
            if (await Task.WhenAny(task, delay) == delay)
            {
                throw new TimeoutException("The operation timed out.");
            }

            cts.Cancel();
            return await task;
        }
    }
}

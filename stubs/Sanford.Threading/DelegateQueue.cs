// Stand-in for Sanford.Threading.DelegateQueue: a worker thread that runs queued delegates one after another (ISynchronizeInvoke).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Sanford.Threading
{
    public class DelegateQueue : ISynchronizeInvoke, IDisposable
    {
        /// <summary>
        /// The stub keeps this value on each result but never acts on it: it has no InvokeCompleted
        /// or PostCompleted events, unlike Sanford's DelegateQueue, which raises them when a queued
        /// delegate completes.
        /// </summary>
        public enum NotificationType
        {
            None,
            BeginInvokeCompleted,
            PostCompleted
        }

        public class DelegateQueueAsyncResult : IAsyncResult
        {
            private readonly ManualResetEvent m_done = new ManualResetEvent(false);
            private readonly Delegate m_method;
            private readonly object[] m_args;

            public DelegateQueueAsyncResult(object owner, Delegate method, object[] args, bool synchronously, NotificationType notificationType)
            {
                Owner = owner;
                m_method = method;
                m_args = args;
                CompletedSynchronously = synchronously;
                NotificationType = notificationType;
            }

            public object Owner { get; }
            public NotificationType NotificationType { get; }
            public object ReturnValue { get; private set; }
            public Exception Error { get; private set; }
            public bool IsCompleted { get; private set; }
            public bool CompletedSynchronously { get; }
            public object AsyncState => null;
            public WaitHandle AsyncWaitHandle => m_done;

            /// <summary>Runs the delegate, keeps its result or error and signals the waiters.</summary>
            public void Invoke()
            {
                try
                {
                    ReturnValue = m_method.DynamicInvoke(m_args);
                }
                catch (System.Reflection.TargetInvocationException ex)
                {
                    Error = ex.InnerException ?? ex;
                }
                catch (Exception ex)
                {
                    Error = ex;
                }
                finally
                {
                    IsCompleted = true;
                    m_done.Set();
                }
            }
        }

        private readonly Queue<DelegateQueueAsyncResult> m_queue = new Queue<DelegateQueueAsyncResult>();
        private readonly Thread m_thread;
        private bool m_disposed;

        public DelegateQueue() : this(typeof(DelegateQueue).Name)
        {
        }

        public DelegateQueue(string name)
        {
            m_thread = new Thread(Run) { IsBackground = true, Name = name };
            m_thread.Start();
        }

        public bool InvokeRequired => Thread.CurrentThread != m_thread;

        public IAsyncResult BeginInvoke(Delegate method, params object[] args)
        {
            var result = new DelegateQueueAsyncResult(this, method, args, false, NotificationType.BeginInvokeCompleted);
            Enqueue(result);
            return result;
        }

        public object EndInvoke(IAsyncResult result)
        {
            var r = result as DelegateQueueAsyncResult;
            if (r == null || r.Owner != this)
                throw new ArgumentException("The result was not made by this queue.", nameof(result));
            r.AsyncWaitHandle.WaitOne();
            if (r.Error != null)
                throw r.Error;
            return r.ReturnValue;
        }

        public object Invoke(Delegate method, params object[] args)
        {
            if (!InvokeRequired)
                return method.DynamicInvoke(args);
            return EndInvoke(BeginInvoke(method, args));
        }

        /// <summary>Stops the worker thread once the delegates queued so far have run.</summary>
        public void Exit()
        {
            Dispose();
        }

        public void Dispose()
        {
            lock (m_queue)
            {
                m_disposed = true;
                Monitor.Pulse(m_queue);
            }
        }

        private void Enqueue(DelegateQueueAsyncResult result)
        {
            lock (m_queue)
            {
                if (m_disposed)
                    throw new ObjectDisposedException(m_thread.Name);
                m_queue.Enqueue(result);
                Monitor.Pulse(m_queue);
            }
        }

        private void Run()
        {
            while (true)
            {
                DelegateQueueAsyncResult next;
                lock (m_queue)
                {
                    while (m_queue.Count == 0 && !m_disposed)
                        Monitor.Wait(m_queue);
                    if (m_queue.Count == 0)
                        return;
                    next = m_queue.Dequeue();
                }
                next.Invoke();
            }
        }
    }
}

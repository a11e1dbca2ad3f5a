using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Singleton class that handles a single task factory, which limits the number of concurrently active tasks (MaxDegreeOfParallelism = 200).
    /// </summary>
    public class TaskFactory
    {
        private TaskFactory()
        {
            // Swaps the scheduler inside this class's own task factory via a private field, so only
            // tasks started through Factory get this scheduler; the other factory classes each
            // keep their own factory and limit.
            m_taskFactory.GetType().InvokeMember(
              "m_defaultScheduler",
              BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetField,
              null,
              m_taskFactory,
              new Object[] { new LimitedConcurrencyLevelTaskScheduler(200) });
        }

        /// <summary>
        /// Gets the instance pointer of this singleton object
        /// </summary>
        public static TaskFactory Instance
        {
            // Lazy creation without a lock; two threads calling first at once can each construct
            // an instance.
            get { return s_instance ?? (s_instance = new TaskFactory()); }
        }

        /// <summary>
        /// Gets the internal task factory
        /// </summary>
        public System.Threading.Tasks.TaskFactory Factory
        {
            get { return m_taskFactory; }
        }

        private static TaskFactory s_instance;

        // the factory used to enqueue new background tasks
        private System.Threading.Tasks.TaskFactory m_taskFactory = new System.Threading.Tasks.TaskFactory();
    }

    /// <summary>
    /// Singleton class that handles a single task factory, which limits the number of concurrently active tasks (MaxDegreeOfParallelism = 50).
    /// </summary>
    public class ConfigViewTaskFactory
    {
        private ConfigViewTaskFactory()
        {
            // Writes the same private field of this class's own task factory with a cap of 50.
            m_taskFactory.GetType().InvokeMember(
              "m_defaultScheduler",
              BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetField,
              null,
              m_taskFactory,
              new Object[] { new LimitedConcurrencyLevelTaskScheduler(50) });
        }

        /// <summary>
        /// Gets the instance pointer of this singleton object
        /// </summary>
        public static ConfigViewTaskFactory Instance
        {
            get { return s_instance ?? (s_instance = new ConfigViewTaskFactory()); }
        }

        /// <summary>
        /// Gets the internal task factory
        /// </summary>
        public System.Threading.Tasks.TaskFactory Factory
        {
            get { return m_taskFactory; }
        }

        private static ConfigViewTaskFactory s_instance;

        // the factory used to enqueue new background tasks
        private System.Threading.Tasks.TaskFactory m_taskFactory = new System.Threading.Tasks.TaskFactory();
    }

    /// <summary>
    /// Singleton class that handles a single task factory, which limits the number of concurrently active tasks (MaxDegreeOfParallelism = 50).
    /// </summary>
    public class ESeriesTaskFactory
    {
        private ESeriesTaskFactory()
        {
            // Same field write as above on this class's own factory with a cap of 50.
            m_taskFactory.GetType().InvokeMember(
              "m_defaultScheduler",
              BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetField,
              null,
              m_taskFactory,
              new Object[] { new LimitedConcurrencyLevelTaskScheduler(50) });
        }

        /// <summary>
        /// Gets the instance pointer of this singleton object
        /// </summary>
        public static ESeriesTaskFactory Instance
        {
            get { return s_instance ?? (s_instance = new ESeriesTaskFactory()); }
        }

        /// <summary>
        /// Gets the internal task factory
        /// </summary>
        public System.Threading.Tasks.TaskFactory Factory
        {
            get { return m_taskFactory; }
        }

        private static ESeriesTaskFactory s_instance;

        // the factory used to enqueue new background tasks
        private System.Threading.Tasks.TaskFactory m_taskFactory = new System.Threading.Tasks.TaskFactory();
    }

    /// <summary>
    /// Singleton class that handles a single task factory, which limits the number of concurrently active tasks (MaxDegreeOfParallelism = processor count).
    /// </summary>
    public class DBTaskFactory
    {
        private DBTaskFactory()
        {
            // Cap follows the processor count of the machine.
            m_taskFactory.GetType().InvokeMember(
              "m_defaultScheduler",
              BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetField,
              null,
              m_taskFactory,
              new Object[] { new LimitedConcurrencyLevelTaskScheduler(Environment.ProcessorCount) });
        }

        /// <summary>
        /// Gets the instance pointer of this singleton object
        /// </summary>
        public static DBTaskFactory Instance
        {
            get { return s_instance ?? (s_instance = new DBTaskFactory()); }
        }

        /// <summary>
        /// Gets the internal task factory
        /// </summary>
        public System.Threading.Tasks.TaskFactory Factory
        {
            get { return m_taskFactory; }
        }

        private static DBTaskFactory s_instance;

        // the factory used to enqueue new background tasks
        private System.Threading.Tasks.TaskFactory m_taskFactory = new System.Threading.Tasks.TaskFactory();
    }

    /// <summary>
    /// Singleton class that handles a single task factory, which limits the number of concurrently active tasks (MaxDegreeOfParallelism = processor count).
    /// </summary>
    public class ConfigXMLTaskFactory
    {
        private ConfigXMLTaskFactory()
        {
            // Cap follows the processor count of the machine.
            m_taskFactory.GetType().InvokeMember(
              "m_defaultScheduler",
              BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetField,
              null,
              m_taskFactory,
              new Object[] { new LimitedConcurrencyLevelTaskScheduler(Environment.ProcessorCount) });
        }

        /// <summary>
        /// Gets the instance pointer of this singleton object
        /// </summary>
        public static ConfigXMLTaskFactory Instance
        {
            get { return s_instance ?? (s_instance = new ConfigXMLTaskFactory()); }
        }

        /// <summary>
        /// Gets the internal task factory
        /// </summary>
        public System.Threading.Tasks.TaskFactory Factory
        {
            get { return m_taskFactory; }
        }

        private static ConfigXMLTaskFactory s_instance;

        // the factory used to enqueue new background tasks
        private System.Threading.Tasks.TaskFactory m_taskFactory = new System.Threading.Tasks.TaskFactory();
    }

    /// <summary>
    /// Singleton class that handles a single task factory, which can be reused for all actions that shouldn't allow more than one active task (MaxDegreeOfParallelism = 1).
    /// </summary>
    public class DeviceManagerTaskFactory
    {
        private DeviceManagerTaskFactory()
        {
            // A cap of 1 runs queued tasks one at a time in queue order.
            m_taskFactory.GetType().InvokeMember(
              "m_defaultScheduler",
              BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetField,
              null,
              m_taskFactory,
              new Object[] { new LimitedConcurrencyLevelTaskScheduler(1) });
        }

        /// <summary>
        /// Gets the instance pointer of this singleton object
        /// </summary>
        public static DeviceManagerTaskFactory Instance
        {
            get { return s_instance ?? (s_instance = new DeviceManagerTaskFactory()); }
        }

        /// <summary>
        /// Gets the internal task factory
        /// </summary>
        public System.Threading.Tasks.TaskFactory Factory
        {
            get { return m_taskFactory; }
        }

        private static DeviceManagerTaskFactory s_instance;

        // the factory used to enqueue new background tasks
        private System.Threading.Tasks.TaskFactory m_taskFactory = new System.Threading.Tasks.TaskFactory();
    }

    /// <summary>
    /// Provides a task scheduler that ensures a maximum concurrency level while
    /// running on top of the thread pool.
    /// </summary>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        /// <summary>Whether the current thread is processing work items.</summary>
        [ThreadStatic]
        private static bool _currentThreadIsProcessingItems;
        /// <summary>The maximum concurrency level allowed by this scheduler.</summary>
        private readonly int _maxDegreeOfParallelism;

        /// <summary>The number of delegates currently queued or running.</summary>
        private int _delegatesQueuedOrRunning = 0;

        /// <summary>Gets the maximum concurrency level supported by this scheduler.</summary>
        public sealed override int MaximumConcurrencyLevel
        {
            get { return _maxDegreeOfParallelism; }
        }

        /// <summary>Gets the tasks currently scheduled to this scheduler.</summary>
        /// <remarks>This will only be accurate when the debugger is attached.</remarks>
        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            // TryEnter instead of lock so a debugger query never blocks on a held queue; if busy,
            // NotSupportedException tells the debugger the list is unavailable.
            bool lockTaken = false;
            try
            {
                Monitor.TryEnter(_tasks, ref lockTaken);
                if (lockTaken) return _tasks;
                else throw new NotSupportedException();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(_tasks);
            }
        }

        /// <summary>Initializes an instance of the LimitedConcurrencyLevelTaskScheduler class with the
        /// specified degree of parallelism.</summary>
        /// <param name="maxDegreeOfParallelism">The maximum degree of parallelism provided by this scheduler.</param>
        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            // validate arguments
            if (maxDegreeOfParallelism < 1) throw new ArgumentOutOfRangeException("maxDegreeOfParallelism");
            // Values below 1 are rejected since no work could ever run.
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        // Queues a task to the scheduler.
        protected sealed override void QueueTask(Task task)
        {
            // add the task to our internal queue and queue a thread pool task.
            // This method is only invoked after it's determined that a new worker is needed.
            lock (_tasks)
            {
                _tasks.AddLast(task);
                // A new pool worker is started only while below the cap; otherwise the task waits
                // for a running worker to drain it.
                if (_delegatesQueuedOrRunning < _maxDegreeOfParallelism)
                {
                    ++_delegatesQueuedOrRunning;
                    NotifyThreadPoolOfPendingWork();
                }
            }
        }

        /// <summary>Notifies the pool that there's work to be executed for this scheduler.</summary>
        private void NotifyThreadPoolOfPendingWork()
        {
            // Each worker drains the shared queue until it is empty, so one pool item may run many
            // tasks.
            ThreadPool.UnsafeQueueUserWorkItem(_ =>
            {
                // note that the current thread is now processing work items.
                // this is necessary to enable inlining of tasks into this thread.
                _currentThreadIsProcessingItems = true;
                try
                {
                    // process all available items in the queue.
                    while (true)
                    {
                        Task item;
                        lock (_tasks)
                        {
                            // when there are no more items to be processed,
                            // note that we're done processing, and get out.
                            if (_tasks.Count == 0)
                            {
                                // Decremented under the same lock that QueueTask checks, so a task
                                // queued now either sees a free slot or is picked up by a
                                // still-running worker.
                                --_delegatesQueuedOrRunning;
                                break;
                            }

                            // get the next item from the queue
                            item = _tasks.First.Value;
                            _tasks.RemoveFirst();
                        }

                        // execute the task we pulled out of the queue
                        base.TryExecuteTask(item);
                    }
                }
                // We're done processing items on the current thread
                finally { _currentThreadIsProcessingItems = false; }
            }, null);
        }

        /// <summary>Tries to run the specified task synchronously on the current thread.</summary>
        /// <param name="task">The task to execute.</param>
        /// <param name="taskWasPreviouslyQueued">Whether the task was previously queued to the scheduler.</param>
        /// <returns>true if the task could be executed; otherwise, false.</returns>
        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // If this thread isn't already processing a task, we don't support inlining
            if (!_currentThreadIsProcessingItems) return false;

            // If the task was previously queued, remove it from the queue
            if (taskWasPreviouslyQueued)
                // Try to run the task.
                return TryDequeue(task) && base.TryExecuteTask(task);
            else
                return base.TryExecuteTask(task);
        }

        /// <summary>Attempts to remove a previously scheduled task from the scheduler.</summary>
        /// <param name="task">The task to be removed.</param>
        /// <returns>Whether the task could be found and removed.</returns>
        protected sealed override bool TryDequeue(Task task)
        {
            // Removal under the lock keeps a task from being both inlined and run by a worker.
            lock (_tasks) return _tasks.Remove(task);
        }

        /// <summary>
        /// The list of tasks to be executed
        /// </summary>
        private readonly LinkedList<Task> _tasks = new LinkedList<Task>();
    }
}

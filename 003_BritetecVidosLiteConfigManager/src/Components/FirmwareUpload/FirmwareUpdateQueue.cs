/*
 * Runs firmware updates through a single background loop that admits at most a configured number
 * of uploads at once. Add initialises items and queues those in the Queued state. Start dequeues
 * one item per second at most, each time a semaphore slot is free. OnUpdateStateChanged returns a
 * slot when an item first reaches a finished state. Abort and Shutdown cancel through two separate
 * token sources: one for the uploads and one for the loop itself.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Components.FirmwareUpload
{
    /// <summary>
    /// Only GetInstance can create an instance, because the constructor is private. The constructor
    /// immediately starts the coordinator loop.
    /// </summary>
    internal class FirmwareUpdateQueue : IFirmwareUpdateQueue
    {
        /// <summary>
        /// Holds items that are waiting for a slot. Start is the only code that removes items from
        /// it.
        /// </summary>
        private ConcurrentQueue<IFirmwareUpdate> m_queue = new ConcurrentQueue<IFirmwareUpdate>();
        /// <summary>
        /// Holds items that Start has dequeued and started. It is guarded by locking on the list
        /// itself, and items are removed when they reach a finished state.
        /// </summary>
        private List<IFirmwareUpdate> m_activeUploads = new List<IFirmwareUpdate>();

        /// <summary>
        /// Cancelation token for aborting the upload process
        /// </summary>
        CancellationTokenSource m_abort = new CancellationTokenSource();
        /// <summary>
        /// Shutdown the upload process
        /// </summary>
        CancellationTokenSource m_shutdown = new CancellationTokenSource();

        /// <summary>
        /// paralell uploads
        /// </summary>
        private SemaphoreSlim m_uploadSemaphore;

        /// <summary>
        /// After the first call sets this field, it is never replaced, so the shutdown flag only
        /// matters on the very first GetInstance call.
        /// </summary>
        private static IFirmwareUpdateQueue s_instance;
        private static IFirmwareUpdateQueue Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new FirmwareUpdateQueue();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// If the first call passes shutdown=true, the no-op FirmwareUpdateQueueShutdown is stored
        /// instead, and no loop or semaphore is ever created.
        /// </summary>
        public static IFirmwareUpdateQueue GetInstance(Boolean shutdown)
        {
            if (shutdown && s_instance == null)
            {
                s_instance = new FirmwareUpdateQueueShutdown();
            }

            return Instance;
        }

        private FirmwareUpdateQueue()
        {          
            // Sets how many uploads may run in parallel, defaulting to 10. TryReleaseSemaphore
            // reads the same key again to get its upper bound.
            int maxConcurrentUploads = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/FirmwareUpload/Tasks", 10);
            m_uploadSemaphore = new SemaphoreSlim(maxConcurrentUploads, maxConcurrentUploads);
           

            // process the queue in a background task
            Task.Run(async () => await Start(), m_shutdown.Token)
                .ContinueWith((t) => { 
                    // This continuation uses FromCurrentSynchronizationContext, so the constructor
                    // must run on a thread that has a synchronization context.
                    if (t.IsFaulted) {
                        Logger.LogError("Upload coordinator failed: " + t.Exception?.GetBaseException().Message);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Takes a snapshot: active uploads first, then queued ones. Distinct drops an item that
        /// appears in both lists at the moment of copying.
        /// </summary>
        public IEnumerable<IFirmwareUpdate> GetUpdates()
        {
            List<IFirmwareUpdate> updates = new List<IFirmwareUpdate>();
            lock (m_activeUploads)
            {
                updates.AddRange(m_activeUploads);
            }
            m_queue.ToArray().ToList().ForEach(u => {
                updates.Add(u);
            });

            return updates.Distinct();
        }

        /// <summary>
        /// Cancels all running background tasks
        /// </summary>
        public void Abort()
        {
            // The source is captured locally so that the instance being cancelled and disposed is
            // the same one, even though the field is reassigned right after.
            var abort = m_abort;            // thread safety
            abort.Cancel();                 // cancel all running tasks
            abort.Dispose();                // and clean up
            // A fresh source means items added after this Abort get a token that is not yet
            // cancelled. Items that were already queued keep the cancelled token.
            m_abort = new CancellationTokenSource();

            List<IFirmwareUpdate> updates = new List<IFirmwareUpdate>();
            lock(m_activeUploads)
            {
                updates.AddRange(m_activeUploads);
            }
            m_queue.ToArray().ToList().ForEach(u => {
                updates.Add(u);
            });
            // Abort is called on a copy outside the lock. This means any stateChanged callbacks
            // that lock m_activeUploads can run without deadlocking on this thread.
            updates.ForEach(u => { u.Abort(); });
        }

        public void Shutdown()
        {
            // Ends the Start loop through its WaitAsync and Delay calls. Running uploads are not
            // cancelled here; only Abort does that.
            m_shutdown.Cancel();            // cancel all running tasks
            m_shutdown.Dispose();           // and clean up
            // Any release after this point is caught as ObjectDisposedException inside
            // TryReleaseSemaphore.
            m_uploadSemaphore.Dispose();
        }        

        /// <summary>
        /// Determines whether there are running firmware updates.
        /// </summary>
        /// <returns><c>true</c> if there are running firmware updates; otherwise, <c>false</c>.</returns>
        public bool HasRunningUpdates()
        {
            // A queued item counts as running whatever its state. An active item counts only while
            // Finished is false.
            if (!m_queue.IsEmpty)
            {
                return true;
            }
            lock (m_activeUploads)
            {
                if(m_activeUploads.Count > 0)
                    return m_activeUploads.Any(u => !u.Finished);                
            }
            return false;
        }

        /// <summary>
        /// Items that are not Queued after Init are dropped silently: they are not queued,
        /// subscribed or given the token.
        /// </summary>
        public void Add(IEnumerable<IFirmwareUpdate> items, FirmwareHelper helper, bool checkFirmwareCompatibility)
        {
            Logger.LogInfo("Firmware upload started.");
            // Shows the update button for every call, even when no item ends up being queued.
            GlobalState.Instance.MainWindow.ShowFWUpdateButton(true);
            foreach (var item in items)
            {
                item.Init(helper, checkFirmwareCompatibility);
                if (item.State == FirmwareUpdateState.Queued)
                {
                    m_queue.Enqueue(item);
                    // The subscription is made while the item is still queued. So a queued item
                    // that reaches a finished state also triggers a semaphore release.
                    item.stateChanged += OnUpdateStateChanged;
                    item.CancellationToken = m_abort.Token;
                    Logger.LogInfo("Device " + item.Device.URL.ID + " added to firmware update queue.");
                }
            }
        }

        private void OnUpdateStateChanged(IFirmwareUpdate fwUpdate, FirmwareUpdateState old, FirmwareUpdateState current)
        {
            // Depends on the enum order: every state at or after Finished is treated as terminal.
            bool isFinishedOld = old >= FirmwareUpdateState.Finished? true:false;
            bool isFinishedNew = current >= FirmwareUpdateState.Finished ? true:false;
            
            // Acts only on the transition into a terminal state. Example: Running -> Finished
            // releases a slot, but a later Finished -> a higher state does nothing.
            if (isFinishedNew && !isFinishedOld)
            {
                // The release is not gated on membership in m_activeUploads. The capacity check
                // inside TryReleaseSemaphore keeps the count from going above the configured
                // maximum.
                TryReleaseSemaphore(fwUpdate.Device.URL.ID, string.Format("(state: {0} -> {1})", old, current));

                lock(m_activeUploads)
                {
                    // Items that were never dequeued fail this check. They stay subscribed and are
                    // not removed here.
                    if(m_activeUploads.Contains(fwUpdate))
                    {
                        // remove event handler
                        m_activeUploads.Remove(fwUpdate);
                        fwUpdate.stateChanged -= OnUpdateStateChanged;

                        // Hides the button only once nothing is active and nothing is waiting.
                        if (m_activeUploads.Count == 0 && m_queue.IsEmpty)
                        {
                            Logger.LogInfo("All firmware updates completed.");
                            GlobalState.Instance.MainWindow.ShowFWUpdateButton(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Safely attempts to release the semaphore with error handling.
        /// </summary>
        /// <returns>True if the semaphore was successfully released; false otherwise.</returns>
        private bool TryReleaseSemaphore(String deviceId, string reason = "")
        {
            // Every failure path only logs and returns false. Callers ignore the result, so a
            // failed release never throws.
            if (m_uploadSemaphore == null)
            {
                Logger.LogError("Cannot release semaphore for " + deviceId + ": semaphore is null");
                return false;
            }

            try
            {
                // get current count and max capacity
                int currentCount = m_uploadSemaphore.CurrentCount;
                // The count is compared against the configured value, not the semaphore's own
                // maximum. Example: with Tasks=10 and CurrentCount=10, the release is refused.
                int maxCapacity = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/FirmwareUpload/Tasks", 10);

                // Check if semaphore is at max capacity
                if (currentCount >= maxCapacity)
                {
                    // This covers a second release for an upload whose slot was already returned.
                    Logger.LogError($"Semaphore already at max capacity ({maxCapacity}) for device {deviceId}. Cannot release.");
                    return false;
                }

                m_uploadSemaphore.Release();
                Logger.LogInfo($"Upload slot released for device {deviceId} {reason}. Current semaphore count: {m_uploadSemaphore.CurrentCount}/{maxCapacity}");
                return true;
            }
            catch (SemaphoreFullException ex)
            {
                Logger.LogError($"Semaphore full exception for device {deviceId}: {ex.Message}");
                return false;
            }
            catch (ObjectDisposedException ex)
            {
                Logger.LogError($"Semaphore was disposed when trying to release for device {deviceId}: {ex.Message}");
                return false;
            }
            catch(Exception ex)
            {
                Logger.LogError($"Unexpected error releasing semaphore for device {deviceId}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Polling loop: check the queue, acquire a slot, dequeue, and then either start the item
        /// or give the slot back.
        /// </summary>
        private async Task Start()
        {
            try
            {
                while (!m_shutdown.IsCancellationRequested)
                {
                    // Check if cancellation is requested before any long-running operation
                    if (m_shutdown.IsCancellationRequested)
                        break;
                    
                    // An empty queue skips straight to the one-second delay, so new items wait up
                    // to a second before they are picked up.
                    if (!m_queue.IsEmpty)
                    {
                        try
                        {
                            // use a semaphore to ensure only max firmware updates are running at the same time
                            await m_uploadSemaphore.WaitAsync(m_shutdown.Token);
                            
                            // The slot is already held here, so every branch below must either
                            // hand it to an upload or release it.
                            if (m_queue.TryDequeue(out IFirmwareUpdate fwUpload))
                            {
                                // Items that are already past Running, for example aborted while
                                // queued, are not started, and their slot is returned at once.
                                if (fwUpload.State <= FirmwareUpdateState.Running)
                                {
                                    lock (m_activeUploads)
                                    {
                                        m_activeUploads.Add(fwUpload);
                                    }
                                    // The item is added to the active list before it starts, so
                                    // its terminal state change can find it and remove it.
                                    fwUpload.StartUpdate();
                                }
                                else
                                {
                                    // already done, release semaphore
                                    TryReleaseSemaphore(fwUpload.Device.URL.ID);
                                }
                            }
                            else
                            {
                                // couldn't get an item, release the semaphore
                                TryReleaseSemaphore("unknown", "(no item dequeued)");
                            }                            
                        }
                        catch (OperationCanceledException)
                        {
                            // Task was canceled, exit the loop cleanly
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Log any unexpected exceptions but continue operation
                            Logger.LogError($"Critical error in upload coordinator: {ex.Message}\n{ex.StackTrace}");
                            // We don't release the semaphore here since we don't know if it was acquired
                        }
                    }
                    
                    // Don't hog the CPU
                    await Task.Delay(1000, m_shutdown.Token);
                }
            }
            catch (OperationCanceledException)
            {                
                // This is expected when shutting down
            }
            catch (Exception ex)
            {
                // Catch any exceptions that might occur at the top level
                Logger.LogError($"Unexpected error in Start method: {ex.Message}");            
            }
        }
    }

    /// <summary>
    /// No-op implementation returned when the first GetInstance call requests shutdown. It accepts
    /// nothing and reports no updates.
    /// </summary>
    class FirmwareUpdateQueueShutdown : IFirmwareUpdateQueue
    {
        public void Abort()
        {
        }

        public void Add(IEnumerable<IFirmwareUpdate> items, FirmwareHelper helper, bool checkFirmwareCompatibility)
        {
        }

        public IEnumerable<IFirmwareUpdate> GetUpdates()
        {
            // Returns an empty sequence rather than null, so callers can enumerate it directly.
            return Enumerable.Empty<IFirmwareUpdate>();
        }

        public bool HasRunningUpdates()
        {
            return false;
        }

        public void Shutdown()
        {
        }
    }
}

/*
 * Keeps a set of small non-modal info dialogs, each keyed by a string ID, stacked in columns over
 * the main window. The public static calls Add, Remove, Show and Hide never touch a dialog
 * directly. They put a DialogEvent on a shared queue, and a 10 ms Windows Forms timer, started by
 * each enqueue, takes one event per tick and applies it on the UI thread. The first Add creates
 * the single instance, hooks it into the main window and wires the timer, so a Remove made before
 * any Add does nothing. Timed dialogs get a one-shot DialogeKiller timer, and a dialog the user
 * closes queues its own Remove.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class FlyingInfoDialogManager : UserControl
    {
        /// <summary>
        /// Kind of request carried by a DialogEvent; None is the field default and the dispatcher
        /// ignores it.
        /// </summary>
        public enum DialogEventType 
        { 
            Add, 
            Remove, 
            Show, 
            Hide, 
            None 
        }

        /// <summary>
        /// One queued request. The public Remove, Show and Hide pass an empty caption and message
        /// because only the ID matters to them. FormStartPosition.Manual means stacked placement;
        /// any other value centers the dialog on screen.
        /// </summary>
        public class DialogEvent
        {
            public DialogEventType DialogEventType = DialogEventType.None;
            public String ID = "";
            public String Caption = "";
            public String Message = "";
            public FormStartPosition FormStartPosition = FormStartPosition.Manual;

            /// <summary>
            /// Short constructor for requests that need only an ID; caption and message keep their
            /// empty defaults.
            /// </summary>
            public DialogEvent(DialogEventType dlgEvent, String id)
            {
                DialogEventType = dlgEvent;
                ID = id;
            }

            public DialogEvent(
                DialogEventType dlgEvent, 
                String id, String caption, 
                String msg, 
                FormStartPosition formStartPosition = FormStartPosition.Manual)
            {
                DialogEventType = dlgEvent;
                ID = id;
                Caption = caption;
                Message = msg;
                FormStartPosition = formStartPosition;
            }
        }

        /// <summary>
        /// One-shot Windows Forms timer that remembers which dialog it should remove. It is created
        /// in SetTimeout, which Add reaches only on the main window's thread, so its Tick fires
        /// there.
        /// </summary>
        class DialogeKiller : Timer
        {
            public String ID
            {
                get { return m_id; }
            }
            String m_id = "";

            public DialogeKiller(int interval, String id)
            {
                m_id = id;
                // Interval is in milliseconds and is counted from SetTimeout, which runs before
                // the Add event is queued, not from the moment the dialog appears.
                this.Interval = interval;
            }
        }

        /// <summary>
        /// Single instance created by Init; it stays null until the first Add, and the public
        /// Remove checks it to ignore calls made before then.
        /// </summary>
        static FlyingInfoDialogManager m_instance = null;
        /// <summary>
        /// Maps ID to FlyingInfoDialog. Only the timer-driven handlers change it, while Contains
        /// and GetDialog read it directly, so an ID whose Add is still queued is not yet found.
        /// </summary>
        static Hashtable m_dialog = new Hashtable();
        /// <summary>
        /// Drains m_eventQueue; it is stopped while the queue is changed and keeps running only
        /// while events remain.
        /// </summary>
        static System.Windows.Forms.Timer m_eventTimer = new System.Windows.Forms.Timer();
        static Queue m_eventQueue = new Queue();
        /// <summary>
        /// Taken first by every enqueue, before the timer monitor and the queue lock.
        /// </summary>
        static System.Threading.Mutex m_mutexAddItemToQueue = new System.Threading.Mutex();

        public static FlyingInfoDialogManager Instance
        {
            get { return FlyingInfoDialogManager.m_instance; }
        }

        public FlyingInfoDialogManager()
        {
        }

        /// <summary>
        /// Runs once, on the main window thread, from the first Add. Adding the control to the main
        /// window's Controls gives AddItemToQueue a control bound to that window's thread for
        /// InvokeRequired and BeginInvoke. The timer is wired here but is only started by the first
        /// enqueue.
        /// </summary>
        private static void Init()
        {
            m_instance = new FlyingInfoDialogManager();
            GlobalState.Instance.MainWindow.Controls.Add(m_instance);                     
            m_eventTimer.Interval = 10;
            m_eventTimer.Tick += new EventHandler(RequestTimerEventProcessor);

        }

        /// <summary>
        /// Adds or updates a dialog with no automatic removal; -1 is the value the full overload
        /// treats as no timeout.
        /// </summary>
        public static void Add(
            String id, 
            String caption, 
            String msg
            )
        {
            Add(id, caption, msg, -1, FormStartPosition.Manual);
        }

        private delegate void AddItemToQueueDelegate(FlyingInfoDialogManager.DialogEventType dlgEvent, String id, String caption, String msg, FormStartPosition formStartPosition = FormStartPosition.Manual);

        /// <summary>
        /// Public entry point for showing a dialog. Off the UI thread it re-posts itself to the
        /// main window and returns at once, so the dialog appears later. For an ID already shown,
        /// the queued event replaces its caption and message instead of opening a second window. A
        /// timeout other than -1 is in milliseconds, and each such call starts its own killer
        /// timer, so for a repeated ID the first timer to elapse removes the dialog.
        /// </summary>
        public static void Add(
            String id, 
            String caption, 
            String msg, 
            int timeout, 
            FormStartPosition formStartPosition = FormStartPosition.Manual)
        {
            if (GlobalState.Instance.MainWindow.InvokeRequired)
            {
                GlobalState.Instance.MainWindow.BeginInvoke((Action)delegate
                {
                    Add(id, caption, msg, timeout, formStartPosition);
                });

                return;
            }

            // Reached only on the main window thread, so Init runs at most once even when several
            // posted calls arrive together.
            if (m_instance == null)
            {
                Init();
            }

            if (timeout != -1)
            {
                SetTimeout(id, timeout);
            }
            m_instance.AddItemToQueue(DialogEventType.Add, id, caption, msg, formStartPosition);

        }

        /// <summary>
        /// Fires once per DialogeKiller. It stops the timer, queues a Remove for its ID, unhooks
        /// itself and disposes the timer, so no killer repeats or stays alive after its first tick.
        /// </summary>
        static void killer_Tick(object sender, EventArgs e)
        {
            if (sender is FlyingInfoDialogManager.DialogeKiller)
            {
                (sender as FlyingInfoDialogManager.DialogeKiller).Stop();
                FlyingInfoDialogManager.Remove((sender as FlyingInfoDialogManager.DialogeKiller).ID);
                (sender as FlyingInfoDialogManager.DialogeKiller).Tick -= new EventHandler(killer_Tick);
                (sender as FlyingInfoDialogManager.DialogeKiller).Dispose();    
            }
        }

        /// <summary>
        /// Applies a queued Add on the UI thread. A known ID only gets new caption and message
        /// text; a new ID gets a new dialog tagged with the ID and hooked to fid_Closed. In both
        /// cases the dialog is then repositioned and shown.
        /// </summary>
        static private void Add(FlyingInfoDialogManager.DialogEvent de)
        {
            if (de == null)
            {
                return;
            }

            FlyingInfoDialog dlg = null;

            if (m_dialog.ContainsKey(de.ID))
            {
                dlg = (FlyingInfoDialog)m_dialog[de.ID];
                // A window the user has closed is already disposed; its queued Remove clears the entry.
                if ((dlg != null) && dlg.IsDisposed)
                {
                    return;
                }
                dlg.Text = de.Caption;
                dlg.Message = de.Message;
            }
            else
            {
                dlg = new FlyingInfoDialog(de.Caption, de.Message);
                if (dlg != null)
                {
                    // The Tag carries the ID back to fid_Closed when the user closes the window.
                    dlg.Tag = de.ID;
                    dlg.Closed += fid_Closed;
                    m_dialog.Add(de.ID, dlg);
                }
            }

            if (dlg != null)
            {
                // Placement starts at the main window's top-left corner and moves down past the
                // lowest bottom edge of all other tracked dialogs, while w records their rightmost
                // edge as the next column.
                int y = GlobalState.Instance.MainWindow.Top;
                int x = GlobalState.Instance.MainWindow.Left;
                int w = 0;
                IDictionaryEnumerator ide = m_dialog.GetEnumerator();
                while (ide.MoveNext())
                {
                    FlyingInfoDialog fid = (FlyingInfoDialog)ide.Value;
                    if ((fid != null) && (dlg != fid))
                    {
                        if (fid.Bottom > y)
                        {
                            y = fid.Bottom;
                        }

                        if (fid.Right > w)
                        {
                            w = fid.Right;
                        }
                    }
                }

                // If the dialog would run past the main window's bottom, it starts a new column at
                // the top, to the right of every other dialog, or back at the left edge if that
                // column would overflow. Example: window Top 0, Left 0, Bottom 600, Right 800,
                // others ending at Bottom 500 and Right 300, new dialog 150 high and 200 wide: 500
                // + 150 > 600, so y = 0 and x = 300, and 300 + 200 <= 800 keeps that column.
                if ((y + dlg.Height) > GlobalState.Instance.MainWindow.Bottom)
                {
                    y = GlobalState.Instance.MainWindow.Top;
                    x = w;
                    if ((x + dlg.Width) > GlobalState.Instance.MainWindow.Right)
                    {
                        x = GlobalState.Instance.MainWindow.Left;
                    }
                }

                // Any start position other than Manual is treated as CenterScreen, and the x and y
                // computed above are then not used.
                if (de.FormStartPosition != FormStartPosition.Manual)
                {
                    dlg.StartPosition = FormStartPosition.CenterScreen;
                }
                else
                {
                    dlg.Top = y;
                    dlg.Left = x;
                }

                dlg.Show();
                // Refresh paints the dialog at once instead of waiting for the next paint message.
                dlg.Refresh();
            }

        }

        /// <summary>
        /// Instance method so it can ask this control, which lives on the main window, whether the
        /// caller is on the UI thread. From another thread the arguments are packed in delegate
        /// order and posted with BeginInvoke, so the caller does not wait.
        /// </summary>
        private void AddItemToQueue(DialogEventType dlgEvent, String id, String caption, String msg, FormStartPosition formStartPosition = FormStartPosition.Manual)
        {
            if (this.InvokeRequired)
            {
                object[] param = new object[] { dlgEvent, id, caption, msg, formStartPosition};
                this.BeginInvoke(new FlyingInfoDialogManager.AddItemToQueueDelegate(AddItemToQueueGuiThread), param);
            }
            else
            {
                AddItemToQueueGuiThread(dlgEvent,id,caption, msg, formStartPosition);
            }
        }

        /// <summary>
        /// Adds one event and restarts the timer, so the event is handled on a later tick, not
        /// during this call. Locks are taken in the order mutex, timer monitor, queue, matching the
        /// timer-then-queue order in RequestTimerEventProcessor. Stopping and restarting the timer
        /// also resets its 10 ms wait.
        /// </summary>
        static void AddItemToQueueGuiThread(DialogEventType dlgEvent, String id, String caption, String msg, FormStartPosition formStartPosition = FormStartPosition.Manual)
        {
            m_mutexAddItemToQueue.WaitOne();
            System.Threading.Monitor.Enter(m_eventTimer);
            m_eventTimer.Stop();
            lock (m_eventQueue)
            {
                DialogEvent evn = new DialogEvent(dlgEvent, id, caption, msg, formStartPosition);
                m_eventQueue.Enqueue(evn);
            }
            m_eventTimer.Start();
            System.Threading.Monitor.Exit(m_eventTimer);
            m_mutexAddItemToQueue.ReleaseMutex();
        }

        /// <summary>
        /// Queues removal of the dialog with this ID. Before the first Add there is nothing to
        /// remove, so the call returns. Unlike Add it does not marshal itself; AddItemToQueue does
        /// that.
        /// </summary>
        public static void Remove(String id)
        {
            if (m_instance == null)
            {
                return;
            }
            m_instance.AddItemToQueue(DialogEventType.Remove, id, "", "", FormStartPosition.Manual);
        }

        /// <summary>
        /// Applies a queued Remove. The entry leaves the table before Close, so the Closed event's
        /// fid_Closed queues a second Remove that later finds no key and does nothing. An unknown
        /// ID is ignored.
        /// </summary>
        static private void Remove(FlyingInfoDialogManager.DialogEvent de)
        {
            if (de == null)
            {
                return;
            }
            if (m_dialog.ContainsKey(de.ID))
            {
                FlyingInfoDialog dlg = (FlyingInfoDialog)m_dialog[de.ID];
                m_dialog.Remove(de.ID);
                if (dlg != null)
                {
                    dlg.Close();
                    dlg.Dispose();
                }
            }

        }

        /// <summary>
        /// Queues a request to show an existing dialog again after Hide. It does not create one,
        /// and an unknown ID is ignored when the event runs.
        /// </summary>
        public static void Show(String id)
        {
            m_instance.AddItemToQueue(DialogEventType.Show, id, "", "", FormStartPosition.Manual);
        }

        static private void Show(FlyingInfoDialogManager.DialogEvent de)
        {
            if (de == null)
            {
                return;
            }
            if (m_dialog.ContainsKey(de.ID))
            {
                FlyingInfoDialog dlg = (FlyingInfoDialog)m_dialog[de.ID];
                    if (dlg != null)
                    {
                        dlg.Show();
                    }
            }
        }

        /// <summary>
        /// Queues hiding of the dialog. The entry stays in the table, so Show can bring it back and
        /// its edges still count when later dialogs are placed.
        /// </summary>
        public static void Hide(String id)
        {
            m_instance.AddItemToQueue(DialogEventType.Hide, id, "", "", FormStartPosition.Manual);
          
        }

        static private void Hide(FlyingInfoDialogManager.DialogEvent de)
        {
            if (de == null)
            {
                return;
            }
            if (m_dialog.ContainsKey(de.ID))
            {
                FlyingInfoDialog dlg = (FlyingInfoDialog)m_dialog[de.ID];
                    if (dlg != null)
                    {
                        dlg.Hide();
                    }
            }
        }

        /// <summary>
        /// Starts a one-shot DialogeKiller that queues Remove for dialogID after timeout
        /// milliseconds. It does not check that the ID exists, so it can be called before the
        /// matching Add is processed.
        /// </summary>
        public static void SetTimeout(String dialogID, int timeout)
        {
            DialogeKiller timer = new DialogeKiller(timeout, dialogID);
            timer.Tick += killer_Tick;
            timer.Start();

        }

        public static bool Contains(String id)
        {
            return m_dialog.ContainsKey(id);
        }

        /// <summary>
        /// Returns null for an unknown ID. A returned dialog may already be disposed if the user
        /// closed it and its Remove is still queued.
        /// </summary>
        public static FlyingInfoDialog GetDialog(String id)
        {
            FlyingInfoDialog dlg = null;
            if (m_dialog.ContainsKey(id))
            {
                dlg = (FlyingInfoDialog)m_dialog[id];
            }
            return dlg;
        }

        /// <summary>
        /// Timer event to create a loop for work with mesage queue.
        /// </summary>
        /// <param name="myObject"></param>
        /// <param name="myEventArgs"></param>
        private static void RequestTimerEventProcessor(
            Object myObject,
            EventArgs myEventArgs)
        {
            // The timer stays stopped for the length of the handler, so each tick handles exactly
            // one event.
            System.Threading.Monitor.Enter(m_eventTimer);
            m_eventTimer.Stop();
            DialogEvent evn = null;
            lock (m_eventQueue)
            {
                evn = (DialogEvent)m_eventQueue.Dequeue();
            }

            if (evn != null)
            {
                switch (evn.DialogEventType)
                {
                    case DialogEventType.Add:
                        Add(evn);                        
                        break;
                    case DialogEventType.Remove:
                        Remove(evn);
                        break;
                    case DialogEventType.Show:
                        Show(evn);
                        break;
                    case DialogEventType.Hide:
                        Hide(evn);
                        break;
                    default:
                        break;
                }
            }

            // The timer restarts only while events remain, so an empty queue leaves it idle until
            // the next enqueue starts it.
            lock (m_eventQueue)
            {
                if (m_eventQueue.Count > 0)
                {
                    m_eventTimer.Start();
                }
            }

            System.Threading.Monitor.Exit(m_eventTimer);

        }

        /// <summary>
        /// Runs when a dialog closes, including closes started by Remove itself; the ID comes from
        /// the Tag set in Add.
        /// </summary>
        static void fid_Closed(object sender, EventArgs e)
        {
            FlyingInfoDialog fid = (FlyingInfoDialog)sender;
            if ((fid != null) && (fid.Tag != null))
            {
                FlyingInfoDialogManager.Remove(fid.Tag.ToString());
            }
        }

    } //class FlyingInfoDialogManager
} //namespace Britetec.VidosLite.ConfigManager.Utility

// Stand-in for WinFormAnimation: a timer-driven animator that moves a value along a path and reports each frame through a SafeInvoker.
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace WinFormAnimation
{
    /// <summary>A straight move from Start to End in Duration milliseconds.</summary>
    public class Path
    {
        public Path(float start, float end, ulong duration)
        {
            Start = start;
            End = end;
            Duration = duration;
        }

        public float Start { get; }
        public float End { get; }
        public ulong Duration { get; }

        public float ValueAt(double elapsedMs)
        {
            if (Duration == 0 || elapsedMs >= Duration)
                return End;
            return (float)(Start + (End - Start) * (elapsedMs / Duration));
        }
    }

    /// <summary>Calls an action on the thread of the control it was given.</summary>
    public class SafeInvoker
    {
        private readonly Action m_action;
        private readonly Control m_control;

        public SafeInvoker(Action action, Control control = null)
        {
            m_action = action;
            m_control = control;
        }

        public void Invoke()
        {
            Run(m_control, m_action);
        }

        internal static void Run(Control control, Action action)
        {
            if (control != null && control.IsDisposed)
                return;
            // A control without a handle yet (e.g. a hidden panel) is reached through the nearest
            // parent that has one, as WinForms marshals it; run here, the action would create the
            // handle on the timer's thread.
            while (control != null && !control.IsHandleCreated)
                control = control.Parent;
            if (control != null && control.InvokeRequired)
                control.BeginInvoke(action);
            else
                action();
        }
    }

    /// <summary>Calls an action with a value on the thread of the control it was given.</summary>
    public class SafeInvoker<T>
    {
        private readonly Action<T> m_action;
        private readonly Control m_control;

        public SafeInvoker(Action<T> action, Control control = null)
        {
            m_action = action;
            m_control = control;
        }

        public void Invoke(T value)
        {
            SafeInvoker.Run(m_control, () => m_action(value));
        }
    }

    /// <summary>Plays a path: a frame about every 15 ms, the end value last, then the end callback.</summary>
    public class Animator
    {
        private const int FrameMs = 15;
        // Playing animators stay referenced here, so their timers are not collected while the caller holds none.
        private static readonly System.Collections.Generic.HashSet<Animator> s_playing = new System.Collections.Generic.HashSet<Animator>();
        private readonly Path m_path;
        private System.Threading.Timer m_timer;
        private Stopwatch m_clock;
        private SafeInvoker<float> m_frame;
        private SafeInvoker m_end;
        private int m_finished;

        public Animator(Path path)
        {
            m_path = path;
        }

        public bool IsPlaying => m_timer != null && m_finished == 0;

        public void Play(SafeInvoker<float> frame, SafeInvoker end = null)
        {
            Stop();
            m_frame = frame;
            m_end = end;
            m_finished = 0;
            m_clock = Stopwatch.StartNew();
            lock (s_playing)
                s_playing.Add(this);
            m_timer = new System.Threading.Timer(Tick, null, 0, FrameMs);
        }

        public void Stop()
        {
            Interlocked.Exchange(ref m_finished, 1);
            m_timer?.Dispose();
            m_timer = null;
            lock (s_playing)
                s_playing.Remove(this);
        }

        private void Tick(object state)
        {
            if (m_finished != 0)
                return;
            double elapsed = m_clock.Elapsed.TotalMilliseconds;
            if (elapsed < m_path.Duration)
            {
                m_frame?.Invoke(m_path.ValueAt(elapsed));
                return;
            }
            if (Interlocked.Exchange(ref m_finished, 1) != 0)
                return;
            m_timer?.Dispose();
            lock (s_playing)
                s_playing.Remove(this);
            m_frame?.Invoke(m_path.End);
            m_end?.Invoke();
        }
    }
}

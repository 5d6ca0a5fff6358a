// Stand-in for the MIDI toolkit Sanford.Multimedia.Midi, which no registry serves: the internal
// clock that drives the Session, and the two types it only declares.
using System;
using System.Diagnostics;
using System.Threading;

namespace Sanford.Multimedia.Midi
{
    /// <summary>
    /// Ticks on a background thread, Ppqn times per quarter note at Tempo (microseconds per
    /// quarter note). Each Tick is raised with Ticks at that pulse's number, then Ticks counts up.
    /// Stop and Continue may be called from inside a Tick handler: Continue hands the ticking to a
    /// new thread, which waits until the old one has left its handler.
    /// </summary>
    public class MidiInternalClock
    {
        private readonly object m_lock = new object();
        private int m_ticks;
        private int m_tempo = 500000;
        private volatile int m_generation;
        private volatile bool m_running;
        private Thread m_thread;

        public event EventHandler Tick;

        public int Ppqn { get; set; } = 24;

        public int Tempo
        {
            get { return m_tempo; }
            set { m_tempo = value; }
        }

        public int Ticks
        {
            get { return m_ticks; }
        }

        public bool IsRunning
        {
            get { return m_running; }
        }

        public void SetTicks(int ticks)
        {
            m_ticks = ticks;
        }

        public void Start()
        {
            Stop();
            m_ticks = 0;
            Continue();
        }

        /// <summary>
        /// Stops the ticking; called from another thread, it returns once the tick in hand is done.
        /// </summary>
        public void Stop()
        {
            Thread ticking;
            lock (m_lock)
            {
                m_running = false;
                m_generation++;
                ticking = m_thread;
            }
            if (ticking != null && ticking != Thread.CurrentThread)
                ticking.Join();
        }

        public void Continue()
        {
            lock (m_lock)
            {
                if (m_running)
                    return;
                m_running = true;
                int generation = ++m_generation;
                Thread previous = m_thread;
                m_thread = new Thread(() => Run(generation, previous));
                m_thread.IsBackground = true;
                m_thread.Start();
            }
        }

        private void Run(int generation, Thread previous)
        {
            if (previous != null)
                previous.Join();

            Stopwatch watch = Stopwatch.StartNew();
            double due = 0;
            while (generation == m_generation)
            {
                int tick = m_ticks;
                EventHandler handler = Tick;
                if (handler != null)
                    handler(this, EventArgs.Empty);
                // Counts up past the pulse just raised, unless a handler set the ticks meanwhile.
                Interlocked.CompareExchange(ref m_ticks, tick + 1, tick);
                if (generation != m_generation)
                    break;

                // Milliseconds per pulse, read each time so that a new Tempo takes effect at once.
                due += m_tempo / 1000.0 / Ppqn;
                int wait = (int)(due - watch.Elapsed.TotalMilliseconds);
                if (wait > 0)
                    Thread.Sleep(wait);
            }
        }
    }

    /// <summary>
    /// Builds tempo change messages for a track; the Session only creates one.
    /// </summary>
    public class TempoChangeBuilder
    {
    }

    /// <summary>
    /// A MIDI track; the Session only declares a list of them.
    /// </summary>
    public class Track
    {
    }
}

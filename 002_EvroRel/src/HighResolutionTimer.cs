/*
 * Raises Tick at a fixed interval in milliseconds from a background thread, timing with a
 * Stopwatch. Start spawns a thread and records it in timerThread, and that thread's loop keeps
 * firing only while the field still names it. Handlers run on the timer thread.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace EvroRel
{
    public class HighResolutionTimer
    {
        private readonly Stopwatch stopwatch = new Stopwatch();
        private long intervalInTicks;
        /// <summary>
        /// Volatile, so the running loop sees the writes made by Start and Stop on other threads.
        /// </summary>
        private volatile Thread timerThread;

        public event EventHandler Tick;

        public long Interval
        {
            get
            {
                return intervalInTicks / (Stopwatch.Frequency / 1000);
            }
            set
            {
                // With a Frequency of 10,000,000, 5 ms is stored as 5 × 10,000 = 50,000 ticks.
                intervalInTicks = value * (Stopwatch.Frequency / 1000);
            }
        }

        public void Start()
        {
            stopwatch.Start();
            Thread thread = new Thread(TimerThread);
            thread.IsBackground = true;
            timerThread = thread;
            thread.Start();
        }

        public void Stop()
        {
            stopwatch.Stop();
            timerThread = null;
        }

        private void TimerThread()
        {
            long nextTick = stopwatch.ElapsedTicks + intervalInTicks;

            // Runs until Stop, or a later Start, hands the timer to no thread or to another one.
            while (timerThread == Thread.CurrentThread)
            {
                long remaining = nextTick - stopwatch.ElapsedTicks;
                if (remaining <= 0)
                {
                    // Advancing from the previous deadline rather than from now keeps the
                    // schedule, so after a slow handler the missed ticks fire back to back.
                    nextTick += intervalInTicks;
                    Tick?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // Truncates to whole milliseconds, so under 1 ms remaining it calls Sleep(0)
                    // and re-checks.
                    Thread.Sleep((int)(remaining / (Stopwatch.Frequency / 1000)));
                }
            }
        }
    }
}

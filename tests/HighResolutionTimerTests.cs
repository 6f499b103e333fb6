/*
 * Tests that the timer ticks only between Start and Stop, and that restarting it leaves a single
 * thread raising Tick.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using EvroRel;
using Xunit;

namespace Tests
{
    public class HighResolutionTimerTests
    {
        [Fact]
        public void TicksArriveAfterStartAndCeaseAfterStop()
        {
            int ticks = 0;
            Thread ticking = null;
            var timer = new HighResolutionTimer { Interval = 10 };
            timer.Tick += (sender, e) => { ticking = Thread.CurrentThread; Interlocked.Increment(ref ticks); };
            timer.Start();
            var clock = Stopwatch.StartNew();
            // Polls for five ticks but gives up after ten seconds, so a timer that never ticks
            // fails the assert instead of hanging.
            while (Volatile.Read(ref ticks) < 5 && clock.ElapsedMilliseconds < 10000)
                Thread.Sleep(10);
            timer.Stop();
            Assert.True(Volatile.Read(ref ticks) >= 5);
            // The pause lets any tick already in flight land before the baseline is taken, so only
            // ticks after it count against Stop.
            Thread.Sleep(200);
            int afterStop = Volatile.Read(ref ticks);
            Thread.Sleep(500);
            Assert.Equal(afterStop, Volatile.Read(ref ticks));
            // The thread that raised Tick must end within a second of Stop.
            Assert.True(ticking.Join(1000));
        }

        [Fact]
        public void StartAfterStopTicksOnOneThread()
        {
            var threads = new ConcurrentDictionary<int, bool>();
            var timer = new HighResolutionTimer { Interval = 10 };
            timer.Start();
            Thread.Sleep(100);
            timer.Stop();
            timer.Start();
            Thread.Sleep(100);
            // The handler is attached only after the restart, so it sees only ticks raised after
            // the second Start.
            timer.Tick += (sender, e) => threads[Thread.CurrentThread.ManagedThreadId] = true;
            Thread.Sleep(300);
            timer.Stop();
            // A single thread id means the first Start's thread no longer ticks alongside the
            // restarted one.
            Assert.Single(threads);
        }
    }
}

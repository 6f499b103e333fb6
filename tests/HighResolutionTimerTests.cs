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
            var timer = new HighResolutionTimer { Interval = 10 };
            timer.Tick += (sender, e) => Interlocked.Increment(ref ticks);
            timer.Start();
            var clock = Stopwatch.StartNew();
            while (Volatile.Read(ref ticks) < 5 && clock.ElapsedMilliseconds < 10000)
                Thread.Sleep(10);
            timer.Stop();
            Assert.True(Volatile.Read(ref ticks) >= 5);
            Thread.Sleep(200);
            int afterStop = Volatile.Read(ref ticks);
            Thread.Sleep(500);
            Assert.Equal(afterStop, Volatile.Read(ref ticks));
        }
    }
}

/*
 * Command-line demo that runs the timer for one second at the interval given in milliseconds and
 * prints how many ticks arrived.
 */
using System;
using System.Threading;
using EvroRel;

namespace TimerExample
{
    class Program
    {
        static int Main(string[] args)
        {
            long interval;
            // Zero, negative or non-numeric intervals fall through to the usage message.
            if (args.Length < 1 || !long.TryParse(args[0], out interval) || interval <= 0)
            {
                Console.WriteLine("usage: TimerExample <interval in ms>");
                return 1;
            }
            int ticks = 0;
            var timer = new HighResolutionTimer { Interval = interval };
            // Interlocked keeps the count correct if Tick fires on another thread.
            timer.Tick += (sender, e) => Interlocked.Increment(ref ticks);
            timer.Start();
            Thread.Sleep(1000);
            timer.Stop();
            Console.WriteLine("Interval: " + timer.Interval + " ms, ticks in one second: " + ticks);
            return 0;
        }
    }
}

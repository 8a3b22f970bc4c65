/*
 * Measures elapsed seconds against a static start time shared by all instances. Each time Process
 * is polled, it reports how many whole periods have passed since the last event.
 */
using System;

namespace ScriptLib
{
    public class SoftTimer
    {
        public SoftTimer(double timer_period = 1.0)
        {
            Reset(timer_period);
        }

        public SoftTimer(float timer_period = 1.0f)
        {
            Reset(timer_period);
        }

        public static double GetSeconds()
        {
            // Dividing the tick count by 10000 as a long drops sub-millisecond parts, so
            // 25,000,000 ticks give 2500 ms, which is 2.5 s.
            return ((DateTime.Now.Ticks - startTime.Ticks) / 10000L) / 1000d;
        }

        public void Reset(float timer_period)
        {
            lastEvent = GetSeconds();
            period = timer_period;
            ticks = 0;
        }

        public void Reset(double timer_period)
        {
            lastEvent = GetSeconds();
            period = timer_period;
            ticks = 0;
        }

        public void Reset()
        {
            lastEvent = GetSeconds();
            ticks = 0;
        }

        public bool Process()
        {
            var index = GetSeconds() - lastEvent;

            if (index >= period)
            {
                ticks = (int)Math.Floor(index / period);
                // lastEvent advances by whole periods only, so the remainder carries over: 2.7 s
                // elapsed with a period of 1 gives ticks of 2 and leaves 0.7 s toward the next
                // event.
                lastEvent += period * ticks;
            }
            else
            {
                ticks = 0;
            }

            return ticks != 0;
        }

        private static DateTime startTime = DateTime.Now;

        public double lastEvent { get; private set; }
        public double period { get; set; }
        public int ticks { get; private set; }

        public double countDown
        {
            get
            {
                return Math.Max(0.0, period - (GetSeconds() - lastEvent));
            }
            private set
            {
            }
        }
    }
}

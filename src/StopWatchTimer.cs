using System;

namespace AcquityLog
{
    /// <summary>
    /// Measures elapsed time in seconds.
    /// </summary>
    public class StopWatchTimer
    {
        private DateTime start;

        /// <summary>
        /// Initializes a new instance of the <see cref="StopWatchTimer"/> class.
        /// </summary>
        public StopWatchTimer()
        {
        }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        public void StartTimer()
        {
            // This uses the local wall clock, so a clock change between the two calls shifts the
            // result.
            start = DateTime.Now;
        }

        /// <summary>
        /// Ends the timer.
        /// </summary>
        /// <returns>The seconds elapsed since the timer was started.</returns>
        public double EndTimer()
        {
            DateTime end = DateTime.Now;
            long elapsedTicks = end.Ticks - start.Ticks;
            // A tick is 100 ns, so 25,000,000 ticks give 2.5 seconds. Without StartTimer, start is
            // DateTime.MinValue and the result is huge.
            return Convert.ToDouble(elapsedTicks) * 1e-07;
        }
    }
}

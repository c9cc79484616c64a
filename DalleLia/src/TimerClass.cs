/*
 * Repeating timer over Device.StartTimer. Start makes a fresh cancellation source, and each tick
 * checks that source before the callback, returning false to end the platform timer.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace DalleLia
{
    /// <summary>
    /// Runs an action every interval on Device.StartTimer until Stop is called.
    /// </summary>
    public class TimerClass
    {
        private readonly TimeSpan timespan;
        private readonly Action callback;
        private CancellationTokenSource cancellation;

        public TimerClass(TimeSpan timespan, Action callback)
        {
            this.timespan = timespan;
            this.callback = callback;
        }

        public void Start()
        {
            // The tick keeps its own source, so calling Start twice gives two timers, and Stop
            // cancels only the newest one. Cancellation is seen at the next tick.
            var cts = cancellation = new CancellationTokenSource();
            Device.StartTimer(timespan, () =>
            {
                if (cts.IsCancellationRequested)
                {
                    return false;
                }
                callback();
                return true;
            });
        }

        public void Stop()
        {
            cancellation?.Cancel();
        }
    }
}

// Stands in for JimBobBennett.JimLib.Xamarin's Timer: runs a callback again and again at a fixed
// interval on a thread-pool thread, the next run starting only after the last one has finished.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JimBobBennett.JimLib.Xamarin.Timers
{
    public class Timer
    {
        private System.Threading.Timer timer;

        public void Start(TimeSpan interval, Func<Task> tick)
        {
            Stop();
            timer = new System.Threading.Timer(async state =>
            {
                try { await tick().ConfigureAwait(false); }
                catch { }
                finally { timer?.Change(interval, Timeout.InfiniteTimeSpan); }
            }, null, interval, Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}

// Stands in for JimBobBennett.JimLib.Xamarin's Timer: runs a callback again and again at a fixed
// interval on a thread-pool thread, the next run starting only after the last one has finished.
// Start and Stop may be called from several threads, and while a run is under way.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JimBobBennett.JimLib.Xamarin.Timers
{
    public class Timer
    {
        private readonly object gate = new object();
        private System.Threading.Timer timer;

        public void Start(TimeSpan interval, Func<Task> tick)
        {
            lock (gate)
            {
                Stop();
                System.Threading.Timer current = null;
                current = new System.Threading.Timer(async state =>
                {
                    try { await tick().ConfigureAwait(false); }
                    catch { }
                    lock (gate)
                        if (timer == current) current.Change(interval, Timeout.InfiniteTimeSpan);
                }, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                timer = current;
                current.Change(interval, Timeout.InfiniteTimeSpan);
            }
        }

        public void Stop()
        {
            lock (gate)
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}

using System.Collections.Concurrent;

namespace MoviePoster
{
    /// <summary>
    /// A queue that keeps only the newest items: once it holds more than its limit, the oldest
    /// ones are dropped. Threads may enqueue at the same time.
    /// </summary>
    public class FixedSizedQueue<T>
    {
        public ConcurrentQueue<T> queue = new ConcurrentQueue<T>();
        private readonly int limit;

        public FixedSizedQueue(int limit = 15)
        {
            this.limit = limit;
        }

        public void Enqueue(T item)
        {
            queue.Enqueue(item);
            T dropped;
            while (queue.Count > limit && queue.TryDequeue(out dropped)) { }
        }
    }
}

/*
 * Wraps a ConcurrentQueue with a soft capacity. Enqueue adds an item only while the count is below
 * the capacity or when forced; otherwise it passes the item to ExceedLimits and returns that
 * handler's answer.
 */
using System.Collections.Concurrent;

namespace Obnevio.EmailArchive
{
    internal class InMemoryConcurrentQueue<T> : IConcurrentQueue<T>
    {
        public event ExceedLimitEventHandler<T> ExceedLimits;

        private ConcurrentQueue<T> _queue;
        private int _capability;

        public InMemoryConcurrentQueue(int capability)
        {
            _queue = new ConcurrentQueue<T>();
            _capability = capability;
        }

        public bool IsEmpty
        {
            get
            {
                return _queue.IsEmpty;
            }
        }

        public bool Dequeue(out T t)
        {
            return _queue.TryDequeue(out t);
        }     

        public bool Enqueue(T t, bool forcibly = false)
        {
            if (forcibly || _queue.Count < _capability)
            {
                _queue.Enqueue(t);
                return true;
            }
            else
            {
                // ExceedLimits has no default handler, so it needs a subscriber before the queue
                // fills. With capacity 100 and 100 items queued, the next unforced item lands
                // here.
                return ExceedLimits(this, t);
            }
        }

        public int Count
        {
            get { return _queue.Count; }
        }
    }
}

/*
 * Queue contract with a forcible Enqueue option and an ExceedLimits event whose handler returns
 * bool.
 */
namespace Obnevio.EmailArchive
{
    public interface IConcurrentQueue<T>
    {
        bool IsEmpty { get; }

        bool Enqueue(T t, bool forcibly = false);

        bool Dequeue(out T t);

        event ExceedLimitEventHandler<T> ExceedLimits;

        int Count { get; }
    }
}

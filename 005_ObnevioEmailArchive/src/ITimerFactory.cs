/*
 * Creates an ITimer with its interval, Elapsed handler and auto-reset already set.
 */
using System.Timers;

namespace Obnevio.EmailArchive
{
    public interface ITimerFactory
    {
        ITimer Create(long interval, ElapsedEventHandler handler, bool autoreset);
    }
}

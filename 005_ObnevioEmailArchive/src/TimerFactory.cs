/*
 * Builds a configured timer behind the ITimer interface, attaching the handler before returning
 * it; the timer is not started, so the caller must call Start.
 */
using System.Timers;

namespace Obnevio.EmailArchive
{
    class TimerFactory : ITimerFactory
    {
        public ITimer Create(long interval, ElapsedEventHandler handler, bool autoreset)
        {
            WrappedTimer result = new WrappedTimer();
            result.Interval = interval;
            result.Elapsed += handler;
            result.AutoReset = autoreset;
            return result;
        }
    }
}

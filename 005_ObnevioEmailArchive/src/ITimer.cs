/*
 * Timer abstraction with the start, stop, interval, auto-reset and Elapsed members of
 * System.Timers.
 */
using System.Timers;

namespace Obnevio.EmailArchive
{
    public interface ITimer
    {
        void Start();
        void Stop();
        void Dispose();

        double Interval { get; set; }
        bool AutoReset { get; set; }
        event ElapsedEventHandler Elapsed;
    }
}

// Stand-in for Obnevio.RepositoryAccess.Common (the repository client's value types): a time of day as stored in time fields.
using System.Globalization;

namespace Obnevio.RepositoryAccess.Common
{
    /// <summary>
    /// A time of day without a date, the value of a time field.
    /// </summary>
    public struct TimeOfDay
    {
        public TimeOfDay(int hour, int minute, int second) : this(hour, minute, second, 0)
        {
        }

        public TimeOfDay(int hour, int minute, int second, int millisecond)
        {
            Hour = hour;
            Minute = minute;
            Second = second;
            Millisecond = millisecond;
        }

        public int Hour { get; }
        public int Minute { get; }
        public int Second { get; }
        public int Millisecond { get; }

        /// <summary>
        /// Formats the time as a DateTime format string would on any day.
        /// </summary>
        public string ToString(string format)
        {
            return new System.DateTime(2000, 1, 1, Hour, Minute, Second, Millisecond).ToString(format, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}.{3:000}", Hour, Minute, Second, Millisecond);
        }
    }
}

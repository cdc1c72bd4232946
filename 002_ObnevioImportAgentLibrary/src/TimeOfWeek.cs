/*
 * A day of the week plus hour and minute, shown in a localized format and saved as TimeSpan text.
 */
using System;

namespace Obnevio.ImportAgent.Library
{
    public class TimeOfWeek
    {
        public DayOfWeek day = DayOfWeek.Sunday;
        public int hour = 0;
        public int minute = 0;

        public TimeOfWeek(DayOfWeek day, int hour, int minute)
        {
            this.day = day;
            this.hour = hour;
            this.minute = minute;
        }

        public override string ToString()
        {
            DateTime t = new DateTime(1, 1, 1, this.hour, this.minute, 0);
            return string.Format(Resources.ResMan.GetString("TimeOfWeek"), ScheduleSegment.DayToString(day), t.ToShortTimeString());
        }

        public string GetSaveString()
        {
            // Tuesday 09:05 becomes TimeSpan(2, 9, 5, 0), saved as "2.09:05:00"; Sunday has no day
            // part, "09:05:00". Parse reads Days, Hours and Minutes back.
            TimeSpan ts = new TimeSpan((int)day, hour, minute, 0);
            return ts.ToString();
        }

        public static TimeOfWeek Parse(string s)
        {
            TimeSpan ts = TimeSpan.Parse(s);
            return new TimeOfWeek((DayOfWeek)ts.Days, ts.Hours, ts.Minutes);
        }
    }
}

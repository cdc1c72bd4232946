/*
 * Holds a weekly schedule as an ordered list of ScheduleSegment ranges, each running between two
 * TimeOfWeek points, and converts it to and from a flat save string. GetSaveString writes each
 * segment as from===to followed by |||, with each point written by TimeOfWeek.GetSaveString, and
 * Parse reverses this by splitting first on ||| and then on ===. IsWithinSegment turns day, hour
 * and minute into minutes counted from Sunday 00:00 and handles ranges that wrap past the end of
 * the week. Display text comes from the Resources resource manager, so ToString output follows the
 * current UI culture.
 */
using System;
using System.Collections;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// Implements IList by forwarding every member to a private ArrayList; Add and Insert cast
    /// their argument to ScheduleSegment, so passing anything else to them throws
    /// InvalidCastException.
    /// </summary>
    public class Schedule : IList
    {
        private ArrayList ScheduleSegments = new ArrayList();

        public Schedule()
        {
        }

		#region IList Members

        public bool IsReadOnly { get { return false; } }
        public object this[int index] { get { return ScheduleSegments[index]; } set { ScheduleSegments[index] = value; } }
        public void RemoveAt(int index) { ScheduleSegments.RemoveAt(index); }
        public void Insert(int index, Object value) { ScheduleSegments.Insert(index, (ScheduleSegment)value); }
        public void Remove(object value) { ScheduleSegments.Remove(value); }
        public bool Contains(object value) { return ScheduleSegments.Contains(value); }
        public void Clear() { ScheduleSegments.Clear(); }
        public int IndexOf(object value) { return ScheduleSegments.IndexOf(value); }
        public int Add(object value) { return ScheduleSegments.Add((ScheduleSegment)value); }

		#endregion

        #region ICollection Members

        public bool IsFixedSize { get { return ScheduleSegments.IsFixedSize; } }
        public bool IsSynchronized { get { return ScheduleSegments.IsSynchronized; } }
        public int Count { get { return ScheduleSegments.Count; } }
        public void CopyTo(Array array, int index) { ScheduleSegments.CopyTo(array, index); }
        public Object SyncRoot { get { return ScheduleSegments.SyncRoot; } }

		#endregion

		#region IEnumerable Members

        public IEnumerator GetEnumerator() { return ScheduleSegments.GetEnumerator(); }

		#endregion

        /// <summary>
        /// Joins the segments' display text with "; " and no trailing separator, so two segments
        /// give "A; B" and an empty schedule gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string returnVal = "";
            for (int n = 0; n < ScheduleSegments.Count; n++)
            {
                returnVal += ScheduleSegments[n].ToString();
                if (n != ScheduleSegments.Count-1)
                {
                    returnVal += "; ";
                }
            }
            return returnVal;
        }


        /// <summary>
        /// Every segment is followed by the delimiter, including the last, so a Monday 09:00 to
        /// 17:00 segment saves as "1.09:00:00===1.17:00:00|||" and an empty schedule saves as an
        /// empty string.
        /// </summary>
        public string GetSaveString()
        {
            string retVal = "";
            foreach (ScheduleSegment ss in ScheduleSegments)
            {
                retVal += string.Format("{0}|||", ss.GetSaveString());
            }
            return retVal;
        }
        /// <summary>
        /// A null or empty string gives an empty schedule. A trailing ||| leaves an empty remainder
        /// that ends the loop, but an empty piece between two delimiters reaches
        /// ScheduleSegment.Parse and throws there.
        /// </summary>
        public static Schedule Parse(string s)
        {
            Schedule retSchedule = new Schedule();
            while (s != null && s.Length > 0)
            {
                int delim = s.IndexOf("|||", 0);
                if (delim >= 0)
                {
                    retSchedule.Add(ScheduleSegment.Parse(s.Substring(0, delim)));
                    // Drops the piece and its three-character delimiter so the next pass starts at
                    // the following segment.
                    s = s.Remove(0, delim + 3);
                }
                else
                {
                    // Text after the last delimiter is still parsed as a segment, so input without
                    // a trailing ||| is accepted.
                    retSchedule.Add(ScheduleSegment.Parse(s));
                    s = "";
                }
            }
            return retSchedule;
        }
    }

    /// <summary>
    /// A range between two TimeOfWeek points; both default to Sunday 00:00 when the parameterless
    /// constructor is used. IsSelected is not part of the save string.
    /// </summary>
    public class ScheduleSegment
    {
        public TimeOfWeek twFrom = new TimeOfWeek(DayOfWeek.Sunday, 0, 0);
        public TimeOfWeek twTo = new TimeOfWeek(DayOfWeek.Sunday, 0, 0);
        public bool IsSelected { get; set; } = false;

        public ScheduleSegment(TimeOfWeek from, TimeOfWeek to)
        {
            twFrom = from;
            twTo = to;
        }
        public ScheduleSegment()
        {
        }

        /// <summary>
        /// Numbers the days 0 to 6 from Sunday, giving the day offset that IsWithinSegment
        /// multiplies by 1440 minutes.
        /// </summary>
        private static int DayToInt(DayOfWeek day)
        {
            switch (day)
            {
                case DayOfWeek.Sunday: return 0;
                case DayOfWeek.Monday: return 1;
                case DayOfWeek.Tuesday: return 2;
                case DayOfWeek.Wednesday: return 3;
                case DayOfWeek.Thursday: return 4;
                case DayOfWeek.Friday: return 5;
                case DayOfWeek.Saturday: return 6;
                default: throw new ArgumentException("day must be a valid DayOfWeek", nameof(day));
            }
        }
        public static string DayToString(DayOfWeek day)
        {
            switch (day)
            {
                case DayOfWeek.Sunday: return Resources.ResMan.GetString("Sunday");
                case DayOfWeek.Monday: return Resources.ResMan.GetString("Monday");
                case DayOfWeek.Tuesday: return Resources.ResMan.GetString("Tuesday");
                case DayOfWeek.Wednesday: return Resources.ResMan.GetString("Wednesday");
                case DayOfWeek.Thursday: return Resources.ResMan.GetString("Thursday");
                case DayOfWeek.Friday: return Resources.ResMan.GetString("Friday");
                case DayOfWeek.Saturday: return Resources.ResMan.GetString("Saturday");
                default: throw new ArgumentException("day must be a valid DayOfWeek", nameof(day));
            }
        }
        /// <summary>
        /// Compares against the localized day names from the resource manager with
        /// culture-sensitive CompareTo, so the input must match the current UI culture's text
        /// exactly; a null strDay throws NullReferenceException and an unmatched name throws
        /// ArgumentException.
        /// </summary>
        public static DayOfWeek StringToDay(string strDay)
        {
            if (strDay.CompareTo(Resources.ResMan.GetString("Sunday")) == 0) return DayOfWeek.Sunday;
            if (strDay.CompareTo(Resources.ResMan.GetString("Monday")) == 0) return DayOfWeek.Monday;
            if (strDay.CompareTo(Resources.ResMan.GetString("Tuesday")) == 0) return DayOfWeek.Tuesday;
            if (strDay.CompareTo(Resources.ResMan.GetString("Wednesday")) == 0) return DayOfWeek.Wednesday;
            if (strDay.CompareTo(Resources.ResMan.GetString("Thursday")) == 0) return DayOfWeek.Thursday;
            if (strDay.CompareTo(Resources.ResMan.GetString("Friday")) == 0) return DayOfWeek.Friday;
            if (strDay.CompareTo(Resources.ResMan.GetString("Saturday")) == 0) return DayOfWeek.Saturday;
            throw new ArgumentException("day must be a valid day of the week", nameof(strDay));
        }

        /// <summary>
        /// Both ends are inclusive. Example: Monday 09:00 to Monday 17:00 gives minFrom 1980 and
        /// minTo 2460; Monday 12:00 (2160) is inside, while Sunday 10:00 (600) is raised to 10680
        /// and falls above minTo.
        /// </summary>
        public bool IsWithinSegment(TimeOfWeek tw)
        {
            int minFrom = twFrom.minute + twFrom.hour * 60 + DayToInt(twFrom.day) * 24 * 60;
            int minTo = twTo.minute + twTo.hour * 60 + DayToInt(twTo.day) * 24 * 60;
            int minTest = tw.minute + tw.hour * 60 + DayToInt(tw.day) * 24 * 60;
            // An end earlier in the week than the start means the range crosses Saturday into
            // Sunday, so the end moves forward one week (10080 minutes). Saturday 22:00 (9960) to
            // Sunday 02:00 (120) becomes 9960 to 10200.
            if (minTo < minFrom)
            {
                minTo += 10080;
            }
            // Test times before the start are moved into the following week as well, so Sunday
            // 01:00 (60) becomes 10140 and lands inside the wrapped range above.
            if (minTest < minFrom)
            {
                minTest += 10080;
            }

            if (minTest < minFrom) return false;
            if (minTest > minTo) return false;

            return true;
        }

        public override string ToString()
        {
            // The resource string supplies the layout; twFrom and twTo are formatted by
            // TimeOfWeek.ToString.
            return string.Format(Resources.ResMan.GetString("ScheduleSegment"), twFrom, twTo);
        }
        public string GetSaveString()
        {
            return string.Format("{0}==={1}", twFrom.GetSaveString(), twTo.GetSaveString());
        }
        /// <summary>
        /// Splits at the first "===" only; a missing delimiter throws a plain Exception carrying
        /// the localized ScheduleSegmentParseError message, and bad time text throws from
        /// TimeOfWeek.Parse.
        /// </summary>
        public static ScheduleSegment Parse(string s)
        {
            string strFrom;
            string strTo;

            int delim = s.IndexOf("===", 0);
            if (delim >= 0)
            {
                strFrom = s.Substring(0, delim);
                s = s.Remove(0, delim + 3);
            }
            else
            {
                throw new Exception(Resources.ResMan.GetString("ScheduleSegmentParseError"));
            }
            strTo = s;

            return new ScheduleSegment(TimeOfWeek.Parse(strFrom), TimeOfWeek.Parse(strTo));
        }
    }
}

/*
 * Turns a boxed repository value into invariant-culture text, picking the format from the value's
 * exact runtime type. The result does not change with the user's regional settings.
 */
using System;
using System.Globalization;
using Obnevio.RepositoryAccess.Common;

namespace Obnevio.ImportAgent.Config.Utils
{
    /// <summary>
    /// Utils for Repository Access
    /// </summary>
    public sealed class RAUtil
    {
        //Turn a repository value to a string
        public static string ValueToString(object value)
        {
            // Null gives an empty string, and so does any type not listed below. The checks
            // compare exact types, so a boxed float, byte or ulong also gives "".
            if (value == null)
                return "";

            Type type = value.GetType();
            if (type == typeof(string))
            {
                return (string)value;
            }
            else if (type == typeof(DateTime))
            {
                // The "r" pattern writes the RFC 1123 form and appends GMT without converting the
                // value.
                return ((DateTime)value).ToString("r", CultureInfo.InvariantCulture);
            }
            else if (type == typeof(TimeOfDay))
            {
                TimeOfDay tod = (TimeOfDay)value;
                // Whole seconds drop the fraction. 7 h 5 min 3 s gives "07:05:03", and with 40 ms
                // more it gives "07:05:03.040".
                if (tod.Millisecond == 0)
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", (object)tod.Hour, (object)tod.Minute, (object)tod.Second);
                }
                return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}.{3:000}", (object)tod.Hour, (object)tod.Minute, (object)tod.Second, (object)tod.Millisecond);
            }
            else if (type == typeof(double))
            {
                return ((double)value).ToString("g", CultureInfo.InvariantCulture);
            }
            else if (type == typeof(decimal))
            {
                return ((decimal)value).ToString("g", CultureInfo.InvariantCulture);
            }
            else if (type == typeof(long))
            {
                return ((long)value).ToString("g", CultureInfo.InvariantCulture);
            }
            else if (type == typeof(uint))
            {
                return ((uint)value).ToString("g", CultureInfo.InvariantCulture);
            }
            else if (type == typeof(int))
            {
                return ((int)value).ToString("g", CultureInfo.InvariantCulture);
            }
            else if (type == typeof(ushort))
            {
                return ((ushort)value).ToString("g", CultureInfo.InvariantCulture);
            }
            else if (type == typeof(short))
            {
                return ((short)value).ToString("g", CultureInfo.InvariantCulture);
            }
            else if (type == typeof(byte[]))
            {
                // Base64 with no line breaks, whatever the array length.
                return Convert.ToBase64String((byte[])value, Base64FormattingOptions.None);
            }
            return "";
        }
    }
}

/*
 * Turns a repository value into an invariant-culture string by matching its exact runtime type;
 * null and any unlisted type, such as float, byte or bool, give an empty string.
 */
using System;
using System.Globalization;
using Obnevio.RepositoryAccess;
using Common = Obnevio.RepositoryAccess.Common;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    /// <summary>
    /// A class used to help the handling of repository access object stuffs.
    /// </summary>
    public sealed class RAUtil
    {
        /// <summary>
        /// Converts a repository access value to string.
        /// </summary>
        /// <param name="value">The value that needs to convert to string</param>
        /// <returns>Return the string representation of this value.</returns>
        public static string ValueToString(object value)
        {
            if (value == null)
            {
                return "";
            }

            // The comparisons are by exact type, so a derived type matches no branch; a boxed
            // nullable arrives as its underlying type.
            Type valueTye = value.GetType();

            if (valueTye == typeof(string))
            {
                return (string)value;
            }
            else if (valueTye == typeof(DateTime))
            {
                // The "r" pattern is RFC 1123 and is fixed regardless of culture.
                return ((DateTime)value).ToString("r", CultureInfo.InvariantCulture);
            }
            else if (valueTye == typeof(Common.TimeOfDay))
            {
                Common.TimeOfDay time = (Common.TimeOfDay)value;

                // Milliseconds appear only when non-zero: 9:05:03 gives "09:05:03", and with 250
                // ms it gives "09:05:03.250".
                if (time.Millisecond == 0)
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", time.Hour, time.Minute, time.Second);
                }
                else
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}.{3:000}", time.Hour, time.Minute, time.Second, time.Millisecond);
                }
            }
            else if (valueTye == typeof(double))
            {
                // "g" with the invariant culture always uses '.' as the decimal separator, so
                // 1234.5 gives "1234.5" whatever the user's locale.
                return ((double)value).ToString("g", CultureInfo.InvariantCulture);
            }
            else if (valueTye == typeof(decimal))
            {
                return ((decimal)value).ToString("g", CultureInfo.InvariantCulture);
            }
            else if (valueTye == typeof(long))
            {
                return ((long)value).ToString("g", CultureInfo.InvariantCulture);
            }
            else if (valueTye == typeof(uint))
            {
                return ((uint)value).ToString("g", CultureInfo.InvariantCulture);
            }
            else if (valueTye == typeof(int))
            {
                return ((int)value).ToString("g", CultureInfo.InvariantCulture);
            }
            else if (valueTye == typeof(ushort))
            {
                return ((ushort)value).ToString("g", CultureInfo.InvariantCulture);
            }
            else if (valueTye == typeof(short))
            {
                return ((short)value).ToString("g", CultureInfo.InvariantCulture);
            }
            else if (valueTye == typeof(byte[]))
            {
                // Byte arrays become Base64, for example {1, 2, 3} gives "AQID".
                return Convert.ToBase64String((byte[])value);
            }

            return "";
        }
    }
}

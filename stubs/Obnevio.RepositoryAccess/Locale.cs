// Stand-in for Obnevio.RepositoryAccess (the document repository client): the locale that formats token values.
using System;
using System.Globalization;
using System.Text;
using Obnevio.RepositoryAccess.Common;

namespace Obnevio.RepositoryAccess
{
    /// <summary>
    /// Formats values with patterns in the repository's (ICU) letters.
    /// </summary>
    public interface ILfLocale
    {
        string LocaleName { get; }

        string FormatCustom(object value, string format);
    }

    /// <summary>
    /// The locale of this machine's current culture.
    /// </summary>
    public class OfflineLocale : ILfLocale, IDisposable
    {
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

        public string LocaleName
        {
            get { return _culture.Name; }
        }

        /// <summary>
        /// Dates and times take ICU letters (E day name, G era, a AM/PM); numbers take .NET number patterns.
        /// </summary>
        public string FormatCustom(object value, string format)
        {
            if (value is TimeOfDay time)
            {
                value = DateTime.Today.Add(new TimeSpan(0, time.Hour, time.Minute, time.Second, time.Millisecond));
            }
            if (value is DateTime date)
            {
                return date.ToString(format == null ? null : ToNetPattern(format), _culture);
            }
            return value is IFormattable formattable ? formattable.ToString(format, _culture) : Convert.ToString(value, _culture);
        }

        private static string ToNetPattern(string pattern)
        {
            StringBuilder output = new StringBuilder();
            bool quoted = false;
            foreach (char c in pattern)
            {
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                output.Append(quoted ? c.ToString() : c == 'E' ? "d" : c == 'G' ? "g" : c == 'a' ? "tt" : c.ToString());
            }
            // ICU "EEE"/"EEEE" became "ddd"/"dddd"; the single era "G" became "g".
            return output.ToString().Replace("tttt", "tt");
        }

        public void Dispose()
        {
        }
    }
}

// Stand-in for Obnevio.I18n (the maker's locale library): a locale looked up by name over CultureInfo.
using System;
using System.Globalization;

namespace Obnevio.I18n
{
    /// <summary>
    /// A locale found by its name ("en-US").
    /// </summary>
    public sealed class Locale : IDisposable
    {
        private readonly CultureInfo _culture;

        private Locale(CultureInfo culture)
        {
            _culture = culture;
        }

        public static Locale CreateFromName(string name)
        {
            return new Locale(CultureInfo.GetCultureInfo(name ?? ""));
        }

        public int Lcid
        {
            get { return _culture.LCID; }
        }

        public void Dispose()
        {
        }
    }
}

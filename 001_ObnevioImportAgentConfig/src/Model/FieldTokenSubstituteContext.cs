/*
 * Supplies runtime values for mapping tokens. Date, time and date-time tokens format the current
 * local time with the current thread's culture. Username reads the profile given at construction,
 * and Count reads a stored count. Each handled token returns true with its value, and any other
 * token type sets value to null and returns false.
 */
using Obnevio.ImportAgent.Library;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Obnevio.ImportAgent.Config.Model
{
    /// <summary>
    /// Token substitute context used for field mapping
    /// </summary>
    public sealed class FieldTokenSubstituteContext : IIATokenSubstituteContext
    {
        private IProfileInfo _profile;

        public FieldTokenSubstituteContext(IProfileInfo profile)
        {
            _profile = profile;
        }

        public bool GetIATokenValue(Token.Type type, out object value)
        {
            switch (type)
            {
                case Token.Type.DateTime:
                    value = DateTime.Now.ToString("G", Thread.CurrentThread.CurrentCulture);
                    return true;

                case Token.Type.Date:
                    value = DateTime.Now.ToString("d", Thread.CurrentThread.CurrentCulture);
                    return true;

                case Token.Type.Time:
                    value = DateTime.Now.ToString("T", Thread.CurrentThread.CurrentCulture);
                    return true;

                case Token.Type.Username:
                    value = _profile.UserName;
                    return true;

                case Token.Type.Count:
                    // The stored count arrives as a string. int.Parse throws on null or
                    // non-numeric text, so a bad stored count ends the call with an exception and
                    // does not return false.
                    string count = Persistence.LoadCount();
                    value = int.Parse(count);
                    return true;

                default:
                    value = null;
                    return false;
            }
        }
    }
}

using System;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// DIrectory Token Substitute Coontext for Import Agent
    /// Allows user to resolve directory tokens which do not depend on any particular fileinfo
    /// </summary>
    public sealed class IADirecotryTokenSubstituteContext : IIATokenSubstituteContext
    {
        #region Private Variables
        private string _monitorDirectory;
        private DateTime _now;
        #endregion Private Variables

        #region Public Constructors

        /// <summary>
        /// Constructor for Directory Token Substitute Context
        /// </summary>
        /// <param name="monitorDirectory"></param>
        public IADirecotryTokenSubstituteContext(string monitorDirectory)
        {
            _monitorDirectory = monitorDirectory;
            // The clock is read once at construction so Date, Time and DateTime tokens agree with
            // each other for the whole life of this context.
            _now = DateTime.Now;
        }

        #endregion Public Constructors

        #region IIATokenSubstituteContext Members

        /// <summary>
        /// Non-file based tokens are resolved: Current Date, Current Time, Current Date & Time, Monitord Directory, Empty Subdirectory
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns>returns true if token type's value is resolved</returns>
        public bool GetIATokenValue(Token.Type type, out object value)
        {
            switch (type)
            {
                case Token.Type.Date:
                    value = new DateTime(_now.Year, _now.Month, _now.Day);
                    return true;
                case Token.Type.Time:
                    value = new Obnevio.RepositoryAccess.Common.TimeOfDay(_now.Hour, _now.Minute, _now.Second);
                    return true;
                case Token.Type.DateTime:
                    value = _now;
                    return true;
                case Token.Type.MonitoredDirectory:
                case Token.Type.LegacyMonitoredDirectory:
                    value = _monitorDirectory;
                    return true;
                // With no file there is no path below the monitored directory, so Subdirectory
                // always resolves to an empty string.
                case Token.Type.Subdirectory:
                    value = "";
                    return true;
            }
            value = null;
            return false;
        }

        #endregion IIATokenSubstituteContext Members
    }
}

using System;
using System.Runtime.InteropServices;

namespace Obnevio.ImportAgent.Config.Utils
{
    /// <summary>
    /// Windows log-on calls used to sign in as a "domain\user" account before a repository log-in.
    /// </summary>
    internal static class Methods
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, ref IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        public static bool LogonUser(string user, string domain, string password, ref IntPtr token)
        {
            // False means the log-on failed; because SetLastError is set,
            // Marshal.GetLastWin32Error gives the reason.
            return LogonUser(user, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref token);
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Windows log-on calls used to sign in a domain user for a repository log-in.
    /// </summary>
    internal static class Methods
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", EntryPoint = "LogonUserW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool NativeLogonUser(string user, string domain, string password, int logonType, int logonProvider, ref IntPtr token);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool NativeCloseHandle(IntPtr handle);

        public static bool LogonUser(string user, string domain, string password, ref IntPtr token)
        {
            return NativeLogonUser(user, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref token);
        }

        /// <summary>
        /// A zero handle (no log-on happened) is left alone.
        /// </summary>
        public static bool CloseHandle(IntPtr handle)
        {
            return handle == IntPtr.Zero || NativeCloseHandle(handle);
        }
    }
}

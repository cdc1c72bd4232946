/*
 * Declares the Win32 calls that log on a Windows account and close the handle that results. The
 * wrapper fixes interactive logon with the default provider; the caller must pass the returned
 * token to CloseHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace Obnevio.EmailArchive.Utils
{
    public static class Methods
    {
        /// <summary>
        /// Values follow the Win32 logon-type constants: NETWORK through SERVICE are 3 to 5, and
        /// after UNLOCK = 7 come NETWORK_CLEARTEXT = 8 and NEW_CREDENTIALS = 9.
        /// </summary>
        public enum LogonType
        {
            INTERACTIVE = 2,
            NETWORK,
            BATCH,
            SERVICE,
            UNLOCK = 7,
            NETWORK_CLEARTEXT,
            NEW_CREDENTIALS
        };

        public enum LogonProvider
        {
            DEFAULT = 0,
            WINNT35,
            WINNT40,
            WINNT50
        };

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Boolean CloseHandle(IntPtr hHandle); // handle to open access token

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern Boolean LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
                                               LogonType dwLogonType, LogonProvider dwLogonProvider, out IntPtr phToken);

        public static Boolean LogonUser(string userName, string domainName, string password, out IntPtr phToken)
        {
            return LogonUser(userName, domainName, password, LogonType.INTERACTIVE, LogonProvider.DEFAULT, out phToken);
        }
    }
}

namespace Obnevio.EmailArchive.ConfigUtility.Native
{
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Principal;

    /// <summary>
    /// An enum representing the possible logon provider values.
    /// </summary>
    public enum LogonProvider
    {
        /// <summary>
        /// Use the standard logon provider for the system.
        /// The default security provider is negotiate, unless you pass NULL for the domain name and the user name
        /// is not in UPN format. In this case, the default provider is NTLM.
        /// <para>
        /// Windows 2000/NT:   The default security provider is NTLM.
        /// </para>
        /// </summary>
        DEFAULT = 0, // default for platform (use this!)

        /// <summary>
        /// Windows 2000/NT: Use the Windows NT 3.5 logon provider.
        /// </summary>
        WINNT35 = 1, // sec_winnt

        /// <summary>
        /// Windows 2000/NT: Use the NTLM logon provider.
        /// </summary>
        WINNT40 = 2, // sec_winnt

        /// <summary>
        /// Windows 2000/NT: Use the negotiate logon provider.
        /// </summary>
        WINNT50 = 3 // sec_winnt
    }

    /// <summary>
    /// An enum representing the possible logon type values.
    /// </summary>
    public enum LogonType
    {
        /// <summary>
        /// This logon type is intended for users who will be interactively using the computer, such as a user being logged
        /// on by a terminal server, remote shell, or similar process. This logon type has the additional expense of caching
        /// logon information for disconnected operations; therefore, it is inappropriate for some client/server applications,
        /// such as a mail server.
        /// </summary>
        INTERACTIVE = 2,

        /// <summary>
        /// This logon type is intended for high performance servers to authenticate plaintext passwords.
        ///
        /// The LogonUser function does not cache credentials for this logon type.
        /// </summary>
        NETWORK = 3,

        /// <summary>
        /// This logon type is intended for batch servers, where processes may be executing on behalf of a user without
        /// their direct intervention. This type is also for higher performance servers that process many plaintext
        /// authentication attempts at a time, such as mail or Web servers.
        ///
        /// The LogonUser function does not cache credentials for this logon type.
        /// </summary>
        BATCH = 4,

        /// <summary>
        /// Indicates a service-type logon. The account provided must have the service privilege enabled.
        /// </summary>
        SERVICE = 5,

        /// <summary>
        /// <para>GINA DLL logon uses this type (Windows 2000/NT). The new logon session has the same local identifier
        /// as the current process.</para>
        /// <para>Windows 2000/NT:   This logon type is for GINA DLLs that log on users who will be interactively using the
        /// computer. This logon type can generate a unique audit record that shows when the workstation was unlocked.</para>
        /// </summary>
        UNLOCK = 7,

        /// <summary>
        /// Windows 2000/NT: This logon type preserves the name and password in the authentication package, which allows
        /// the server to make connections to other network servers while impersonating the client. A server can accept
        /// plaintext credentials from a client, call LogonUser, verify that the user can access the system across the network,
        /// and still communicate with other servers.
        /// </summary>
        NETWORK_CLEARTEXT = 8,

        /// <summary>
        /// Windows 2000/NT: This logon type allows the caller to clone its current token and specify new credentials for
        /// outbound connections. The new logon session has the same local identifier but uses different credentials for other
        /// network connections.
        ///
        /// NOTE: This logon type is supported only by the <see cref="LogonProvider.WINNT50"/> logon provider.
        /// NOTE: Windows XP/2000/NT:  This logon type is not supported.
        /// </summary>
        NEW_CREDENTIALS = 9
    }
}

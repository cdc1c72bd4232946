/*
 * Declares Win32 imports used by the configuration utility to post window messages, register a
 * message id, and obtain and release a logon token for a user's credentials.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Obnevio.EmailArchive.ConfigUtility.Native;

/// <summary>
/// Methods imported from other libraries.
/// </summary>
public static class Methods
{
    /// <summary>
    /// Queues the message and returns without waiting for it to be handled; false means the post
    /// failed.
    /// </summary>
    [DllImport("user32", EntryPoint = "PostMessage")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool PostMessage(IntPtr hwnd, uint msg, IntPtr wparam, IntPtr lparam);

    [DllImport("User32.Dll", EntryPoint = "RegisterWindowMessage")]
    public static extern uint RegisterWindowMessage([MarshalAs(UnmanagedType.LPTStr)] string lpString);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool CloseHandle(IntPtr hHandle);

    /// <summary>
    /// SetLastError lets a caller read the Win32 error code through Marshal.GetLastWin32Error when
    /// this returns false.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool LogonUser(
        string lpszUsername,
        string? lpszDomain,
        string lpszPassword,
        LogonType dwLogonType,
        LogonProvider dwLogonProvider,
        out IntPtr phToken);

    /// <summary>
    /// https://www.pinvoke.net/default.aspx/advapi32.logonuser
    /// </summary>
    public static bool LogonUser(
        string userName,
        string? domainName,
        string password,
        out IntPtr phToken)
    {
        // Sets the logon type and provider to the INTERACTIVE and DEFAULT members; a token
        // returned here must later be released with CloseHandle.
        return LogonUser(userName, domainName, password, LogonType.INTERACTIVE, LogonProvider.DEFAULT, out phToken);
    }

}

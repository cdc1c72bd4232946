// Stands in, for tests under Mono only, for the part of WPF's PresentationFramework that the
// configuration programs' view models touch on the tested paths: the Application and Window types
// they hold, and the message box. The message box stands in for the user: it records each message
// and answers with Answer (set by a test), or else with the default button.
using System.Collections.Generic;
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    /// <summary>
    /// The program object; only its main window is kept.
    /// </summary>
    public class Application
    {
        public static Application Current { get; private set; }

        public Application()
        {
            Current = this;
        }

        public Window MainWindow { get; set; }

        protected virtual void OnStartup(StartupEventArgs e)
        {
        }
    }

    /// <summary>
    /// The start arguments.
    /// </summary>
    public class StartupEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A window that is never shown.
    /// </summary>
    public class Window
    {
        public Window Owner { get; set; }

        public bool IsClosed { get; private set; }

        public void Close()
        {
            IsClosed = true;
        }
    }

    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4
    }

    public enum MessageBoxImage
    {
        None = 0,
        Error = 16,
        Question = 32,
        Warning = 48,
        Information = 64
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    [Flags]
    public enum MessageBoxOptions
    {
        None = 0,
        RightAlign = 0x80000,
        RtlReading = 0x100000
    }

    /// <summary>
    /// Records the messages shown and answers in the user's place.
    /// </summary>
    public static class MessageBox
    {
        public static readonly List<string> Shown = new List<string>();

        public static MessageBoxResult Answer = MessageBoxResult.None;

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            Shown.Add(messageBoxText);
            return Answer == MessageBoxResult.None ? defaultResult : Answer;
        }
    }
}

using System;

namespace Obnevio.EmailArchive.ConfigUtility.Commands
{
    /// <summary>
    /// Command of the main window's buttons and menus and of the dialogs it opens; a null canExecute leaves it always enabled.
    /// </summary>
    public class MainWindowCommand : CommandBase<MainWindowCommand>
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MainWindowCommand() : this(null) { }
        public MainWindowCommand(Action execute) : this(execute, null) { }
        public MainWindowCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException("execute");
            _canExecute = canExecute;
        }

        public override void Execute(object parameter)
        {
            _execute();
        }

        public override bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }
    }
}

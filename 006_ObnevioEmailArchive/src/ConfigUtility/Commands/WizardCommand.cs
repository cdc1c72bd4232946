using System;

namespace Obnevio.EmailArchive.ConfigUtility.Commands
{
    /// <summary>
    /// Command of the profile dialog and its tabs; a null canExecute leaves it always enabled.
    /// </summary>
    public class WizardCommand : CommandBase<WizardCommand>
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public WizardCommand() : this(null) { }
        public WizardCommand(Action execute) : this(execute, null) { }
        public WizardCommand(Action execute, Func<bool> canExecute)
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

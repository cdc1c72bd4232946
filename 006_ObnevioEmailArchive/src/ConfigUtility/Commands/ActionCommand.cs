using System;

namespace Obnevio.EmailArchive.ConfigUtility.Commands
{
    /// <summary>
    /// Command that wraps a delegate. Without a canExecute delegate it is always enabled.
    /// </summary>
    public class ActionCommand : CommandBase<ActionCommand>
    {
        private readonly Action<object> _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// The parameterless constructor passes an action that does nothing. This is used by
        /// CommandBase.ProvideValue, which calls new T().
        /// </summary>
        public ActionCommand() : this(_ => { })
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="execute">the action</param>
        public ActionCommand(Action<object> execute) : this(execute, null)
        {
        }

        /// <summary>
        /// Constructor with can execte paramter
        /// </summary>
        /// <param name="execute">the action</param>
        /// <param name="canExecute">the func</param>
        public ActionCommand(Action<object> execute, Func<bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Invoke execute
        /// </summary>
        /// <param name="parameter">parameter object</param>
        public override void Execute(object parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// can execute
        /// </summary>
        /// <param name="parameter">the parameter</param>
        /// <returns>true when no can execute or can execute execute</returns>
        public override bool CanExecute(object parameter)
        {
            // Availability is re-checked whenever WPF raises RequerySuggested, through the base
            // CanExecuteChanged.
            return _canExecute == null || _canExecute.Invoke();
        }
    }
}

/*
 * Lets XAML use a command class as a markup extension: ProvideValue hands out one lazily created
 * instance per command type, and ConfigCommand wraps an Action with an optional Func<bool>.
 */
using System;
using System.Windows.Input;
using System.Windows.Markup;

namespace Obnevio.ImportAgent.Config.WPF
{
    public abstract class CommandBase<T> : MarkupExtension, ICommand where T : class, ICommand, new()
    {
        /// <summary>
        /// Because this static lives in a generic type, each T has its own single instance, shared
        /// by every XAML use of that extension.
        /// </summary>
        private static T command;

        /// <summary>
        /// Handlers go to CommandManager.RequerySuggested, so WPF asks CanExecute again on its own
        /// requery events rather than on events this command raises.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public abstract void Execute(object parameter);
        public abstract bool CanExecute(object parameter);
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (command == null)
            {
                command = new T();
            }
            return command;
        }
    }

    class ConfigCommand : CommandBase<ConfigCommand>
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// ProvideValue uses this parameterless constructor, which gives a no-op command that can
        /// always execute.
        /// </summary>
        public ConfigCommand() : this(() => { }) { }
        public ConfigCommand(Action execute) : this(execute, null) { }
        public ConfigCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        public override void Execute(object parameter)
        {
            _execute();
        }

        public override bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled; the command parameter is ignored.
            return _canExecute == null || _canExecute();
        }
    }
}

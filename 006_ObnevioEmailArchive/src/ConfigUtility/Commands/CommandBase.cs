/*
 * Base for WPF commands that can be used directly as a XAML markup extension. ProvideValue creates
 * T lazily and then hands back that same instance. CanExecuteChanged subscriptions go straight to
 * CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;
using System.Windows.Markup;

namespace Obnevio.EmailArchive.ConfigUtility.Commands
{
    public abstract class CommandBase<T> : MarkupExtension, ICommand where T : class, ICommand, new()
    {
        public abstract void Execute(object parameter);
        public abstract bool CanExecute(object parameter);
        /// <summary>
        /// Static per closed generic type, so every XAML use of the same T shares one instance.
        /// </summary>
        private static T command;
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (command == null)
            {
                command = new T();
            }
            return command;
        }
    }
}

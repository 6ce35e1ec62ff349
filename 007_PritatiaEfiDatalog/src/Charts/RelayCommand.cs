/*
 * Adapts a pair of delegates to WPF's ICommand: Execute calls the action, and CanExecute calls the
 * optional predicate, returning true when none is given.
 */
using System;
using System.Windows.Input;

namespace Pritatia.Efi.Datalog.Charts
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null) { throw new ArgumentNullException(nameof(execute)); }

            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Change notification is tied to CommandManager.RequerySuggested, so WPF requeries on its
        /// own input triggers, and RaiseCanExecuteChanged forces a requery of every such command.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }

}

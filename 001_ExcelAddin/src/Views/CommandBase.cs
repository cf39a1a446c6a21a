/*
 * Base class for the add-in's commands: each command is always executable unless it overrides
 * CanExecute, and must override Execute.
 */
using System;
using System.Windows.Input;

namespace ExcelAddin.Views
{
    public abstract class CommandBase : ICommand
    {
        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// WPF re-polls CanExecute on input and focus changes through CommandManager.RequerySuggested.
        /// </summary>
        public virtual event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual void Execute(object parameter)
        {
            // Reached only by a subclass that does not override Execute.
            throw new NotSupportedException();
        }
    }
}

/*
 * Base for WPF commands that are enabled unless CanExecute is overridden and must override
 * Execute.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melrivex.Views
{
    public abstract class CommandBase : ICommand
    {
        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public virtual event EventHandler CanExecuteChanged
        {
            // Subscribing through CommandManager.RequerySuggested lets WPF re-query CanExecute
            // after input or focus changes without the command raising anything itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual void Execute(object parameter)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Turns two typed delegates into a WPF ICommand: the untyped parameter is cast to T before each
 * call, and change notification goes through CommandManager so bindings re-query when WPF raises
 * its own triggers.
 */
using System;
using System.Windows.Input;

namespace SolneTra.PracticeStats.ViewModels
{
    public class MyCommand<T> : ICommand where T : class
    {
        public Predicate<T> CanExecuteDelegate { get; set; }

        public System.Action<T> ExecuteDelegate { get; set; }

        public bool CanExecute(object parameter)
        {
            // With no predicate set, the command is always enabled; a non-null parameter of
            // another type throws InvalidCastException at this cast.
            return (CanExecuteDelegate == null) || CanExecuteDelegate((T)parameter);
        }

        public void Execute(object parameter)
        {
            ExecuteDelegate?.Invoke((T)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}

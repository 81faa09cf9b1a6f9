/*
 * Wraps a required execute delegate and an optional predicate as an ICommand, so a view model can
 * bind actions and their enabled state to WPF controls.
 */
using System;
using System.Windows.Input;

namespace Melvitia.GUICompoment.MVVMCommon
{
    /// <summary>
    /// Command made of delegates. CanExecute is asked again whenever CommandManager requeries, e.g.
    /// after CommandManager.InvalidateRequerySuggested().
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action<object> execute;
        readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Rejected here so Execute can call the delegate without a check.
            if (execute == null)
                throw new ArgumentNullException("execute");
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers go straight to CommandManager.RequerySuggested, so this class raises no
            // event of its own.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command can always run.
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}

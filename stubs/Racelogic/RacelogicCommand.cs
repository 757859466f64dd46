// Stand-in for the maker's library: only the members that the program calls.
using System;
using System.Windows.Input;

namespace Racelogic.Core.Win
{
    /// <summary>
    /// A command whose state is asked again whenever WPF requeries, so
    /// CommandManager.InvalidateRequerySuggested refreshes the buttons bound to it.
    /// </summary>
    public class RacelogicCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public RacelogicCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);
    }
}

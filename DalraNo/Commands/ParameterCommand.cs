using System;
using System.Windows.Input;

namespace DalraNo.Commands
{
    /// <summary>
    /// A command that always can run the given action with its command parameter.
    /// </summary>
    internal class ParameterCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public ParameterCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => _execute((T)parameter!);
    }
}

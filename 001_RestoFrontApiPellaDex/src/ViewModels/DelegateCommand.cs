using System;
using System.Windows.Input;

namespace Resto.Front.Api.PellaDex.ViewModels
{
    /// <summary>
    /// Command over a delegate, with or without the command parameter. It can always execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;

        public DelegateCommand(Action execute) : this(parameter => execute())
        {
        }

        public DelegateCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}

// 替身（stand-in）：MvvmLightLibs（GalaSoft.MvvmLight）在这里的包源中没有，
// 这里只写了本项目调用到的成员：一个执行给定方法的 ICommand。
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : ICommand
    {
        readonly Action execute;

        public RelayCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }

    public class RelayCommand<T> : ICommand
    {
        readonly Action<T> execute;

        public RelayCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Casts directly, so a null parameter with a value-type T throws here; MvvmLight
            // passes default(T) instead.
            execute((T)parameter);
        }
    }
}

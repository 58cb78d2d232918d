// Stand-in for MvvmCross: commands with can-execute (MvvmCross.Commands.MvxCommand, MvxCommand<T>).
using System.Windows.Input;
using MvvmCross.Base;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
        bool CanExecute();
    }

    public interface IMvxCommand<T> : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute(T parameter);
        bool CanExecute(T parameter);
    }

    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>Raised on the main thread.</summary>
        public void RaiseCanExecuteChanged() => MvxMainThread.Run(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));

        /// <summary>
        /// This is a plain cast, so a parameter of another type throws InvalidCastException. The
        /// MvvmCross commands convert the parameter with MakeSafeValue first.
        /// </summary>
        protected static T Cast<T>(object parameter) => parameter == null ? default : (T)parameter;
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute() => _canExecute == null || _canExecute();

        public bool CanExecute(object parameter) => CanExecute();

        public void Execute()
        {
            if (CanExecute())
                _execute();
        }

        public void Execute(object parameter) => Execute();
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand, IMvxCommand<T>
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);

        public bool CanExecute(object parameter) => CanExecute(Cast<T>(parameter));

        public bool CanExecute() => CanExecute(default(T));

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
                _execute(parameter);
        }

        public void Execute(object parameter) => Execute(Cast<T>(parameter));

        public void Execute() => Execute(default(T));
    }
}

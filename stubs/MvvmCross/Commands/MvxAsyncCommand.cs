// Stand-in for MvvmCross: asynchronous commands (MvvmCross.Commands.MvxAsyncCommand, MvxAsyncCommand<T>).
// While one execution runs, CanExecute is false.
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
    }

    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        private int _running;

        protected bool CanStart(Func<bool> canExecute) => _running == 0 && canExecute();

        protected async Task Run(Func<Task> execute)
        {
            if (Interlocked.Increment(ref _running) == 1)
                RaiseCanExecuteChanged();
            try
            {
                await execute();
            }
            finally
            {
                if (Interlocked.Decrement(ref _running) == 0)
                    RaiseCanExecuteChanged();
            }
        }
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// MvvmCross also has an allowConcurrentExecutions flag and an overload that takes a
        /// CancellationToken. This stub has neither, so a call made while one run is active does
        /// nothing, and a run cannot be cancelled.
        /// </summary>
        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute() => CanStart(() => _canExecute == null || _canExecute());

        public bool CanExecute(object parameter) => CanExecute();

        public Task ExecuteAsync(object parameter = null) => CanExecute() ? Run(_execute) : Task.CompletedTask;

        /// <summary>Fire and forget, like an event handler: a failure surfaces as an unhandled exception.</summary>
        public async void Execute() => await ExecuteAsync();

        public void Execute(object parameter) => Execute();
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>, IMvxAsyncCommand
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => CanStart(() => _canExecute == null || _canExecute(parameter));

        public bool CanExecute(object parameter) => CanExecute(Cast<T>(parameter));

        public bool CanExecute() => CanExecute(default(T));

        public Task ExecuteAsync(T parameter) => CanExecute(parameter) ? Run(() => _execute(parameter)) : Task.CompletedTask;

        public Task ExecuteAsync(object parameter = null) => ExecuteAsync(Cast<T>(parameter));

        public async void Execute(T parameter) => await ExecuteAsync(parameter);

        public void Execute(object parameter) => Execute(Cast<T>(parameter));

        public void Execute() => Execute(default(T));
    }
}

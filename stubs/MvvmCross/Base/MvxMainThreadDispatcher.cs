// Stand-in for MvvmCross: the main-thread dispatcher (MvvmCross.Base.IMvxMainThreadAsyncDispatcher).
// Work runs on the main thread's SynchronizationContext when the host has set one, else inline.
namespace MvvmCross.Base
{
    public interface IMvxMainThreadAsyncDispatcher
    {
        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);
        Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true);
    }

    public class MvxMainThreadAsyncDispatcher : IMvxMainThreadAsyncDispatcher
    {
        /// <summary>The dispatcher of the process (the setup registers it).</summary>
        public static MvxMainThreadAsyncDispatcher Instance { get; } = new();

        /// <summary>The main thread's context; set by the host that runs a main loop. Null runs everything inline.</summary>
        public SynchronizationContext MainContext { get; set; }

        internal bool IsOnMainThread => MainContext == null || SynchronizationContext.Current == MainContext;

        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
            => ExecuteOnMainThreadAsync(() =>
            {
                action();
                return Task.CompletedTask;
            }, maskExceptions);

        public async Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true)
        {
            if (IsOnMainThread)
            {
                await Run(action, maskExceptions);
                return;
            }

            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            MainContext.Post(async _ =>
            {
                try
                {
                    await Run(action, maskExceptions);
                    done.SetResult();
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }, null);
            await done.Task;
        }

        private static async Task Run(Func<Task> action, bool maskExceptions)
        {
            try
            {
                await action();
            }
            catch (Exception e) when (maskExceptions)
            {
                System.Diagnostics.Trace.TraceError($"Exception masked on the main thread: {e}");
            }
        }
    }
}

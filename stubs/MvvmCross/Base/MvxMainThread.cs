// Stand-in for MvvmCross: how the stand-in's own types (and its Android layer's) reach the main thread
// through MvxMainThreadAsyncDispatcher.Instance.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MvvmCross.Android")]

namespace MvvmCross.Base
{
    internal static class MvxMainThread
    {
        /// <summary>Runs inline when already on the main thread (or none is set), else posts and returns the pending task.</summary>
        public static Task Run(Action action)
        {
            var dispatcher = MvxMainThreadAsyncDispatcher.Instance;
            if (dispatcher.IsOnMainThread)
            {
                action();
                return Task.CompletedTask;
            }
            return dispatcher.ExecuteOnMainThreadAsync(action);
        }
    }
}

// Stand-in for MvvmCross: how the stand-in's own types reach the main-thread dispatcher
// (the one registered in the IoC container, else MvxMainThreadAsyncDispatcher.Instance).
namespace MvvmCross.Base
{
    internal static class MvxMainThread
    {
        public static IMvxMainThreadAsyncDispatcher Dispatcher
            => Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve<IMvxMainThreadAsyncDispatcher>(out var dispatcher)
                ? dispatcher
                : MvxMainThreadAsyncDispatcher.Instance;

        /// <summary>Runs inline when already on the main thread (or none is set), else posts and returns the pending task.</summary>
        public static Task Run(Action action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher.IsOnMainThread)
            {
                action();
                return Task.CompletedTask;
            }
            return dispatcher.ExecuteOnMainThreadAsync(action);
        }
    }
}

// Stand-in for MvvmCross: weak subscription to a command's CanExecuteChanged
// (MvvmCross.WeakSubscription.MvxWeakSubscriptionExtensions). The command does not keep the handler alive;
// the caller keeps the handler and the returned subscription.
using System.Windows.Input;

namespace MvvmCross.WeakSubscription
{
    public static class MvxWeakSubscriptionExtensions
    {
        public static IDisposable WeakSubscribe(this ICommand source, EventHandler<EventArgs> eventHandler)
            => new MvxCanExecuteChangedEventSubscription(source, eventHandler);
    }

    public sealed class MvxCanExecuteChangedEventSubscription : IDisposable
    {
        /// <summary>
        /// This stub holds the delegate itself weakly, so the delegate dies once the caller drops
        /// it. MvvmCross holds the handler's target weakly and calls its method.
        /// </summary>
        private readonly WeakReference<EventHandler<EventArgs>> _handler;
        private ICommand _source;

        public MvxCanExecuteChangedEventSubscription(ICommand source, EventHandler<EventArgs> eventHandler)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
            _handler = new WeakReference<EventHandler<EventArgs>>(eventHandler);
            _source.CanExecuteChanged += OnCanExecuteChanged;
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            if (_handler.TryGetTarget(out var handler))
                handler(sender, e);
            else
                Dispose();
        }

        public void Dispose()
        {
            var source = Interlocked.Exchange(ref _source, null);
            if (source != null)
                source.CanExecuteChanged -= OnCanExecuteChanged;
        }
    }
}

// Stand-in for MvvmCross Plugin.Messenger: message base, reference kind and subscription token
// (MvvmCross.Plugin.Messenger).
namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        /// <param name="sender">The publisher (read by no subscriber here).</param>
        protected MvxMessage(object sender)
        {
        }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    /// <summary>
    /// Returned by Subscribe. It holds the delivery action, so a weak subscription lives as long as its
    /// token; disposing it unsubscribes.
    /// </summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly object[] _dependentObjects;
        private Action _disposeMe;

        public MvxSubscriptionToken(Guid id, Action disposeMe, params object[] dependentObjects)
        {
            Id = id;
            _disposeMe = disposeMe;
            _dependentObjects = dependentObjects;
        }

        public Guid Id { get; }

        public void Dispose()
        {
            Interlocked.Exchange(ref _disposeMe, null)?.Invoke();
        }
    }
}

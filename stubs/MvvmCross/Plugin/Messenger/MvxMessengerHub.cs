// Stand-in for MvvmCross Plugin.Messenger: the messenger hub (MvvmCross.Plugin.Messenger.IMvxMessenger,
// MvxMessengerHub) with weak and strong subscriptions, tags, sticky messages and delivery on the
// publishing thread, the main thread or the thread pool.
using MvvmCross.Base;

namespace MvvmCross.Plugin.Messenger
{
    /// <summary>
    /// This interface holds only these members, while MvvmCross's IMvxMessenger also declares
    /// SubscribeOnThreadPoolThread, the counting and tag queries and RequestPurge. Here those are
    /// reached through MvxMessengerHub itself.
    /// </summary>
    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null, bool isSticky = false)
            where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null, bool isSticky = false)
            where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken mvxSubscriptionId) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message, bool isSticky = false) where TMessage : MvxMessage;
    }

    /// <summary>
    /// Besides IMvxMessenger, the members the app's own IMvxMessenger (AndroidMessengerHub) passes its calls to:
    /// thread-pool delivery, tags, sticky messages, counting and purging.
    /// </summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private enum Delivery
        {
            Publisher,
            MainThread,
            ThreadPool
        }

        private sealed class Subscription
        {
            public Guid Id { get; } = Guid.NewGuid();
            public string Tag { get; init; }
            public Delivery Delivery { get; init; }
            public object StrongAction { get; init; }
            public WeakReference WeakAction { get; init; }

            public bool IsAlive => StrongAction != null || WeakAction.IsAlive;

            public Action<MvxMessage> GetInvoker<TMessage>() where TMessage : MvxMessage
            {
                var action = (Action<TMessage>)(StrongAction ?? WeakAction.Target);
                return action == null ? null : message => action((TMessage)message);
            }
        }

        private readonly object _lock = new();
        private readonly Dictionary<Type, Dictionary<Guid, (Subscription Subscription, Func<Subscription, Action<MvxMessage>> Invoker)>> _subscriptions = new();
        private readonly Dictionary<Type, MvxMessage> _stickyMessages = new();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null, bool isSticky = false)
            where TMessage : MvxMessage
            => Add(deliveryAction, reference, tag, isSticky, Delivery.Publisher);

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null, bool isSticky = false)
            where TMessage : MvxMessage
            => Add(deliveryAction, reference, tag, isSticky, Delivery.MainThread);

        public MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null, bool isSticky = false)
            where TMessage : MvxMessage
            => Add(deliveryAction, reference, tag, isSticky, Delivery.ThreadPool);

        public void Unsubscribe<TMessage>(MvxSubscriptionToken mvxSubscriptionId) where TMessage : MvxMessage
        {
            if (mvxSubscriptionId != null)
                Unsubscribe<TMessage>(mvxSubscriptionId.Id);
        }

        public bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage => CountSubscriptionsFor<TMessage>() > 0;

        public int CountSubscriptionsFor<TMessage>() where TMessage : MvxMessage
            => Live(typeof(TMessage)).Count;

        public bool HasSubscriptionsForTag<TMessage>(string tag) where TMessage : MvxMessage
            => CountSubscriptionsForTag<TMessage>(tag) > 0;

        public int CountSubscriptionsForTag<TMessage>(string tag) where TMessage : MvxMessage
            => Live(typeof(TMessage)).Count(s => s.Subscription.Tag == tag);

        public IList<string> GetSubscriptionTagsFor<TMessage>() where TMessage : MvxMessage
            => Live(typeof(TMessage)).Select(s => s.Subscription.Tag).Distinct().ToList();

        public void Publish<TMessage>(TMessage message, bool isSticky = false) where TMessage : MvxMessage
            => Publish(message, typeof(TMessage), isSticky);

        public void Publish(MvxMessage message, bool isSticky = false)
            => Publish(message, message.GetType(), isSticky);

        public void Publish(MvxMessage message, Type messageType, bool isSticky = false)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            // Sticky messages belong only to this stub: MvvmCross's messenger has no isSticky
            // parameters and does not keep the last message of a type to hand to later
            // subscribers.
            if (isSticky)
            {
                lock (_lock)
                    _stickyMessages[messageType] = message;
            }
            // Dead weak subscriptions are skipped here but stay stored until RequestPurge or
            // RequestPurgeAll removes them, whereas MvvmCross's hub schedules that purge itself
            // when a publish meets one.
            foreach (var (subscription, invoker) in Live(messageType))
                Deliver(subscription, invoker(subscription), message);
        }

        public void RequestPurge(Type messageType)
        {
            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(messageType, out var byId))
                    return;
                foreach (var id in byId.Where(p => !p.Value.Subscription.IsAlive).Select(p => p.Key).ToList())
                    byId.Remove(id);
            }
        }

        public void RequestPurgeAll()
        {
            List<Type> types;
            lock (_lock)
                types = _subscriptions.Keys.ToList();
            foreach (var type in types)
                RequestPurge(type);
        }

        public void RemoveSticky<TMessage>() where TMessage : MvxMessage
        {
            lock (_lock)
                _stickyMessages.Remove(typeof(TMessage));
        }

        private MvxSubscriptionToken Add<TMessage>(Action<TMessage> deliveryAction, MvxReference reference, string tag, bool isSticky, Delivery delivery)
            where TMessage : MvxMessage
        {
            if (deliveryAction == null)
                throw new ArgumentNullException(nameof(deliveryAction));
            var subscription = new Subscription
            {
                Tag = tag,
                Delivery = delivery,
                StrongAction = reference == MvxReference.Strong ? deliveryAction : null,
                WeakAction = reference == MvxReference.Weak ? new WeakReference(deliveryAction) : null
            };
            MvxMessage sticky;
            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var byId))
                    _subscriptions[typeof(TMessage)] = byId = new();
                byId[subscription.Id] = (subscription, s => s.GetInvoker<TMessage>());
                _stickyMessages.TryGetValue(typeof(TMessage), out sticky);
            }
            if (isSticky && sticky != null)
                Deliver(subscription, subscription.GetInvoker<TMessage>(), sticky);
            return new MvxSubscriptionToken(subscription.Id, () => Unsubscribe<TMessage>(subscription.Id), deliveryAction);
        }

        private void Unsubscribe<TMessage>(Guid id) where TMessage : MvxMessage
        {
            lock (_lock)
            {
                if (_subscriptions.TryGetValue(typeof(TMessage), out var byId))
                    byId.Remove(id);
            }
        }

        private List<(Subscription Subscription, Func<Subscription, Action<MvxMessage>> Invoker)> Live(Type messageType)
        {
            lock (_lock)
            {
                return _subscriptions.TryGetValue(messageType, out var byId)
                    ? byId.Values.Where(s => s.Subscription.IsAlive).ToList()
                    : new();
            }
        }

        private static void Deliver(Subscription subscription, Action<MvxMessage> invoke, MvxMessage message)
        {
            if (invoke == null)
                return;
            switch (subscription.Delivery)
            {
                case Delivery.MainThread:
                    MvxMainThread.Run(() => invoke(message));
                    break;
                case Delivery.ThreadPool:
                    Task.Run(() => invoke(message));
                    break;
                default:
                    invoke(message);
                    break;
            }
        }
    }
}

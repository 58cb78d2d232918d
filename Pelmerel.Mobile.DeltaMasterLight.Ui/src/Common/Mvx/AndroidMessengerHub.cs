/*
 * Implements the MvvmCross messenger interface by forwarding every call to a private
 * MvxMessengerHub created for each AndroidMessengerHub. Counting, publishing, purging and
 * unsubscribing pass straight through. Plain Subscribe is redirected to main-thread delivery, so
 * handlers registered without a thread choice run on the UI thread. Three trace helpers write
 * message contents, subscription details and caller names to the injected logger. They are marked
 * Conditional on PROFILE_DEV, so calls to them are removed where that symbol is undefined, and any
 * exception they raise is swallowed.
 */
using System.Diagnostics;
using Android.Runtime;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Mvx;

[Register("pelmerel.mobile.deltamasterlight.ui.common.mvx.androidmessengerhub")]
public class AndroidMessengerHub : IMvxMessenger
{
    /// <summary>
    /// Each wrapper owns its own hub, so subscriptions and sticky messages are shared only among
    /// callers holding this same AndroidMessengerHub.
    /// </summary>
    private readonly MvxMessengerHub _messengerHub;

    private readonly ILogger _logger;

    public AndroidMessengerHub(ILogger<AndroidMessengerHub> logger)
    {
        _messengerHub = new MvxMessengerHub();

        // A null logger fails construction at once rather than at the first trace.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    [Conditional("PROFILE_DEV")]
    private void TraceTheMessage<TMessage>(TMessage message, bool isSticky)
        where TMessage : MvxMessage
    {
        try
        {
            // The message's properties are flattened into one line; for example, properties A=1
            // and B=x give "(A: 1),(B: x)". A message with no properties makes Aggregate throw,
            // and the catch absorbs that.
            IDictionary<string, object> dictionary = message.ToPropertyDictionary();
            _logger.LogTrace(
                dictionary
                    .Select(
                        s =>
                            $"({s.Key}: {s.Value})")
                    .Aggregate((p, n)
                        => p + "," + n),
                isSticky);
        }
        catch (Exception)
        {
            // HA... ignore
        }
    }

    [Conditional("PROFILE_DEV")]
    private void TraceTheSubscription<TMessage>(Action<TMessage> deliveryAction, MvxReference reference, string? tag, bool isSticky)
        where TMessage : MvxMessage
    {
        try
        {
            // A static delivery action has a null Target, and the resulting exception is absorbed
            // by the catch.
            _logger.LogTrace(
                $"Method name: \"{deliveryAction.Method.Name}\"; " +
                $"target type:\"{deliveryAction.Target!.GetType()}\"; " +
                $"reference type: \"{reference}\"; " +
                $"tag: \"{tag}\"; " +
                $"isSticky: \"{isSticky}\"");
        }
        catch (Exception)
        {
            // HA... ignore
        }
    }

    [Conditional("PROFILE_DEV")]
    private void TraceCallerMethod<TMessage>(MvxSubscriptionToken mvxSubscriptionId)
        where TMessage : MvxMessage
    {
        try
        {
            // Frame 2 skips this helper and its direct caller, naming the method that called the
            // caller. GetFrame returns null when the stack is shallower, and the catch absorbs the
            // resulting exception.
            _logger.LogTrace($"Caller: {new StackTrace().GetFrame(2).GetMethod().Name}; subscription token ID: {mvxSubscriptionId.Id}");
        }
        catch (Exception)
        {
            // HA ... ignore
        }
    }

    public int CountSubscriptionsFor<TMessage>()
        where TMessage : MvxMessage
    {
        return _messengerHub.CountSubscriptionsFor<TMessage>();
    }

    public int CountSubscriptionsForTag<TMessage>(string tag)
        where TMessage : MvxMessage
    {
        return _messengerHub.CountSubscriptionsForTag<TMessage>(tag);
    }

    public IList<string> GetSubscriptionTagsFor<TMessage>()
        where TMessage : MvxMessage
    {
        return _messengerHub.GetSubscriptionTagsFor<TMessage>();
    }

    public bool HasSubscriptionsFor<TMessage>()
        where TMessage : MvxMessage
    {
        return _messengerHub.HasSubscriptionsFor<TMessage>();
    }

    public bool HasSubscriptionsForTag<TMessage>(string tag)
        where TMessage : MvxMessage
    {
        return _messengerHub.HasSubscriptionsForTag<TMessage>(tag);
    }

    public void Publish<TMessage>(TMessage message, bool isSticky = false)
        where TMessage : MvxMessage
    {
        _messengerHub.Publish(message, isSticky);
    }

    public void Publish(MvxMessage message, bool isSticky = false)
    {
        _messengerHub.Publish(message, isSticky);
    }

    public void Publish(MvxMessage message, Type messageType, bool isSticky = false)
    {
        _messengerHub.Publish(message, messageType, isSticky);
    }

    public void RequestPurge(Type messageType)
    {
        _messengerHub.RequestPurge(messageType);
    }

    public void RequestPurgeAll()
    {
        _messengerHub.RequestPurgeAll();
    }

    public void RemoveSticky<TMessageType>()
        where TMessageType : MvxMessage
    {
        _messengerHub.RemoveSticky<TMessageType>();
    }

    /// <summary>
    /// References default to weak, so a subscriber kept alive only by this hub can be collected and
    /// then stops receiving messages.
    /// </summary>
    public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction
        , MvxReference reference = MvxReference.Weak
        , string? tag = null
        , bool isSticky = false)
        where TMessage : MvxMessage
    {
        // The hub's own Subscribe is not used here; the call always asks for main-thread delivery,
        // passing the same reference, tag and sticky options.
        return _messengerHub.SubscribeOnMainThread<TMessage>(deliveryAction, reference, tag, isSticky);
    }

    public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction
        , MvxReference reference = MvxReference.Weak
        , string? tag = null
        , bool isSticky = false)
        where TMessage : MvxMessage
    {
        return _messengerHub.SubscribeOnMainThread<TMessage>(deliveryAction, reference, tag, isSticky);
    }

    public MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction
        , MvxReference reference = MvxReference.Weak
        , string? tag = null
        , bool isSticky = false)
        where TMessage : MvxMessage
    {
        // Delivery here happens on a thread-pool thread, so handlers must not touch Android views
        // directly.
        return _messengerHub.SubscribeOnThreadPoolThread<TMessage>(deliveryAction, reference, tag, isSticky);
    }

    public void Unsubscribe<TMessage>(MvxSubscriptionToken? mvxSubscriptionId)
        where TMessage : MvxMessage
    {
        _messengerHub.Unsubscribe<TMessage>(mvxSubscriptionId);
    }
}

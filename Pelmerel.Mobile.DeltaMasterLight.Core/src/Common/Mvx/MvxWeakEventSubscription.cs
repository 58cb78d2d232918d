using System;
using System.Reflection;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Common.Mvx;

/// <summary>
/// Subscribes to the event named eventName of source, for events whose handler is a
/// Func&lt;TSource, TEventArgs, TResult&gt;. Only a weak reference to the handler's target is kept,
/// so the subscription does not keep the subscriber alive; once the target is collected, the next
/// event removes the subscription and returns default (a completed task for Task results). Dispose removes it at once.
/// </summary>
public class MvxWeakEventSubscription<TSource, TEventArgs, TResult> : IDisposable where TSource : class
{
    private readonly WeakReference<TSource> _source;
    private readonly WeakReference? _target;
    private readonly MethodInfo _method;
    private readonly EventInfo _eventInfo;
    private readonly Delegate _ownHandler;
    private bool _subscribed;

    public MvxWeakEventSubscription(TSource source, string eventName, Func<TSource, TEventArgs, TResult> eventHandler)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(eventHandler);

        _eventInfo = typeof(TSource).GetEvent(eventName) ?? source.GetType().GetEvent(eventName)
            ?? throw new ArgumentException($"Event {eventName} not found on {source.GetType().Name}.", nameof(eventName));
        _source = new WeakReference<TSource>(source);
        _target = eventHandler.Target == null ? null : new WeakReference(eventHandler.Target);
        _method = eventHandler.Method;

        Func<TSource, TEventArgs, TResult> ownHandler = OnEvent;
        _ownHandler = Delegate.CreateDelegate(_eventInfo.EventHandlerType!, ownHandler.Target, ownHandler.Method);
        _eventInfo.AddEventHandler(source, _ownHandler);
        _subscribed = true;
    }

    private TResult OnEvent(TSource sender, TEventArgs args)
    {
        object? target = null;
        if (_target != null)
        {
            target = _target.Target;
            if (target == null)
            {
                Dispose();
                // Task-returning events await the result, so they get a completed task.
                return Task.CompletedTask is TResult completed ? completed : default!;
            }
        }

        return (TResult)_method.Invoke(target, new object?[] { sender, args })!;
    }

    public void Dispose()
    {
        if (!_subscribed)
            return;

        _subscribed = false;
        if (_source.TryGetTarget(out var source))
            _eventInfo.RemoveEventHandler(source, _ownHandler);
    }
}

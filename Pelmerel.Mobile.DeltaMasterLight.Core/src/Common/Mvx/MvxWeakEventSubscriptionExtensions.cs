/*
 * Creates an MvxWeakEventSubscription for the named event on the source with the given handler,
 * written as an extension call on the source.
 */
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Common.Mvx;

public static class MvxWeakEventSubscriptionExtensions
{
    public static MvxWeakEventSubscription<TSource, TEventArgs, TResult> WeakSubscribe<TSource, TEventArgs, TResult>(this TSource source, string eventName,
        Func<TSource, TEventArgs, TResult> eventHandler) where TSource : class
    {
        return new MvxWeakEventSubscription<TSource, TEventArgs, TResult>(source, eventName, eventHandler);
    }
}

/*
 * Immutable data for one notification: title, body and delay. A null title or body is rejected
 * when the object is built.
 */
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Notifications;

public class Notification
{
    public string Title { get; }
    public string Body { get; }
    public TimeSpan Delay { get; }

    public Notification(string title, string body, TimeSpan delay)
    {
        Title = title ?? throw new ArgumentNullException(nameof(title));
        Body = body ?? throw new ArgumentNullException(nameof(body));
        Delay = delay;
    }
}

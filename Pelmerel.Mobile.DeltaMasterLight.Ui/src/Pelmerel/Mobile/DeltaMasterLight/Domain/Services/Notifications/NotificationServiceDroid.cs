/*
 * Asks the current top activity for the post-notifications permission and posts local
 * notifications after their delay. The permission request returns before the user answers.
 * IsSendingNotificationsAllowedAsync reads the system's switch for the app's notifications.
 * SendNotificationAsync waits out the delay, makes sure the channel exists, then posts with a new
 * id from the counter, the one mutable state shared between calls.
 */
using Android;
using Android.App;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using MvvmCross.Platforms.Android;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Notifications;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Notification = Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Notifications.Notification;

namespace Pelmerel.Mobile.DeltaMasterLight.Domain.Services.Notifications;

/// <summary>
/// Android implementation of the notification service: asks for the notification permission, and
/// posts a notification on the app's channel once its delay has passed.
/// </summary>
public class NotificationServiceDroid(IMvxAndroidCurrentTopActivity topActivity) : INotificationService
{
    private const string ChannelId = "deltaapp.notifications";
    private const int PermissionRequestCode = 2;

    /// <summary>
    /// Interlocked.Increment gives concurrent sends distinct ids, the first being 1, so they don't
    /// replace each other's notification.
    /// </summary>
    private int _lastNotificationId;

    public Task RequestPermissionToSendNotificationsAsync()
    {
        // The answer reaches the activity later; the permission is read again when sending.
        var activity = topActivity.Activity;
        // With no top activity there is nothing to ask from, so the request is skipped without
        // error.
        if (activity != null
            && ContextCompat.CheckSelfPermission(activity, Manifest.Permission.PostNotifications) != Permission.Granted)
        {
            ActivityCompat.RequestPermissions(activity, new[] { Manifest.Permission.PostNotifications }, PermissionRequestCode);
        }

        return Task.CompletedTask;
    }

    public Task<bool> IsSendingNotificationsAllowedAsync()
    {
        return Task.FromResult(NotificationManagerCompat.From(Application.Context).AreNotificationsEnabled());
    }

    public async Task SendNotificationAsync(Notification notification)
    {
        // A caller that awaits this is held for the whole delay; title and body are read only
        // after it.
        await Task.Delay(notification.Delay);

        var context = Application.Context;
        var manager = (NotificationManager)context.GetSystemService(Android.Content.Context.NotificationService);
        // Creating a channel whose id already exists does not add a second one, so this can run on
        // every send.
        manager.CreateNotificationChannel(new NotificationChannel(ChannelId, Strings.AppName, NotificationImportance.Default));

        // Auto-cancel removes the notification once the user taps it.
        var androidNotification = new NotificationCompat.Builder(context, ChannelId)
            .SetContentTitle(notification.Title)
            .SetContentText(notification.Body)
            .SetAutoCancel(true)
            .Build();
        NotificationManagerCompat.From(context).Notify(Interlocked.Increment(ref _lastNotificationId), androidNotification);
    }
}

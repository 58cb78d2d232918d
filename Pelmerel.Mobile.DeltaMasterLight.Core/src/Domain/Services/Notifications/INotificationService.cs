namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Notifications;

/// <summary>
/// Service interface to send notifications to the user.
/// </summary>
public interface INotificationService
{
    /// <summary>
    /// Request permission to notify the user.
    /// </summary>
    Task RequestPermissionToSendNotificationsAsync();
    
    /// <summary>
    /// Reports whether notifications may be shown now. This can change when the user changes
    /// permissions in the system settings.
    /// </summary>
    Task<bool> IsSendingNotificationsAllowedAsync();

    /// <summary>
    /// Check IsSendingNotificationsAllowedAsync first, because permission may not have been
    /// granted.
    /// </summary>
    Task SendNotificationAsync(Notification notification);
}

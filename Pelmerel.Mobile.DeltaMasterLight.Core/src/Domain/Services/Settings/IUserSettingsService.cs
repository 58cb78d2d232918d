namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Settings;

/// <summary>
/// Service for saving user generic settings is stored in the file system. This allows to get and save any serializable object without
/// the need to specify extra serialization. The disadvantage here is, that dependency elimination is not possible. Use this service only
/// for simple data objects that form user settings.
/// </summary>
/// <remarks>
/// The disadvantage to store settings in Preferences in Maui is, that the defaults cannot be changed later. Once a setting is loaded and
/// saved, it will stay there. Using the settings service instead of Preferences allows to still see changes after versions.
/// 
/// In addition, with this service, preferences can be reset easier, by deleting the file.
/// </remarks>
public interface IUserSettingsService
{
    /// <summary>Save any user setting. The key option allow to specify multiple settings of the same type.</summary>
    /// <typeparam name="T">Any reference type that can be serialized.</typeparam>
    /// <param name="setting">The setting to save.</param>
    /// <param name="key">The key to use. This can be null, if only one setting of its type is saved. This could be a user's login screen.</param>
    void Save<T>(T setting, string? key = null) where T : class;

    /// <summary>
    /// Load any user setting. The key option allows to retrieve multiple settings of the same type.
    /// </summary>
    /// <typeparam name="T">Any reference type that can be serialized.</typeparam>
    /// <param name="key">The key that was used to save the setting.</param>
    /// <returns>The loaded setting. If no setting with this type and key is available, the default constructed instance is returned.</returns>
    T Load<T>(string? key = null) where T : class;
}

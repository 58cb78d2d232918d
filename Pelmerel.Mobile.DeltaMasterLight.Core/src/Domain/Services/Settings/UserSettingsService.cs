/*
 * Stores settings as JSON strings in MAUI Preferences. The key is the one given or, when none is
 * given, the short name of the type.
 */
using Ardalis.GuardClauses;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Settings;

public class UserSettingsService : IUserSettingsService
{
    public void Save<T>(T setting, string key = null) where T : class
    {
        Guard.Against.Null(setting);

        if (string.IsNullOrEmpty(key))
        {
            // Example: Save("de") with no key stores the value under the key String.
            key = typeof(T).Name;
        }

        string jsonValue = JsonConvert.SerializeObject(setting);
        Preferences.Set(key, jsonValue);
    }

    public T Load<T>(string key = null) where T : class
    {
        if (string.IsNullOrEmpty(key))
        {
            key = typeof(T).Name;
        }

        string jsonValue = Preferences.Get(key, string.Empty);

        // A missing or empty stored value gives null, not a default instance.
        return !string.IsNullOrEmpty(jsonValue) ? JsonConvert.DeserializeObject<T>(jsonValue) : null;
    }
}

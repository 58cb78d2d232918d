using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Core.Utils;

namespace Pelmerel.Mobile.DeltaMasterLight.Diagnostics;

/// <summary>
/// This class is used to create version information strings used by the Android application.
/// </summary>
internal static class Version
{
    /// <summary>
    /// Gets detailed version informations as a string.
    /// This string contains the version number and the build profile.
    /// This string is shown to the user in the Info tab.
    /// </summary>
    public static string LongVersionDescription
        => $"{SourceControlInfo.Version}-{ShortProfileString(BuildConfiguration.Profile)}";

    /// <summary>
    /// Creates shortened profile description. These descriptions
    /// are used for creating version information strings.
    /// </summary>
    /// <param name="profile">The profile to create short version for.</param>
    /// <returns>A string like "AdHoc" (for profile == Profile.AdHocDistribution)
    /// or "Dev" (for Profile.Development) etc.</returns>
    private static string ShortProfileString(Profile profile)
    {
        // Any profile not listed throws, so adding a new profile needs a matching entry here or
        // the version text fails.
        return profile switch
        {
            Profile.Development => "Dev",
            Profile.AdHocDistribution => "AdHoc",
            Profile.AppStoreDistribution => "Store",
            _ => throw new InvalidOperationException(),
        };
    }
}

// Stand-in for Microsoft.Maui.ApplicationModel.Browser of MAUI Essentials: prints the address it
// would open.
namespace Microsoft.Maui.ApplicationModel;

public enum BrowserLaunchMode
{
    SystemPreferred,
    External
}

public static class Browser
{
    public static Task<bool> OpenAsync(string uri) => OpenAsync(new Uri(uri), BrowserLaunchMode.SystemPreferred);

    public static Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode)
    {
        Console.WriteLine($"[browser] open {uri} ({launchMode})");
        return Task.FromResult(true);
    }
}

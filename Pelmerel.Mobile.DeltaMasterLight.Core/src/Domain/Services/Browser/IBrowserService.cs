/*
 * Opens a URL in a browser, using MAUI's BrowserLaunchMode to choose how it opens.
 */
using Microsoft.Maui.ApplicationModel;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Browser;

public interface IBrowserService
{
    Task OpenAsync(Uri url, BrowserLaunchMode mode);
}

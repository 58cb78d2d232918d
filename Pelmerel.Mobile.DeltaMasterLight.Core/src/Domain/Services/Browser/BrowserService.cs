/*
 * Opens a URI in the system browser through the MAUI Browser API with the given launch mode, and
 * throws on a null URI.
 */
using Microsoft.Maui.ApplicationModel;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Browser;

public class BrowserService : IBrowserService
{
    public async Task OpenAsync(Uri url, BrowserLaunchMode mode)
    {
        if (url is null)
        {
            throw new ArgumentNullException(nameof(url));
        }

        await Microsoft.Maui.ApplicationModel.Browser.OpenAsync(url, mode);
    }
}

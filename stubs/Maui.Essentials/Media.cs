// Stand-in for Microsoft.Maui.Media.Screenshot of MAUI Essentials: there is no screen, so the
// capture prints that it was taken and its image is a blank (white) one-pixel PNG.
namespace Microsoft.Maui.Media;

public enum ScreenshotFormat
{
    Png
}

public interface IScreenshotResult
{
    Task<Stream> OpenReadAsync(ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100);
}

public static class Screenshot
{
    public static Task<IScreenshotResult> CaptureAsync()
    {
        Console.WriteLine("[screenshot] blank capture");
        return Task.FromResult<IScreenshotResult>(new BlankScreenshot());
    }

    private sealed class BlankScreenshot : IScreenshotResult
    {
        public Task<Stream> OpenReadAsync(ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100) =>
            Task.FromResult<Stream>(new MemoryStream(Convert.FromBase64String(BlankPng)));
    }

    private const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg==";
}

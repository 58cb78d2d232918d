// Stand-in for Microsoft.Maui.ApplicationModel.DataTransfer (Share) of MAUI Essentials: prints the
// file it would share.
namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public class ShareFile
{
    public string FullPath { get; }

    public string ContentType { get; }

    public ShareFile(string fullPath, string contentType)
    {
        FullPath = fullPath;
        ContentType = contentType;
    }
}

public class ShareFileRequest
{
    public string Title { get; set; }

    public ShareFile File { get; set; }

    public ShareFileRequest(string title, ShareFile file)
    {
        Title = title;
        File = file;
    }
}

public static class Share
{
    public static Task RequestAsync(ShareFileRequest request)
    {
        Console.WriteLine($"[share] {request.Title}: {request.File.FullPath} ({request.File.ContentType})");
        return Task.CompletedTask;
    }
}

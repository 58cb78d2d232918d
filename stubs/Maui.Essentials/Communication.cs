// Stand-in for Microsoft.Maui.ApplicationModel.Communication (Email) of MAUI Essentials: prints
// the mail it would compose.
namespace Microsoft.Maui.ApplicationModel.Communication;

public enum EmailBodyFormat
{
    PlainText
}

public class EmailAttachment
{
    public string FullPath { get; }

    public string ContentType { get; }

    public EmailAttachment(string fullPath, string contentType)
    {
        FullPath = fullPath;
        ContentType = contentType;
    }
}

public class EmailMessage
{
    public List<string> To { get; set; } = new();

    public string Subject { get; set; }

    public string Body { get; set; }

    public EmailBodyFormat BodyFormat { get; set; }

    public List<EmailAttachment> Attachments { get; set; } = new();
}

public static class Email
{
    public static Task ComposeAsync(EmailMessage message)
    {
        Console.WriteLine($"[email] to {string.Join(", ", message.To)}: {message.Subject}");
        Console.WriteLine(message.Body);
        foreach (var attachment in message.Attachments)
        {
            Console.WriteLine($"[email] attachment {attachment.FullPath} ({attachment.ContentType})");
        }
        // Never throws here; MAUI throws FeatureNotSupportedException where composing is
        // unsupported.
        return Task.CompletedTask;
    }
}

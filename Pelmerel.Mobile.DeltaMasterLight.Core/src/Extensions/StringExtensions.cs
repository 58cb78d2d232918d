/*
 * Decides whether a string is a bare host name, rather than a full URL, that forms a valid
 * absolute URI.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Extensions;

public static class StringExtensions
{
    public static bool IsValidHost(this string host)
    {
        if (string.IsNullOrWhiteSpace(host))
            return false;

        if (host.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || host.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            || host.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase)
            || host.StartsWith("telnet://", StringComparison.OrdinalIgnoreCase)
            || host.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Once the listed schemes are excluded, the text is checked as if it were the rest of an
        // https URI.
        return Uri.IsWellFormedUriString("https://" + host, UriKind.Absolute);
    }
}

// Stand-in for Microsoft.Maui.Networking.Connectivity of MAUI Essentials: the host is taken to be
// online, so the network access is Internet.
namespace Microsoft.Maui.Networking;

public enum NetworkAccess
{
    Unknown,
    None,
    Local,
    ConstrainedInternet,
    Internet
}

public static class Connectivity
{
    public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
}

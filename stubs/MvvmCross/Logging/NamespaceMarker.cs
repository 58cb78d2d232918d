// Stand-in for MvvmCross: the namespace MvvmCross.Logging, imported by 003/004 and otherwise unused.
namespace MvvmCross.Logging
{
    internal static class NamespaceMarker
    {
    }
}

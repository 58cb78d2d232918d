// Stand-in for MvvmCross: the namespace MvvmCross.Logging, imported by the Ui and Core projects and otherwise unused.
namespace MvvmCross.Logging
{
    internal static class NamespaceMarker
    {
    }
}

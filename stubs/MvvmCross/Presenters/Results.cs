// Stand-in for MvvmCross: the namespace MvvmCross.Presenters.Results, imported by the Core project and otherwise unused.
namespace MvvmCross.Presenters.Results
{
    internal static class NamespaceMarker
    {
    }
}

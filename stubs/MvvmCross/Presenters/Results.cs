// Stand-in for MvvmCross: the namespace MvvmCross.Presenters.Results, imported by 004 and otherwise unused.
namespace MvvmCross.Presenters.Results
{
    internal static class NamespaceMarker
    {
    }
}

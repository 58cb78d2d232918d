// The view models import this namespace; nothing of it is used.
namespace Mobile.Commons.Core.Mvx.ViewModels;

internal static class NamespaceMarker
{
}

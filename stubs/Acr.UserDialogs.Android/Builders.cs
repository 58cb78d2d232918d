// Stand-in for Acr.UserDialogs' Android dialog builders (Acr.UserDialogs.Builders).
namespace Acr.UserDialogs.Builders;

/// <summary>Builds the Android dialog that shows a config (an AlertConfig …).</summary>
public interface IAlertDialogBuilder<T>
{
}

// Stand-in for Acr.UserDialogs' Android dialog builders (Acr.UserDialogs.Builders).
using Android.App;
using AndroidX.AppCompat.App;

namespace Acr.UserDialogs.Builders;

/// <summary>Builds the Android dialog that shows a config (an AlertConfig …).</summary>
public interface IAlertDialogBuilder<T>
{
    Dialog Build(Activity activity, T config);

    Dialog Build(AppCompatActivity activity, T config);
}

// Stand-in for Acr.UserDialogs' Android dialog fragments (Acr.UserDialogs.Fragments).
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;

namespace Acr.UserDialogs.Fragments;

/// <summary>
/// A dialog fragment that shows the dialog CreateDialog makes from its Config and hands the dialog's
/// key presses to OnKeyPress.
/// </summary>
public abstract class AbstractAppCompatDialogFragment<T> : AppCompatDialogFragment
    where T : class
{
    public T Config { get; set; }

    public AppCompatActivity AppCompatActivity => Activity as AppCompatActivity;

    public override Dialog OnCreateDialog(Bundle savedInstanceState)
    {
        var dialog = CreateDialog(Config);
        dialog.KeyPress += OnKeyPress;
        return dialog;
    }

    /// <summary>Leaves the key to the dialog's own handling unless a subclass marks it handled.</summary>
    protected virtual void OnKeyPress(object sender, DialogKeyEventArgs args)
    {
        args.Handled = false;
    }

    protected abstract Dialog CreateDialog(T config);
}

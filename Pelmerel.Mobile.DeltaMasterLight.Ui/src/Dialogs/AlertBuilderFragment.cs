/*
 * Hosts an alert in an AppCompat dialog fragment. The dialog itself is built by
 * AlertDialogBuilder, and the Back key works like the OK button: it runs the configured action and
 * then dismisses the dialog.
 */
using Acr.UserDialogs;
using Acr.UserDialogs.Fragments;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Java.Lang;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Dialogs
{
    internal class AlertBuilderFragment : AbstractAppCompatDialogFragment<AlertConfig>
    {
        protected override void OnKeyPress(object sender, DialogKeyEventArgs args)
        {
            base.OnKeyPress(sender, args);

            if (args.KeyCode != Keycode.Back)
                return;

            // The key is marked handled so the press is not processed further after the dialog has
            // been dismissed.
            args.Handled = true;
            Config?.OnAction?.Invoke();
            Dismiss();
        }

        protected override Dialog CreateDialog(AlertConfig config)
        {
            return new AlertDialogBuilder().Build(AppCompatActivity, config);
        }
    }
}

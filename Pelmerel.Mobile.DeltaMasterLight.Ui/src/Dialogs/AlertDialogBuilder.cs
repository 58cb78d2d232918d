/*
 * Builds the Android dialog for an AlertConfig from a custom layout. The title, message and OK
 * text come from the config, and the OK button runs the config's action and then dismisses the
 * dialog. Both public Build overloads call Init, which handles plain and AppCompat activities the
 * same way.
 */
using Acr.UserDialogs;
using Acr.UserDialogs.Builders;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Dialogs
{
    internal class AlertDialogBuilder : IAlertDialogBuilder<AlertConfig>
    {
        public Dialog Build(Activity activity, AlertConfig config)
        {
            return Init(activity, config);
        }

        public Dialog Build(AppCompatActivity activity, AlertConfig config)
        {
            return Init(activity, config);
        }

        private Dialog Init(Activity activity, AlertConfig config)
        {
            var useAppCompat = activity is AppCompatActivity;
            var inflater = useAppCompat ? ((AppCompatActivity)activity).LayoutInflater : activity.LayoutInflater;

            var dialogView = inflater.Inflate(Resource.Layout.dialog_alert, null);

            var okButton = dialogView.FindViewById(Resource.Id.ok) as Button;
            var title = dialogView.FindViewById(Resource.Id.title) as TextView;
            var message = dialogView.FindViewById(Resource.Id.message) as TextView;

            
            title.Text = config.Title;
            message.Text = config.Message;
            
            // Because the dialog is not cancelable, touching outside it or pressing Back does not
            // cancel it by itself.
            var builder = new Android.App.AlertDialog.Builder(useAppCompat ? (AppCompatActivity)activity : activity)
                .SetCancelable(false)
                .SetView(dialogView);

            var dialog = builder.Create();
            // The handler is attached after Create so that it can dismiss the dialog it belongs
            // to.
            okButton.Click += (s, a) =>
            {
                config.OnAction?.Invoke();
                dialog.Dismiss();
            };

            // A null OkText keeps the button text defined in the layout.
            if (config.OkText != null)
                okButton.Text = config.OkText;

            // Clearing the window's default background leaves only the inflated layout visible.
            dialog.Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent);

            return dialog;
        }
    }
}

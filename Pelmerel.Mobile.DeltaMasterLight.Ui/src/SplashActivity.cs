using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.Commons.File;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui
{
    /// <summary>
    /// The launcher, also opened for a model (.DB, .DBC), a .dbsettings file or a settings-import app
    /// link. It keeps what it was given for DashboardsView, runs Setup once and starts the app, which
    /// shows DashboardsVm, then closes itself.
    /// </summary>
    [Activity(MainLauncher = true, NoHistory = true, Theme = "@style/AppTheme")]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault },
        DataSchemes = new[] { "file", "content" },
        DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "https",
        DataPathPrefix = "/settingsimport",
        AutoVerify = true)]
    public class SplashActivity : Activity
    {
        /// <summary>
        /// The open-file intent still to be handled; DashboardsView hands it to MainApplication and
        /// clears it.
        /// </summary>
        public static Intent FileIntent { get; set; }

        /// <summary>
        /// Set when a file was opened without the storage permissions; DashboardsView reports it once.
        /// </summary>
        public static bool FailedImport { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            KeepIntent(Intent);

            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            StartApp();
        }

        private void KeepIntent(Intent intent)
        {
            if (FilesHelper.IsMatchingIntentType(intent))
            {
                if (Util.HasPermissions(this))
                {
                    FileIntent = intent;
                }
                else
                {
                    FailedImport = true;
                }
            }
            else if (intent?.Action == Intent.ActionView && intent.Data != null
                     && MvxAndroidApplication.Instance is MainApplication mainApplication)
            {
                mainApplication.AppLink = intent.Data;
            }
        }

        /// <summary>
        /// The first start navigates to DashboardsVm; a later one finds the app started and only
        /// closes, so the resumed DashboardsView takes the kept intent.
        /// </summary>
        private async void StartApp()
        {
            await Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync();
            Finish();
        }
    }
}

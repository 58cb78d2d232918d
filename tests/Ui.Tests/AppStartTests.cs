using Android.Content;
using Android.OS;
using Android.Widget;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Navigation;
using Pelmerel.Mobile.Commons.File;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Diagnostics;
using Pelmerel.Mobile.DeltaMasterLight.Ui;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Settings;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Settings.Diagnostics;
using ActivityThread = Android.App.ActivityThread;
using R = Pelmerel.Mobile.DeltaMasterLight.Ui.Resource;

// The app's start is once per process (one setup, one main thread), and layouts inflated by other
// tests would post to the app's main thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ui.Tests;

/// <summary>
/// The app started once for the tests as the README starts it: AndroidHost's Main with a data folder
/// and the stand-in server's settings file, standard input open until the tests end; then it stops
/// with exit code 0.
/// </summary>
public sealed class RunningApp : IDisposable
{
    private readonly string _data = Directory.CreateTempSubdirectory("ui-tests-").FullName;
    private readonly OpenInput _input = new();
    private readonly Thread _host;
    private int _exitCode = -1;

    public RunningApp()
    {
        var settings = Path.Combine(RepositoryRoot(), "stubs", "DeltaAppServer", "data", "servers.dbsettings");
        Console.SetIn(_input);
        _host = new Thread(() => _exitCode = AndroidHost.Program.Main(new[] { "--data", _data, "--open", settings }));
        _host.Start();
    }

    public void Dispose()
    {
        _input.Close();
        _host.Join(TimeSpan.FromSeconds(30));
        Directory.Delete(_data, true);
        Assert.Equal(0, _exitCode);
    }

    /// <summary>Runs the probe on the app's main thread until it gives a value (30 s at most).</summary>
    public async Task<T> WaitOnMainThread<T>(Func<T> probe)
    {
        var handler = new Handler(Looper.MainLooper);
        for (var deadline = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < deadline && _host.IsAlive; await Task.Delay(100))
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            handler.Post(() =>
            {
                try
                {
                    result.SetResult(probe());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            var value = await result.Task.WaitAsync(TimeSpan.FromSeconds(30));
            if (!EqualityComparer<T>.Default.Equals(value, default))
            {
                return value;
            }
        }
        throw new TimeoutException("The app did not come to the state awaited");
    }

    private static string RepositoryRoot()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory.FullName, "Pelmerel.sln")))
        {
            directory = directory.Parent!;
        }
        return directory.FullName;
    }

    /// <summary>Standard input that stays open until closed.</summary>
    private sealed class OpenInput : TextReader
    {
        private readonly ManualResetEventSlim _closed = new();

        public override string? ReadLine()
        {
            _closed.Wait();
            return null;
        }

        public override void Close() => _closed.Set();
    }
}

[CollectionDefinition(nameof(RunningApp))]
public class RunningAppCollection : ICollectionFixture<RunningApp>;

[Collection(nameof(RunningApp))]
public class AppStartTests(RunningApp app)
{
    [Fact]
    public async Task Start_shows_DashboardsVm_with_the_local_applications_and_the_servers_of_the_database()
    {
        // Shown: DashboardsView is on top, its layout bound to DashboardsVm (after the window insets),
        // and the imported settings have reached the servers of the database.
        var (items, list, servers) = await app.WaitOnMainThread(() =>
        {
            if (ActivityThread.CurrentActivity is not DashboardsView { ViewModel: { } vm } view
                || view.FindViewById(R.Id.applicationManagementTableView) is not MvxRecyclerView { ItemsSource: { } itemsSource })
            {
                return default;
            }
            var settingsOfDatabase = Mvx.IoCProvider.Resolve<IServerManagementService>().GetServerSettings().ToArray();
            if (settingsOfDatabase.Any(s => !s.Host.StartsWith("localhost", StringComparison.Ordinal)))
            {
                return default;
            }
            return (vm.ApplicationManagementVm.Items.Select(i => i.ModelObject).ToArray(), itemsSource, settingsOfDatabase);
        });

        Assert.IsType<LocalApplicationsEntryVm>(items[0]);
        Assert.Equal(servers.Select(s => s.Name).Order(), items.OfType<ServerEntryVm>().Select(s => s.Name).Order());
        Assert.NotEmpty(servers);
        Assert.Equal(items.Length, list.Cast<object>().Count());
        // A start through a VIEW intent without data opens no file.
        Assert.False(FilesHelper.IsMatchingIntentType(new Intent(Intent.ActionView)));
    }

    /// <summary>
    /// The settings pages of a Debug build: the default theme has coloured the dashboards, the log
    /// page shows a line logged through the app's logger factory, and About shows its version.
    /// </summary>
    [Fact]
    public async Task Settings_pages_show_the_log_and_About_and_the_default_theme_colours_the_app()
    {
        var dashboards = await app.WaitOnMainThread(() => ActivityThread.CurrentActivity as DashboardsView);
        var vm = dashboards.ViewModel;
        Assert.All(new[] { vm.BackgroundColor, vm.BarBorderColor, vm.NavigationBarVm.TitleFontColor, vm.StatusBarVm.BackgroundColor },
            color => Assert.NotEqual(System.Drawing.Color.Empty, color));

        var line = $"logged for the log page {Guid.NewGuid():N}";
        Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<AppStartTests>().LogWarning(line);
        var navigation = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
        await app.WaitOnMainThread(() => dashboards.FindViewById(R.Id.NavigationBarSettingsButton).PerformClick());
        var settings = await app.WaitOnMainThread(() => ActivityThread.CurrentActivity as SettingsView);
        await app.WaitOnMainThread(() => navigation.Navigate<LogVm>());
        // The page reads the file after it is shown.
        await app.WaitOnMainThread(() => settings.SupportFragmentManager.Fragments.OfType<LogView>().SingleOrDefault()?
            .View.FindViewById<TextView>(R.Id.logText).Text.Contains(line) == true);

        await app.WaitOnMainThread(() => settings.ViewModel.Items.OfType<SelectableLabelItemVm>().Single(i => i.Title == Strings.About).SelectCommand.ExecuteAsync());
        var about = await app.WaitOnMainThread(() => ActivityThread.CurrentActivity as AboutView);
        Assert.Matches(@"^\d+\.\d+\.\d+-Dev \(", about.FindViewById<TextView>(R.Id.AboutVersionDetails).Text);
        await app.WaitOnMainThread(() => about.ViewModel.CloseCommand.ExecuteAsync());
        await app.WaitOnMainThread(() => ActivityThread.CurrentActivity as DashboardsView);
    }
}

using Android.OS;
using MvvmCross;
using MvvmCross.DroidX.RecyclerView;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Ui;
using ActivityThread = Android.App.ActivityThread;
using R = Pelmerel.Mobile.DeltaMasterLight.Ui.Resource;

// The app's start is once per process (one setup, one main thread), and layouts inflated by other
// tests would post to the app's main thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ui.Tests;

/// <summary>
/// The app started as the README starts it: AndroidHost's Main with a data folder and the stand-in
/// server's settings file, standard input open until the test ends.
/// </summary>
public class AppStartTests
{
    [Fact]
    public async Task Start_shows_DashboardsVm_with_the_local_applications_and_the_servers_of_the_database()
    {
        var data = Directory.CreateTempSubdirectory("ui-tests-").FullName;
        var settings = Path.Combine(RepositoryRoot(), "stubs", "DeltaAppServer", "data", "servers.dbsettings");
        var input = new OpenInput();
        Console.SetIn(input);
        var exitCode = -1;
        var host = new Thread(() => exitCode = AndroidHost.Program.Main(new[] { "--data", data, "--open", settings }));
        host.Start();

        // Shown: DashboardsView is on top, its layout bound to DashboardsVm (after the window insets),
        // and the imported settings have reached the servers of the database.
        var (items, list, servers) = await WaitOnMainThread(() =>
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
        }, host);

        Assert.IsType<LocalApplicationsEntryVm>(items[0]);
        Assert.Equal(servers.Select(s => s.Name).Order(), items.OfType<ServerEntryVm>().Select(s => s.Name).Order());
        Assert.NotEmpty(servers);
        Assert.Equal(items.Length, list.Cast<object>().Count());

        input.Close();
        host.Join(TimeSpan.FromSeconds(30));
        Assert.Equal(0, exitCode);
        Directory.Delete(data, true);
    }

    /// <summary>Runs the probe on the app's main thread until it gives a value (30 s at most).</summary>
    private static async Task<T> WaitOnMainThread<T>(Func<T> probe, Thread host)
    {
        var handler = new Handler(Looper.MainLooper);
        for (var deadline = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < deadline && host.IsAlive; await Task.Delay(100))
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
        throw new TimeoutException("DashboardsVm was not shown with its application list");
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

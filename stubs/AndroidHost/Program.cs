// Stands in for the Android system's part in running the app (the host runner, not a library stand-in):
// it gives the app its data folder, runs the main thread with its message queue and synchronization
// context, creates the app's [Application] class (OnCreate) and starts its MainLauncher activity with
// the intent given on the command line; the Android stand-in's ActivityThread then takes the activities
// through their lifecycle (create, start, resume, attach to the window, window insets). Standard input
// is the device's keyboard for the app's dialogs; its end stops the main thread.
//
// dotnet run --project stubs/AndroidHost -- [--data DIR] [--open FILE | --link URL]
using System.Collections.Concurrent;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.Maui.Storage;
using MvvmCross.Base;

namespace AndroidHost;

public static class Program
{
    /// <summary>The app's code, as the package names it.</summary>
    private const string AppAssemblyName = "Pelmerel.Mobile.DeltaMasterLight.Ui";

    public static int Main(string[] args)
    {
        string data = null, open = null, link = null;
        for (var i = 0; i < args.Length; i++)
        {
            var value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--data" when value != null: data = value; i++; break;
                case "--open" when value != null: open = value; i++; break;
                case "--link" when value != null: link = value; i++; break;
                default:
                    Console.Error.WriteLine("usage: AndroidHost [--data DIR] [--open FILE | --link URL]");
                    return 2;
            }
        }

        Looper.PrepareMainLooper();
        var mainContext = new MainThreadContext();
        SynchronizationContext.SetSynchronizationContext(mainContext);
        MvxMainThreadAsyncDispatcher.Instance.MainContext = mainContext;

        if (data != null)
        {
            ActivityThread.DataDirectory = Path.GetFullPath(data);
        }
        Directory.CreateDirectory(ActivityThread.DataDirectory);
        FileSystem.AppDataDirectory = ActivityThread.DataDirectory;
        Console.WriteLine($"[host] data folder {ActivityThread.DataDirectory}");

        var appTypes = Assembly.Load(AppAssemblyName).GetTypes();
        var applicationType = appTypes.Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
        var launcherType = appTypes.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        ForwardStandardInput();

        new Handler(Looper.MainLooper).Post(() =>
        {
            var application = ActivityThread.CreateApplication(applicationType);
            Console.WriteLine($"[host] created {applicationType.Name}");
            var intent = CreateLaunchIntent(application, launcherType, open, link);
            Console.WriteLine($"[host] starting {intent}");
            ActivityThread.StartActivity(intent);
        });

        try
        {
            Looper.Loop();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"[host] the app crashed: {e}");
            return 1;
        }

        Console.WriteLine("[host] end of input, stopped");
        return 0;
    }

    private static Intent CreateLaunchIntent(Context context, Type launcherType, string open, string link)
    {
        var intent = new Intent(context, launcherType);
        if (open != null)
        {
            return intent.SetAction(Intent.ActionView)
                .SetData(Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(open))));
        }
        if (link != null)
        {
            return intent.SetAction(Intent.ActionView)
                .SetData(Android.Net.Uri.Parse(link))
                .AddCategory(Intent.CategoryBrowsable);
        }
        return intent.SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
    }

    /// <summary>
    /// Lines of standard input go to the app (its dialogs read Console.In); at the end of input the
    /// main thread's loop is quit.
    /// </summary>
    private static void ForwardStandardInput()
    {
        var source = Console.In;
        var input = new LineInput();
        Console.SetIn(input);
        new Thread(() =>
        {
            while (source.ReadLine() is { } line)
            {
                input.Lines.Add(line);
            }
            input.Lines.CompleteAdding();
            Looper.MainLooper.Quit();
        }) { IsBackground = true, Name = "stdin" }.Start();
    }

    private sealed class LineInput : TextReader
    {
        public BlockingCollection<string> Lines { get; } = new();

        public override string ReadLine() => Lines.TryTake(out var line, Timeout.Infinite) ? line : null;
    }

    /// <summary>Continuations and posts of the main thread run on its message queue, as on Android.</summary>
    private sealed class MainThreadContext : SynchronizationContext
    {
        private readonly Handler _handler = new(Looper.MainLooper);

        public override void Post(SendOrPostCallback d, object state) => _handler.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                d(state);
                return;
            }
            var done = new TaskCompletionSource();
            _handler.Post(() =>
            {
                try
                {
                    d(state);
                    done.SetResult();
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            done.Task.GetAwaiter().GetResult();
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}

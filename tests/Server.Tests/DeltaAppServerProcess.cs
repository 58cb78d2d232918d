/*
 * Starts the server as a child dotnet process on a fresh port over a private copy of its data
 * folder. The DLL path comes from the test assembly's DeltaAppServerDll metadata, and any extra
 * settings are appended to the command line. The constructor returns only once the bootstrap
 * endpoint answers with success. Dispose kills the process tree, waits for it to exit and deletes
 * the copy.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace Server.Tests;

/// <summary>
/// Runs the server stand-in (stubs/DeltaAppServer) as a process on a free localhost port, over a
/// copy of its data folder that a test may change.
/// </summary>
public sealed class DeltaAppServerProcess : IDisposable
{
    private readonly Process _process;

    public DeltaAppServerProcess(params string[] settings)
    {
        var serverDll = Path.GetFullPath(typeof(DeltaAppServerProcess).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(a => a.Key == "DeltaAppServerDll").Value!);
        DataFolder = Path.Combine(Path.GetTempPath(), "deltaappserver-test-" + Guid.NewGuid().ToString("N"));
        CopyFolder(Path.Combine(Path.GetDirectoryName(serverDll)!, "data"), DataFolder);

        Port = FreePort();
        var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { serverDll, "--urls", $"https://localhost:{Port}", "--data", DataFolder }.Concat(settings))
            startInfo.ArgumentList.Add(arg);
        _process = Process.Start(startInfo)!;
        // Output is redirected and read by handlers that discard it, so the child never stalls on
        // a full pipe.
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        WaitUntilAnswering();
    }

    public int Port { get; }

    /// <summary>The host as the app's server setting takes it.</summary>
    public string Host => $"localhost:{Port}";

    public string DataFolder { get; }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Port 0 lets the system pick a free port, which is read back before the listener stops.
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private void WaitUntilAnswering()
    {
        using var client = new HttpClient();
        var stopwatch = Stopwatch.StartNew();
        while (true)
        {
            try
            {
                // With .Result, connection failures arrive as AggregateException. They are retried
                // every 200 ms only for 30 seconds and while the process is alive; after that the
                // exception escapes and the constructor throws.
                if (client.GetAsync($"https://{Host}/api/bootstrap").Result.IsSuccessStatusCode)
                    return;
            }
            catch (AggregateException) when (stopwatch.Elapsed < TimeSpan.FromSeconds(30) && !_process.HasExited)
            {
                Thread.Sleep(200);
            }
        }
    }

    private static void CopyFolder(string source, string target)
    {
        Directory.CreateDirectory(target);
        // Only top-level files are copied, not subfolders, and existing files are overwritten.
        foreach (var file in Directory.GetFiles(source))
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
    }

    public void Dispose()
    {
        _process.Kill(true);
        _process.WaitForExit();
        _process.Dispose();
        Directory.Delete(DataFolder, true);
    }
}

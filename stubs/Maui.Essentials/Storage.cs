// Stand-in for Microsoft.Maui.Storage (FileSystem, Preferences, SecureStorage) of MAUI Essentials:
// values are kept in JSON files under the app's data folder, which the host sets.
using System.Reflection;
using System.Text.Json.Nodes;

namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    /// <summary>
    /// The app's data folder. The host (or a test) sets it; by default a folder named after the
    /// entry assembly under the user's local application data.
    /// </summary>
    public static string AppDataDirectory { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
        Assembly.GetEntryAssembly()?.GetName().Name ?? "app");
}

public static class Preferences
{
    private static readonly KeyValueFile Store = new("preferences.json");

    public static void Set(string key, string value) => Store.Set(key, value);

    public static string Get(string key, string defaultValue) => Store.Get(key) ?? defaultValue;
}

public static class SecureStorage
{
    private static readonly KeyValueFile Store = new("securestorage.json");

    public static Task SetAsync(string key, string value)
    {
        Store.Set(key, value);
        return Task.CompletedTask;
    }

    public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));

    public static bool Remove(string key) => Store.Remove(key);
}

/// <summary>
/// A string dictionary kept in one JSON file under FileSystem.AppDataDirectory, read and written
/// whole on each call, so a change of the data folder takes effect at once.
/// </summary>
internal sealed class KeyValueFile
{
    private readonly string _fileName;
    private readonly object _lock = new();

    public KeyValueFile(string fileName)
    {
        _fileName = fileName;
    }

    private string FilePath => Path.Combine(FileSystem.AppDataDirectory, _fileName);

    public string Get(string key)
    {
        lock (_lock)
        {
            return Read().TryGetValue(key, out var value) ? value : null;
        }
    }

    public void Set(string key, string value)
    {
        lock (_lock)
        {
            var values = Read();
            if (value == null)
            {
                values.Remove(key);
            }
            else
            {
                values[key] = value;
            }
            Write(values);
        }
    }

    public bool Remove(string key)
    {
        lock (_lock)
        {
            var values = Read();
            var removed = values.Remove(key);
            Write(values);
            return removed;
        }
    }

    private Dictionary<string, string> Read()
    {
        return System.IO.File.Exists(FilePath)
            ? JsonNode.Parse(System.IO.File.ReadAllText(FilePath))!.AsObject().ToDictionary(p => p.Key, p => (string)p.Value!)
            : new();
    }

    private void Write(Dictionary<string, string> values)
    {
        Directory.CreateDirectory(FileSystem.AppDataDirectory);
        System.IO.File.WriteAllText(FilePath, new JsonObject(values.Select(p => KeyValuePair.Create(p.Key, (JsonNode?)p.Value))).ToJsonString());
        if (!OperatingSystem.IsWindows())
        {
            System.IO.File.SetUnixFileMode(FilePath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
    }
}

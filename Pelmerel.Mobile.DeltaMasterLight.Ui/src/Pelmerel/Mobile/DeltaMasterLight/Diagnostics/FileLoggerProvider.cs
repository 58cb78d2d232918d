using Microsoft.Extensions.Logging;

namespace Pelmerel.Mobile.DeltaMasterLight.Diagnostics;

/// <summary>
/// Appends the app's log lines to the log file that Diagnostics shows, sends by mail and clears.
/// The file is opened for each line only, so it can be read and deleted at any time.
/// </summary>
internal sealed class FileLoggerProvider(string logFile) : ILoggerProvider
{
    private readonly object _sync = new();

    public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

    private void Append(string text)
    {
        lock (_sync)
        {
            File.AppendAllText(logFile, text);
        }
    }

    public void Dispose()
    {
    }

    private sealed class FileLogger(FileLoggerProvider provider, string categoryName) : ILogger
    {
        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {logLevel}: {categoryName}[{eventId.Id}] {formatter(state, exception)}{Environment.NewLine}";
            provider.Append(exception == null ? line : line + exception + Environment.NewLine);
        }
    }
}

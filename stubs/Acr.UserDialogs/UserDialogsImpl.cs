// Stand-in for Acr.UserDialogs' platform implementation, on the console: alerts print their
// title and message and are dismissed at once; a confirmation prints its question and reads the
// answer from standard input ("y" is OK; an empty line or no input is cancel). Alert(AlertConfig)
// is the one place an alert is shown, so a platform subclass can show its own dialog there.
namespace Acr.UserDialogs;

public class UserDialogsImpl : IUserDialogs
{
    public IDisposable Alert(string message, string title = null, string okText = null)
        => Alert(new AlertConfig { Message = message, Title = title, OkText = okText });

    public virtual IDisposable Alert(AlertConfig config)
    {
        Console.WriteLine($"[{config.Title}] {config.Message} ({config.OkText})");
        config.OnAction?.Invoke();
        return new Dismissal(null);
    }

    public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
    {
        var dismissed = new TaskCompletionSource();
        var alert = Alert(new AlertConfig { Message = message, Title = title, OkText = okText, OnAction = () => dismissed.TrySetResult() });
        cancelToken?.Register(() =>
        {
            alert.Dispose();
            dismissed.TrySetCanceled();
        });
        return dismissed.Task;
    }

    public virtual Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
    {
        Console.WriteLine($"[{title}] {message} (y = {okText}, other = {cancelText})");
        var answer = Console.In.ReadLine();
        return Task.FromResult(string.Equals(answer?.Trim(), "y", StringComparison.OrdinalIgnoreCase));
    }

    public virtual IDisposable ShowLoading(string title = null, MaskType? maskType = null)
    {
        Console.WriteLine($"[loading] {title}");
        return new Dismissal(HideLoading);
    }

    public virtual void HideLoading()
    {
        Console.WriteLine("[loading done]");
    }

    private sealed class Dismissal : IDisposable
    {
        private Action _onDispose;

        public Dismissal(Action onDispose)
        {
            _onDispose = onDispose;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref _onDispose, null)?.Invoke();
        }
    }
}

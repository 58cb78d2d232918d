// Stand-in for Acr.UserDialogs' IUserDialogs: the device's dialogs as the app calls them.
namespace Acr.UserDialogs;

public interface IUserDialogs
{
    IDisposable Alert(string message, string title = null, string okText = null);

    Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

    Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);

    IDisposable ShowLoading(string title = null, MaskType? maskType = null);

    void HideLoading();
}

public enum MaskType
{
    Black
}

public class AlertConfig
{
    public string Title { get; set; }

    public string Message { get; set; }

    public string OkText { get; set; }

    /// <summary>
    /// Runs when the alert is dismissed with OK.
    /// </summary>
    public Action OnAction { get; set; }
}

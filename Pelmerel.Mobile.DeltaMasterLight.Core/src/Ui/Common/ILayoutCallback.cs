namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Common
{
    /// <summary>
    /// Interface that allows to resolve a callback on the size of a view in virtualized scroll views.
    /// </summary>
    public interface ILayoutCallback
    {
        /// <summary>
        /// Raised when the view's size changes, so virtualized scroll views can measure the cell
        /// across the scroll direction.
        /// </summary>
        event EventHandler LayoutUpdated;

        /// <summary>
        /// Disposing the returned object removes the handler again, so the subscriber does not have
        /// to keep the delegate to unsubscribe.
        /// </summary>
        IDisposable AddLayoutUpdatedHandler(EventHandler handler);
    }
}

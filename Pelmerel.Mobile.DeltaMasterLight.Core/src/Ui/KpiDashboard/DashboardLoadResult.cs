namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    /// <summary>
    /// Forbidden is reported separately from Error, so a missing permission can be shown
    /// differently from a failure.
    /// </summary>
    public enum DashboardLoadResult
    {
        Forbidden,
        Error,
        /// <summary>
        /// Loading was Ok.
        /// </summary>
        Ok
    }
}

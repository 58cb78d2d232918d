namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;

/// <summary>
/// Enum for order types on kpi value or by structure element sorting.
/// </summary>
public enum OrderType
{
    /// <summary>
    /// Each Inverted value reverses the order of its base value. BySortId and ByName follow the
    /// structure's own ordering.
    /// </summary>
    ByInformationValue,
    ByInformationValueInverted,
    ByEvaluationValue,
    ByEvaluationValueInverted,
    ByNavigationValue,
    ByNavigationValueInverted,
    BySortId,
    ByName,
    ByNameInverted
}

/*
 * Distinguishes the two kpi value kinds: Information and Deviation.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    public enum KpiValueType
    {
        Information, 
        Deviation
    }
}

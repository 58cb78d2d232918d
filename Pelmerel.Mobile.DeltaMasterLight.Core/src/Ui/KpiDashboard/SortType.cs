/*
 * Sort modes: Structure, or positive and negative variants of the information, evaluation and
 * navigation values.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    public enum SortType
    {
        Structure, 
        PositiveInformationValue, 
        NegativeInformationValue, 
        PositiveEvaluationValue, 
        NegativeEvaluationValue,
        PositiveNavigationValue,
        NegativeNavigationValue,
    }
}

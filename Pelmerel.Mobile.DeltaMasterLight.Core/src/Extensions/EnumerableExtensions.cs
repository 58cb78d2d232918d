/*
 * Sorts KPI element view models and scales their numbers by one of three values: the information
 * value, or deviation value 0 (evaluation) or 1 (navigation). The SortType picks both the value
 * and the direction. SortBy orders the elements, and ApplyPelmerelNumberValues gives the chosen
 * value of each element the largest absolute value across the whole set. An unknown SortType
 * leaves the order as it is and sets nothing.
 */
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Extensions;

public static class EnumerableExtensions
{
    public static IEnumerable<ElementVm> SortBy(this IEnumerable<ElementVm> viewModels, SortType sortType)
    {
        // Each known case returns a materialized list. Nullable values compare as less than any
        // number, so nulls come first in ascending order and last in descending order. An unknown
        // sort type returns the input sequence itself.
        return sortType switch
        {
            SortType.PositiveInformationValue => viewModels.OrderByDescending(v => v.InformationValue.Value).ToList(),
            SortType.NegativeInformationValue => viewModels.OrderBy(v => v.InformationValue.Value).ToList(),
            SortType.PositiveEvaluationValue => viewModels.OrderByDescending(vm => vm.DeviationValues[0].Value).ToList(),
            SortType.PositiveNavigationValue => viewModels.OrderByDescending(vm => vm.DeviationValues[1].Value).ToList(),
            SortType.NegativeEvaluationValue => viewModels.OrderBy(vm => vm.DeviationValues[0].Value).ToList(),
            SortType.NegativeNavigationValue => viewModels.OrderBy(vm => vm.DeviationValues[1].Value).ToList(),
            _ => viewModels
        };
    }

    public static IEnumerable<ElementVm> ApplyPelmerelNumberValues(this IEnumerable<ElementVm> viewModels, SortType sortType, ColorInterpretation colorInterpretation)
    {
        // The input is materialized first. This ensures that the max pass, the update loop and the
        // returned sequence all see the same element instances, even when the input is a deferred
        // query.
        viewModels = viewModels.ToArray();
        double[] values;
        var maxValue = 0.0;
        switch (sortType)
        {
            case SortType.PositiveInformationValue:
            case SortType.NegativeInformationValue:
                // Null values are skipped and signs dropped, so the values -8, 5 and null give a
                // maxValue of 8. An empty or all-null set gives 0.
                values = viewModels.Where(vm => vm.InformationValue.Value != null).Select(vm => Math.Abs(vm.InformationValue.Value.Value)).ToArray();
                maxValue = values.Any() ? values.Max() : 0;
                break;

            case SortType.PositiveEvaluationValue:
            case SortType.NegativeEvaluationValue:
                values = viewModels.Where(vm => vm.DeviationValues[0].Value != null).Select(vm => Math.Abs(vm.DeviationValues[0].Value.Value)).ToArray();
                maxValue = values.Any() ? values.Max() : 0;
                break;

            case SortType.PositiveNavigationValue:
            case SortType.NegativeNavigationValue:
                values = viewModels.Where(vm => vm.DeviationValues[1].Value != null).Select(vm => Math.Abs(vm.DeviationValues[1].Value.Value)).ToArray();
                maxValue = values.Any() ? values.Max() : 0;
                break;
        }

        // Every element receives the same maxValue, so the scaling is relative to the whole set.
        // The array is returned with its elements changed in place.
        foreach (var vm in viewModels)
        {
            switch (sortType)
            {
                case SortType.PositiveInformationValue:
                case SortType.NegativeInformationValue:
                    vm.InformationValue.SetPelmerelNumberValues(maxValue, colorInterpretation);
                    break;

                case SortType.PositiveEvaluationValue:
                case SortType.NegativeEvaluationValue:
                    vm.DeviationValues[0].SetPelmerelNumberValues(maxValue, colorInterpretation);
                    break;

                case SortType.PositiveNavigationValue:
                case SortType.NegativeNavigationValue:
                    vm.DeviationValues[1].SetPelmerelNumberValues(maxValue, colorInterpretation);
                    break;
            }
        }
        return viewModels;
    }
}

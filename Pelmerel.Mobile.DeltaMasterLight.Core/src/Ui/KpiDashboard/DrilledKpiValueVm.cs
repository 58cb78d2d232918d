using System;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    /// <summary>
    /// A value in a row of a drill. Its text is coloured and sized relative to the other rows of
    /// the drill (Pelmerel numbers), and it can show its share of the value it was drilled from.
    /// </summary>
    public class DrilledKpiValueVm : KpiValueBaseVm
    {
        private readonly ElementVm _parent;
        private bool _isPercentageModeActive;

        /// <summary>
        /// Deviations are formatted with a plus sign on positive values.
        /// </summary>
        public DrilledKpiValueVm(ElementVm parent, KpiValueDto kpiValue, bool isDeviation, bool invertSign, double scaleFactor,
            NumberPresentationMode numberPresentationMode, BiColorThresholdsDto biColorThresholds, KpiValueType kpiValueType)
            : base(kpiValue, isDeviation, invertSign, scaleFactor, numberPresentationMode, kpiValueType)
        {
            _parent = parent ?? throw new ArgumentNullException(nameof(parent));
            BiColorThresholds = biColorThresholds;
            FontColor = Ui.DefaultFontColor;
            Sparkline = _parent.KpiValueGroupVm.ConstructSparkline(this);
        }

        public BiColorThresholdsDto BiColorThresholds { get; }

        /// <summary>
        /// While active, the value is shown as its share of the same value of the row or value
        /// group the drill was made from.
        /// </summary>
        public bool IsPercentageModeActive
        {
            get => _isPercentageModeActive;
            private set => SetProperty(ref _isPercentageModeActive, value);
        }

        /// <summary>
        /// Only plain amounts can be shown as shares; percentages, time spans and status texts
        /// cannot.
        /// </summary>
        public bool CanTogglePercentageMode()
        {
            return ValueType == Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Common.ValueType.Absolute && !IsStatus;
        }

        /// <summary>
        /// The share does not depend on the number format, so it is shown at once; when the mode
        /// is switched off, the caller formats the value again.
        /// </summary>
        public void TogglePercentageMode()
        {
            IsPercentageModeActive = !IsPercentageModeActive;
            if (IsPercentageModeActive)
            {
                UpdateDisplayedValueAndFormat(NumberFormat.Detailed);
            }
        }

        /// <summary>
        /// Formats the value the way the dashboard's number presentation asks for.
        /// </summary>
        public void SetDisplayedValueAndFormat()
        {
            UpdateDisplayedValueAndFormat(NumberPresentationMode == NumberPresentationMode.Compact
                ? NumberFormat.CompactWithWords
                : NumberFormat.Detailed);
        }

        /// <summary>
        /// Sizes and colours the text relative to maxValue, the largest magnitude among the rows of
        /// the drill. Without Pelmerel numbers the default font height is kept.
        /// </summary>
        public void SetPelmerelNumberValues(double maxValue, ColorInterpretation colorInterpretation)
        {
            FontHeight = NumberPresentationMode == NumberPresentationMode.DetailedNoPelmerelNumbers
                ? Ui.DefaultFontHeight
                : FontScaling.FontSize(Value, maxValue);
            FontColor = DetermineColor(maxValue, colorInterpretation);
        }

        /// <summary>
        /// Dynamic colouring takes precedence; information values are coloured against the KPI's
        /// thresholds, deviations with the two-colour scale.
        /// </summary>
        private System.Drawing.Color DetermineColor(double maxValue, ColorInterpretation colorInterpretation)
        {
            if (IsDynamicColoringActive)
            {
                return BusinessColor.DetermineBusinessColorForDynamicValue(KpiValue.DynamicColorValue);
            }

            if (KpiValueType == KpiValueType.Information)
            {
                return BusinessColor.DetermineBusinessColor(BiColorThresholds, Value, 0, maxValue, out _, colorInterpretation, ScaleFactor);
            }

            return BusinessColor.DetermineBusinessColor(Value, 0, maxValue, out _, colorInterpretation);
        }

        protected override bool NeedsSpecialFormatting()
        {
            return IsPercentageModeActive;
        }

        /// <summary>
        /// The share is always shown in detail, e.g. "12.5 %"; without a non-zero parent value it
        /// is unavailable.
        /// </summary>
        protected override string[] GetSpecialFormat(NumberFormat targetNumberFormat)
        {
            var parentValue = GetParentValue();
            double? share = parentValue is null or 0d ? null : Value / parentValue;

            return ValueFormatter.FormatValue(share, null, Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Common.ValueType.Percent,
                NumberFormat.Detailed, FormatValueWithPositiveSign);
        }

        /// <summary>
        /// The same value of the row or value group that the parent structure drills.
        /// </summary>
        private double? GetParentValue()
        {
            var container = _parent.Parent?.Parent?.Parent;
            return container != null && container.Values.TryGetValue(KpiValue.Id, out var parentValue)
                ? parentValue.Value
                : null;
        }
    }
}

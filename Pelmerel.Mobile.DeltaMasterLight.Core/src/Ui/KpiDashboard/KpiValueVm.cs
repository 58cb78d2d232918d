/*
 * A view model for one KPI value inside a value group. Its sign inversion, scale factor and number
 * presentation mode come from the group's parent KPI, and it shows an "unavailable" text while the
 * group is unavailable. Callers switch it between unscaled display (font height 13, optional
 * bracket outlier marking) and scaled deviation display (font height from ScaledFontHeight).
 * Update swaps in a new DTO and refreshes the sparkline the group built for this value, and
 * HideContent passes a flag to the view through an interaction.
 */
using System;
using System.Drawing;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using MvvmCross.ViewModels;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Common;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    public class KpiValueVm : KpiValueBaseVm
    {
        #region fields

        private readonly KpiValueGroupVm _parent;
        public int ScaledFontHeight = 13;
        private Common.BorderType _captionBorderType = Common.BorderType.All;
        private readonly MvxInteraction<bool> _hideContentInteraction = new MvxInteraction<bool>();

        #endregion fields

        /// <summary>
        /// Builds a value around an empty id, with no parent group and no sparkline.
        /// </summary>
        public KpiValueVm() : base(new KpiValueDto(KpiValueIdDto.Empty))
        {
        }

        /// <summary>
        /// The base arguments are read before the null check below, so a null parent first falls
        /// back to no inversion, scale 1 and compact mode, then throws ArgumentNullException.
        /// </summary>
        public KpiValueVm(KpiValueDto kpiValue, bool formatValueWithPositiveSign, KpiValueGroupVm parent, KpiValueType kpiValueType)
            : base(kpiValue, formatValueWithPositiveSign, parent?.Parent.Kpi.InvertSign ?? false, parent?.Parent.Kpi.ScaleFactor ?? 1, parent?.NumberPresentationMode ?? NumberPresentationMode.Compact, kpiValueType)
        {
            _parent = parent ?? throw new ArgumentNullException(nameof(parent));
            // Runs after _parent is set, because the group builds the sparkline from this
            // instance.
            Sparkline = _parent.ConstructSparkline(this);
            FontColor = Color.White;
        }

        public bool IsNonZero
        {
            get
            {
                if (Value == null)
                {
                    return false;
                }

                // double.Epsilon is the smallest positive double, so only null or an exact zero
                // (including -0.0) counts as zero.
                return Math.Abs(Value.Value) >= double.Epsilon;
            }
        }

        public float CaptionHeight => 23;

        public override string DisplayedValue
        {
            get => _parent.IsUnavailable
                ? DataStrings.Unavailable
                : base.DisplayedValue;
            protected set => base.DisplayedValue = value;
        }

        public BorderType CaptionBorderType
        {
            get => _captionBorderType;
            set => SetProperty(ref _captionBorderType, value);
        }

        public IMvxInteraction<bool> HideContentInteraction => _hideContentInteraction;

        public void SetUnscaledValues(SortType sortType, bool isDeviationValue)
        {
            // Evaluation sorts of plain numbers always use the detailed format and never get
            // outlier brackets.
            if ((sortType == SortType.PositiveEvaluationValue || sortType == SortType.NegativeEvaluationValue) && !IsPercent && !IsTimeSpan)
            {
                UpdateDisplayedValueAndFormat(NumberFormat.Detailed);
            }
            else
            {
                UpdateDisplayedValueAndFormat(NumberPresentationMode == NumberPresentationMode.Compact ? NumberFormat.CompactWithWords : NumberFormat.Detailed);

                if (IsOutlierVisible(sortType, isDeviationValue))
                {
                    // Opens the bracket on the value text and closes it on the format text, so
                    // together they read as one bracketed value.
                    DisplayedValue = "[" + DisplayedValue;
                    DisplayedFormat += "]";
                }
            }

            FontHeight = 13;
        }
        
        public void SetScaledDeviationValues()
        {
            FontHeight = ScaledFontHeight;
            UpdateDisplayedValueAndFormat(NumberPresentationMode == NumberPresentationMode.Compact ? NumberFormat.CompactWithWords : NumberFormat.Detailed);
        }

        /// <summary>
        /// Information outliers mark only non-deviation values. Deviation outliers mark evaluation
        /// and navigation sorts, and also information sorts when the group has no deviation value.
        /// Any other sort type never marks a deviation outlier.
        /// </summary>
        private bool IsOutlierVisible(SortType sortType, bool isDeviationValue)
        {
            return (_parent.IsInformationValueOutlier && !isDeviationValue) ||
                   (_parent.IsDeviationValueOutlier && (((sortType == SortType.PositiveEvaluationValue || sortType == SortType.NegativeEvaluationValue || sortType == SortType.PositiveNavigationValue || sortType == SortType.NegativeNavigationValue) && _parent.HasDeviationValue)
                               || ((sortType == SortType.PositiveEvaluationValue || sortType == SortType.NegativeEvaluationValue || sortType == SortType.PositiveNavigationValue ||
                                    sortType == SortType.NegativeNavigationValue || sortType == SortType.NegativeInformationValue || sortType == SortType.PositiveInformationValue) &&
                                   !_parent.HasDeviationValue)));
        }

        public void Update(KpiValueDto newValue)
        {
            // The DTO is replaced before the sparkline refresh runs.
            KpiValue = newValue;
            Sparkline.Update();
        }

        public void HideContent(bool value)
        {
            _hideContentInteraction.Raise(value);
        }

        protected override bool NeedsSpecialFormatting()
        {
            // Opts out of special formatting, which is why GetSpecialFormat returns null.
            return false;
        }

        protected override string[] GetSpecialFormat(NumberFormat targetNumberFormat)
        {
            return null;
        }
    }
}

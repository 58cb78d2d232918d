/*
 * Abstract MVVM view model that turns a KPI value DTO into bindable display state. Value reads
 * either the current value or the historic entry chosen through DisplayHistoricData, then applies
 * the scale factor and sign inversion. UpdateDisplayedValueAndFormat turns that number into a
 * value string and a format string, using a status text, the subclass's special formatting or
 * ValueFormatter. Selecting a historic index does not refresh the strings here, so
 * UpdateDisplayedValueAndFormat has to be called afterwards. Two helpers return the largest
 * positive and the smallest negative historic value after scaling.
 */
#region Using Directives

using System;
using System.Drawing;

using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Common;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;

using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System.Linq;

#endregion

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    /// <summary>
    /// Subclasses decide whether they format values themselves and pass the display options through
    /// one of the two constructors.
    /// </summary>
    public abstract class KpiValueBaseVm : MvxViewModel
    {
        private Color _fontColor;
        private string _displayedSparklineDeviation;
        private SparklineVm _sparkline;
        /// <summary>
        /// -1 means no historic entry is selected, so Value shows the current value. Any other
        /// number is used directly as the index into KpiValue.HistoricData when history data
        /// exists.
        /// </summary>
        public int SelectedHistoricDataIndex { get; private set; } = -1;
        
        #region Abstract Methods 

        /// <summary>
        /// When this returns true, GetSpecialFormat replaces ValueFormatter for every non-status
        /// value.
        /// </summary>
        protected abstract bool NeedsSpecialFormatting();
        /// <summary>
        /// The caller reads element 0 as the displayed value and element 1 as the displayed format,
        /// so the array needs at least two entries.
        /// </summary>
        protected abstract string[] GetSpecialFormat(NumberFormat targetNumberFormat);
        
        #endregion

        #region Non-Public Members - For Properties Which Do Not Need Raising PropertyChanged Event

        /// <summary>
        /// Initial display state before any update: white background, height 13 and empty strings.
        /// </summary>
        private Color _backgroundColor = Color.White;
        private int _fontHeight = 13;
        private string _displayedValue = "";
        private string _displayedFormat = "";

        #endregion
        
        #region Protected Members

        /// <summary>
        /// Handed to ValueFormatter so that positive numbers get an explicit plus sign.
        /// </summary>
        protected bool FormatValueWithPositiveSign { get; }

        /// <summary>
        /// Non-percent values are divided by this factor. For percent values only its sign is used.
        /// </summary>
        public double ScaleFactor { get; }

        public bool InvertSign { get; }

        protected NumberPresentationMode NumberPresentationMode { get; }

        #endregion

        #region "Constructors"

        /// <summary>
        /// By default the value is shown unscaled, with no sign inversion and no forced plus sign,
        /// in compact presentation as an information value.
        /// </summary>
        protected KpiValueBaseVm(KpiValueDto kpiValue) : this(kpiValue, false, false, 1.0, NumberPresentationMode.Compact, KpiValueType.Information)
        {
        }

        /// <summary>
        /// Throws when kpiValue is null or the scale factor is zero. All the options are fixed for
        /// the lifetime of the instance.
        /// </summary>
        protected KpiValueBaseVm(KpiValueDto kpiValue, bool formatValueWithPositiveSign, bool invertSign, double scaleFactor, NumberPresentationMode numberPresentationMode, KpiValueType kpiValueType)
        {
            KpiValue = kpiValue ?? throw new ArgumentNullException(nameof(kpiValue));

            FormatValueWithPositiveSign = formatValueWithPositiveSign;
            InvertSign = invertSign;

            // A zero factor is rejected because Value and both historic helpers divide by it.
            if (Math.Abs(scaleFactor) < Double.Epsilon)
            {
                throw new ArgumentException(nameof(scaleFactor));
            }

            ScaleFactor = scaleFactor;

            NumberPresentationMode = numberPresentationMode;
            KpiValueType = kpiValueType;
        }

        #endregion
        
        #region Public Properties

        public KpiValueDto KpiValue { get; protected set; }

        public double? Value
        {
            get
            {
                // A null source stays null through the lifted arithmetic below.
                double? sourceValue =
                    IsHistoricDataSelected
                        ? KpiValue.HistoricData[SelectedHistoricDataIndex].Value
                        : KpiValue.Value;

                // Percent values keep their magnitude, for example 0.12 with ScaleFactor -1000 and
                // no inversion gives -0.12.
                if (IsPercent)
                {
                    return InvertSign
                               ? -sourceValue * Math.Sign(ScaleFactor)
                               : +sourceValue * Math.Sign(ScaleFactor);
                }

                // Example: 2500 with ScaleFactor 1000 gives 2.5, or -2.5 when InvertSign is set.
                return InvertSign
                           ? sourceValue * (-1.0 / ScaleFactor)
                           : sourceValue * (1.0 / ScaleFactor);
            }
        }

        public Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Common.ValueType ValueType
        {
            get
            {
                return KpiValue.Format.DetermineValueType();
            }
        }

        public bool IsPercent
        {
            get
            {
                return KpiValue.Format?.IsAnyPercentageFormat() == true;
            }
        }

        public bool IsTimeSpan
        {
            get
            {
                return ValueType == Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Common.ValueType.TimeSpan;
            }
        }

        public bool IsStatus
        {
            get
            {
                return KpiValue.IsStatus;
            }
        }

        public string Caption
        {
            get
            {
                return KpiValue.Name ?? string.Empty;
            }
        }

        public bool HasHistoryData
        {
            get
            {
                // Both the DTO flag and a non-null list are required before the historic index is
                // honoured.
                return KpiValue.HasHistoryData && KpiValue.HistoricData != null;
            }
        }

        protected bool IsHistoricDataSelected
        {
            get
            {
                return HasHistoryData && SelectedHistoricDataIndex != -1;
            }
        }

        /// <summary>
        /// Indicates whether a dynamic color value is set for the kpi value.
        /// </summary>
        public bool IsDynamicColoringActive
        {
            get
            {
                // -2.0 marks "no dynamic color". Any value differing from it by at least
                // Double.Epsilon counts as active.
                return Math.Abs(KpiValue.DynamicColorValue - -2.0) >= Double.Epsilon;
            }
        }

        public KpiValueType KpiValueType { get; }

        /// <summary>
        /// Not created in this class; whoever builds the view model assigns it.
        /// </summary>
        public IMvxCommand ClickedCommand { get; set; }

        public Color FontColor 
        { 
            get { return _fontColor; } 
            // SetProperty stores the value and raises PropertyChanged only when the value actually
            // changes.
            protected set { SetProperty(ref _fontColor, value); }
        }

        public Color BackgroundColor 
        { 
            get { return _backgroundColor; } 
            set { SetProperty(ref _backgroundColor, value); } 
        }

        public int FontHeight 
        { 
            get { return _fontHeight; } 
            set { SetProperty(ref _fontHeight, value); } 
        }

        public virtual string DisplayedValue 
        { 
            get { return _displayedValue; } 
            protected set { SetProperty(ref _displayedValue, value); } 
        }

        public string DisplayedFormat 
        { 
            get { return _displayedFormat; } 
            protected set { SetProperty(ref _displayedFormat, value); } 
        }
        
        public SparklineVm Sparkline
        {
            get { return _sparkline; }
            set { SetProperty(ref _sparkline, value); }
        }
        
        public string DisplayedSparklineDeviation
        {
            get
            {
                return _displayedSparklineDeviation;
            }
            set
            {
                // Both notifications are raised on every assignment, because the visibility of the
                // '%' sign is derived from this text and bindings to it would otherwise go stale.
                _displayedSparklineDeviation = value;
                RaisePropertyChanged(() => DisplayedSparklineDeviation);
                RaisePropertyChanged(() => IsSparklineDeviationFormatVisibile);
            }
        }

        /// <summary>
        /// Always '%'.
        /// </summary>
        public string SparklineDeviationFormat
        {
            get
            {
                return "%";
            }
        }

        /// <summary>
        /// True if a sparkline deviation is displayed, false if not. 
        /// Use this property to bind the visibility of sparkline deviation format string. 
        /// </summary>
        public bool IsSparklineDeviationFormatVisibile
        {
            get
            {
                return !String.IsNullOrWhiteSpace(_displayedSparklineDeviation);
            }
        }
        
        #endregion

        /// <summary>
        /// Only records the index, and -1 returns to the current value. Overrides may do more, but
        /// here the displayed strings stay unchanged until UpdateDisplayedValueAndFormat runs.
        /// </summary>
        public virtual void DisplayHistoricData(int index)
        {
            SelectedHistoricDataIndex = index;
        }

        public void UpdateDisplayedValueAndFormat(NumberFormat targetNumberFormat)
        {
            // The scaled Value is the lookup key. When a status KPI has no text for its value, it
            // falls through to numeric formatting.
            if (IsStatus && Value.HasValue)
            {
                string statusText;
                if (KpiValue.StatusTextsByValue.TryGetValue(Value.Value, out statusText))
                {
                    DisplayedValue = statusText;
                    DisplayedFormat = string.Empty;

                    return;
                }
            }

            string[] valueAndFormat;

            // Status texts take priority; only after that are special and standard formatting
            // chosen between.
            if (NeedsSpecialFormatting())
            {
                valueAndFormat = GetSpecialFormat(targetNumberFormat);
            }
            else
            {
                valueAndFormat = ValueFormatter.FormatValue(Value, KpiValue.Format, ValueType, targetNumberFormat, FormatValueWithPositiveSign);
            }

            DisplayedValue = valueAndFormat[0];
            DisplayedFormat = valueAndFormat[1];
        }

        /// <summary>
        /// Returns null for status KPIs, for a null history list or when no entry is positive after
        /// scaling. It does not check HasHistoryData.
        /// </summary>
        public double? GetBiggestPositiveHistoricValue()
        {
            if (IsStatus)
            {
                return null;
            }

            // Negative if the kpi is 'positive-is-bad'.
            var scaleFactor = InvertSign ? -1.0 / ScaleFactor : 1.0 / ScaleFactor;

            double[] values = KpiValue.HistoricData?
                .Where(v => v.Value.HasValue && v.Value * scaleFactor > 0.0)
                .Select(v => v.Value!.Value * scaleFactor)
                .ToArray();

            if (values == null || values.Length == 0)
            {
                return null;
            }

            return values.Max();
        }

        /// <summary>
        /// Mirror of GetBiggestPositiveHistoricValue that returns the most negative scaled value.
        /// With the same entries it gives -0.5, or -2 with InvertSign.
        /// </summary>
        public double? GetSmallestNegativeHstoricValue()
        {
            if (IsStatus)
            {
                return null;
            }

            var scaleFactor = InvertSign ? -1.0 / ScaleFactor : 1.0 / ScaleFactor;   // negative if kpi is 'positive-is-bad'

            double[] values = KpiValue.HistoricData?
                .Where(v => v.Value.HasValue && v.Value.Value * scaleFactor < 0.0)
                .Select(v => v.Value!.Value * scaleFactor)
                .ToArray();

            if (values == null || values.Length == 0)
            {
                return null;
            }

            // Min picks the value furthest below zero, because only negative scaled values remain.
            return values.Min();
        }
    }
}

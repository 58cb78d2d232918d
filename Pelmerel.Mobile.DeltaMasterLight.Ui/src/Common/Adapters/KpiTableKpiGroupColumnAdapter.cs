/*
 * Backs one horizontal column of KPI group cells in an MvvmCross RecyclerView and keeps the height
 * of the hosting list in step with the largest font its element cells need. A static cache shared
 * by all instances maps pixel text sizes to measured line heights. Initialize fills that cache and
 * derives the fixed height sums used here and by KpiTableSourceAdapter, so it has to run before
 * any height lookup. Setting ItemsSource passes the items through EnumerableWithDummies, and
 * OnItemsSourceSet then recomputes the list height and the bottom spacer. Each bound ElementCell
 * receives ChallengeAndUpdateAllHeights and SetBottomMargin as callbacks, so a cell can trigger
 * the same recalculation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AndroidX.RecyclerView.Widget;
using Android.App;
using Android.Views;
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Core.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Binding.Attributes;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters
{
    [Register("pelmerel.mobile.deltamasterlight.ui.common.adapters.kpitablekpigroupcolumnadapter")]
    public class KpiTableKpiGroupColumnAdapter : MvxRecyclerAdapter
    {
        #region Static Fields
        /// <summary>
        /// Maps a rounded pixel text size to the rounded Bottom minus Top font-metrics height
        /// measured for it; it is filled only by MeasureAndAdd.
        /// </summary>
        private static readonly Dictionary<int, int> ViewHeightsTextHeights = new Dictionary<int, int>();
        /// <summary>
        /// Lower bound for the list's font height: the minimum scaled font size of 13 dp, converted
        /// to pixels.
        /// </summary>
        private static readonly float MinHeight = Commons.Util.GetPxFromDp(MinFontSizeAccordingToFontScaling);
        #endregion


        #region Private Fields
        private readonly DeltaMvxRecyclerView _kpiGroupsList;
        /// <summary>
        /// Largest font height in pixels that the current items need; it is zeroed before each
        /// recalculation and read by UpdateHeights.
        /// </summary>
        private float _maxFontHeightNeededInPx;
        #endregion


        #region Public Properties
        /// <summary>
        /// Set by Initialize; until then SummedFixValuesForValueGroup and SummedFixValuesForElement
        /// are 0.
        /// </summary>
        public static bool Initialized { get; private set; }
        public const int MinFontSizeAccordingToFontScaling = 13;
        public const int MaxFontSizeAccordingToFontScaling = 31;
        public static int SummedFixValuesForValueGroup { get; private set; }
        public static int SummedFixValuesForElement { get; private set; }

        /// <summary>
        /// Spacer below the list; it must be assigned, with RelativeLayout.LayoutParams, before
        /// SetBottomMargin runs, because its height is set through that cast.
        /// </summary>
        public Android.Widget.Space BottomMarginElement;
        #endregion


        #region Private Methods
        /// <summary>
        /// Normalizes the bound items. Null yields null and a count of 0, and a KpiValueGroupVm
        /// sequence is returned unchanged. Other input is copied into a typed list whose element
        /// type is chosen by the first item: BaseElementVm if it is one, otherwise StructureVm.
        /// With two or more items AddDummies pads the array and _itemCount becomes the length plus
        /// two, so 4 items give 6. Cast throws InvalidCastException if a later item does not match
        /// the type picked from the first.
        /// </summary>
        private System.Collections.IEnumerable EnumerableWithDummies(IEnumerable values)
        {

            if (values == null)
            {
                _itemCount = 0;
                return null;
            }

            if (values is IEnumerable<KpiValueGroupVm>)
            {
                return values;
            }

            var itemArray = values.OfType<object>().ToArray();

            // Zero or one item gets no padding; an empty array takes the StructureVm branch and
            // yields an empty list.
            if (itemArray.Length < 2)
            {
                _itemCount = itemArray.Length;
                return itemArray.Length > 0 && itemArray[0] is BaseElementVm
                    ? itemArray.Cast<BaseElementVm>().ToList()
                    : (System.Collections.IEnumerable)itemArray.Cast<StructureVm>().ToList();
            }

            _itemCount = (itemArray.Length + 2);
            var arr = itemArray.AddDummies();
            return itemArray[0] is BaseElementVm
                ? ((IEnumerable)arr).Cast<BaseElementVm>().ToList()
                : (System.Collections.IEnumerable)((IEnumerable)arr).Cast<StructureVm>().ToList();
        }
        #endregion


        #region Constructor
        public KpiTableKpiGroupColumnAdapter(IMvxAndroidBindingContext bindingContext, DeltaMvxRecyclerView kpiGroupsList)
            : base(bindingContext)
        {
            _kpiGroupsList = kpiGroupsList;
        }
        #endregion

        private int _itemCount = 0;


        #region Public Methods

        /// <summary>
        /// Reads four dimension resources in pixels and measures line heights for dp font sizes 13
        /// to 31, plus the button side and the legend box side. The value-group total adds five
        /// spacings, four title heights and three text line heights. The element total covers only
        /// two spacings and two titles, because UpdateHeights adds its text line later.
        /// </summary>
        public static void Initialize()
        {
            var spaceBetween = Application.Context.Resources.GetDimension(Resource.Dimension.super);
            var titleHeight = Application.Context.Resources.GetDimension(Resource.Dimension.mega);
            var expandCollapseOrResizingButtonSide = Application.Context.Resources.GetDimension(Resource.Dimension.headline3);
            var legendBoxSide = Application.Context.Resources.GetDimension(Resource.Dimension.headline2);
            FillDictionary((int)Math.Round(expandCollapseOrResizingButtonSide), (int)Math.Round(legendBoxSide));

            SummedFixValuesForValueGroup = (int)Math.Ceiling(5 * spaceBetween + 4 * titleHeight) +
                                           GetTextViewHeightByTextSizeInPx(expandCollapseOrResizingButtonSide) +
                                           GetTextViewHeightByTextSizeInPx(legendBoxSide) +
                                           GetTextViewHeightByTextSizeInPx(Commons.Util.GetPxFromDp(MaxFontSizeAccordingToFontScaling));
            SummedFixValuesForElement = (int)Math.Ceiling(2 * spaceBetween + 2 * titleHeight);
            Initialized = true;
        }


        /// <summary>
        /// Builds a wrap-content TextView in the regular typeface with a sample text that includes
        /// the current culture's decimal separator; the pixel size is set only when textSize is
        /// given.
        /// </summary>
        private static TextView GetTextBox(int? textSize = null)
        {
            TextView benchmarkView = new TextView(Application.Context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(
                                                           LinearLayout.LayoutParams.WrapContent,
                                                           LinearLayout.LayoutParams.WrapContent),
                Typeface = CommonViews.Ui.RegularTypeFace,
                Text = "AHy[]13" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "6789"
            };
            if (textSize.HasValue)
            {
                benchmarkView.SetTextSize(ComplexUnitType.Px, textSize.Value);
            }

            return benchmarkView;
        }


        /// <summary>
        /// Reuses one TextView for every measurement. additionalHeights are already pixel sizes and
        /// are measured after the dp range, so a size equal to one from that range is skipped as a
        /// duplicate.
        /// </summary>
        private static void FillDictionary(params int[] additionalHeights)
        {
            var sharedTextBox = GetTextBox();
            for (var index = MinFontSizeAccordingToFontScaling; index <= MaxFontSizeAccordingToFontScaling; index++)
                MeasureAndAdd((int)Math.Round(Commons.Util.GetPxFromDp(index)), sharedTextBox);

            for (var i = 0; i < additionalHeights.Length; i++)
            {
                MeasureAndAdd(additionalHeights[i], sharedTextBox);
            }
        }

        /// <summary>
        /// Sets the view to the pixel size and stores round(Bottom - Top) of its paint's font
        /// metrics. A size that is already cached returns early, and a missing view or paint is
        /// replaced by a fresh text box. Any exception is logged through the logger resolved from
        /// the IoC container and leaves that size unmeasured.
        /// </summary>
        private static void MeasureAndAdd(int textSize, TextView textView)
        {
            if (ViewHeightsTextHeights.ContainsKey(textSize))
                return;

            try
            {
                Paint.FontMetrics fontMetrics = null;

                textView?.SetTextSize(ComplexUnitType.Px, textSize);
                if (textView == null || textView.Paint == null)
                {
                    textView = GetTextBox(textSize);
                }
                fontMetrics = textView?.Paint?.GetFontMetrics() ?? null;
                
                if (fontMetrics == null)
                {
                    throw new Exception("The font size could not be determined");
                }

                var height = fontMetrics != null ? (int)Math.Round(fontMetrics.Bottom - fontMetrics.Top) : 0;
                
                if (fontMetrics != null && !ViewHeightsTextHeights.ContainsKey(textSize))
                    ViewHeightsTextHeights.Add(textSize, height);
            }
            catch (Exception e)
            {
                MvvmCross.Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<KpiTableKpiGroupColumnAdapter>().LogError(e, e.ToString());
            }
        }

        /// <summary>
        /// Runs only when ItemsSource holds BaseElementVm items. It takes the largest font height
        /// over all ElementVm items; other items count as 0, and an empty list leaves -1. The
        /// result is converted from dp to pixels, raised to MinHeight if smaller, and passed to
        /// UpdateHeights. Because the field was just zeroed, any positive result triggers the
        /// update.
        /// </summary>
        private void ChallengeAndUpdateAllHeights()
        {
            if (!(ItemsSource is IEnumerable<BaseElementVm> vms))
                return;

            _maxFontHeightNeededInPx = 0f;

            float max = -1;
            var heights = vms.Select(sel => sel is ElementVm elementVm ? GetMaxHeight(elementVm) : 0);
            if (heights != null && heights.Any())
                max = heights.Max();

            var maxHeight = Commons.Util.GetPxFromDp(max);
            if (maxHeight < MinHeight && _maxFontHeightNeededInPx < MinHeight)
            {
                maxHeight = MinHeight;
            }

            if (_maxFontHeightNeededInPx < maxHeight)
            {
                _maxFontHeightNeededInPx = maxHeight;
                UpdateHeights();
            }
        }

        /// <summary>
        /// Font height in dp for one element: the fixed maximum of 31 when a sparkline is shown,
        /// otherwise the larger of the information value's font height and any deviation value's
        /// font height.
        /// </summary>
        private int GetMaxHeight(ElementVm s) => !s.IsSparklineVisible
            ? s.DeviationValues != null && s.DeviationValues.Count > 0
                ? Math.Max(s.InformationValue.FontHeight, s.DeviationValues.Max(m => m.FontHeight))
                : s.InformationValue.FontHeight
            : MaxFontSizeAccordingToFontScaling;

        /// <summary>
        /// Returns the cached height for the rounded size. For an unmeasured size it compares the
        /// size with the largest stored height and returns the entry for 31 dp if the size is
        /// greater, otherwise the entry for 13 dp. Both fallbacks need the cache filled by
        /// Initialize.
        /// </summary>
        public static int GetTextViewHeightByTextSizeInPx(float textSize)
        {
            var textSizeAccordingToFontScaling = (int)Math.Round(textSize);
            if (ViewHeightsTextHeights.TryGetValue(textSizeAccordingToFontScaling, out int height))
                return height;
            else
            {
                return textSizeAccordingToFontScaling > ViewHeightsTextHeights.AsEnumerable().Select(s => s.Value).Distinct().Max()
                    ? ViewHeightsTextHeights[(int)Math.Round(Commons.Util.GetPxFromDp(MaxFontSizeAccordingToFontScaling))]
                    : ViewHeightsTextHeights[(int)Math.Round(Commons.Util.GetPxFromDp(MinFontSizeAccordingToFontScaling))];
            }
        }

        /// <summary>
        /// Sets the list height to the element's fixed sum plus the text line height for
        /// _maxFontHeightNeededInPx, and requests a layout only when the height actually changes.
        /// Nothing happens if the Java peer is no longer valid or no height is known yet. An
        /// ObjectDisposedException from a disposed view is ignored.
        /// </summary>
        private void UpdateHeights()
        {
            try
            {
                if (!PeerReference.IsValid || _maxFontHeightNeededInPx <= 0f)
                    return;

                var dynamicTextHeight = GetTextViewHeightByTextSizeInPx(_maxFontHeightNeededInPx);
                var height = SummedFixValuesForElement;
                // Adds the looked-up line height. If that is not positive, the height is estimated
                // as size × 3.4375 / 3, rounded up: 32 px gives 110 / 3 ≈ 36.67, which adds 37.
                if (dynamicTextHeight > 0)
                    height += dynamicTextHeight;
                else
                    height += (int)Math.Ceiling(_maxFontHeightNeededInPx * 3.4375 / 3);

                if (_kpiGroupsList.LayoutParameters.Height != height)
                {
                    _kpiGroupsList.LayoutParameters.Height = height;
                    _kpiGroupsList.RequestLayout();
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Uses the BottomSpacing of the first non-null element for the spacer; nothing changes
        /// when ItemsSource is empty or is not a BaseElementVm sequence.
        /// </summary>
        private void SetAllBottoms()
        {
            if (ItemsSource is IEnumerable<BaseElementVm> items)
            {
                if (items.Any())
                {
                    SetBottomMargin(((IEnumerable<BaseElementVm>)ItemsSource).Where(w => w != null).Select(s => s.BottomSpacing)
                        .FirstOrDefault());
                }
            }
        }

        /// <summary>
        /// A nonzero spacing becomes the pixel value of its absolute value times 2.5 dp, so -4 and
        /// 4 both give 10 dp; zero sets the spacer height to 0.
        /// </summary>
        private void SetBottomMargin(int bottomSpacing)
        {
            if (bottomSpacing != 0)
                bottomSpacing = (int)Commons.Util.GetPxFromDp(Math.Abs(bottomSpacing * 2.5f));

            (BottomMarginElement.LayoutParameters as RelativeLayout.LayoutParams).Height = bottomSpacing;
            BottomMarginElement.RequestLayout();
        }

        #region MvxRecyclerAdapter overrides

        /// <summary>
        /// The view type is a layout resource id, and each supported layout gets its own cell
        /// class; an unregistered layout throws.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder, null);
            var itemView = InflateViewForHolder(parent, viewType, bindingContext);

            switch (viewType)
            {
                case Resource.Layout.kpizelle_element:
                    return new ElementCell(itemView, bindingContext);
                case Resource.Layout.kpizelle_structure:
                    return new StructureCell(itemView, bindingContext);
                case Resource.Layout.kpizelle_kpi_group_show_more:
                    return new MoreElementCell(itemView, bindingContext);
                case Resource.Layout.kpizelle_info_item:
                    return new InfoElementCell(itemView, bindingContext);
                case Resource.Layout.kpizelle_kpi_dummy:
                    return new DummyElementCell(itemView, bindingContext);
                default:
                    throw new Exception("Not registered type: " + viewType.ToString());
            }
        }



        /// <summary>
        /// Before binding, an ElementCell receives this adapter's height and margin callbacks and
        /// the running font height is zeroed. Other cells get only the base binding, and unknown
        /// holder types throw.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            switch (holder)
            {
                case ElementCell elementCell:
                    {
                        _maxFontHeightNeededInPx = 0f;
                        elementCell.ChallengeHeights = ChallengeAndUpdateAllHeights;
                        elementCell.SetBottomMargin = SetBottomMargin;
                        base.OnBindViewHolder(elementCell, position);
                        //OnBindViewHolder must be called before ParentCalledCreateBindings
                        elementCell.ParentCalledCreateBindings();
                    }
                    break;
                case DummyElementCell dummyElementCell:
                    {
                        var vm = dummyElementCell.LastKnownDataContext;
                        base.OnBindViewHolder(dummyElementCell, position);
                    }
                    break;
                case StructureCell structureCell:
                    {
                        var vm = structureCell.LastKnownDataContext;
                        base.OnBindViewHolder(structureCell, position);
                    }
                    break;
                case MoreElementCell moreElementCell:
                    {
                        var vm = moreElementCell.LastKnownDataContext;
                        base.OnBindViewHolder(moreElementCell, position);
                    }
                    break;
                case InfoElementCell infoElementCell:
                    {
                        var vm = infoElementCell.LastKnownDataContext;
                        base.OnBindViewHolder(infoElementCell, position);
                        break;
                    }

                default:
                    throw new ArgumentException("Unknown cell type " + holder.GetType().Name);
            }
        }

        /// <summary>
        /// MvvmCross sets this property to null when the binding is cleared; every assignment,
        /// including that null, goes through EnumerableWithDummies.
        /// </summary>
        [MvxSetToNullAfterBinding]
        public override IEnumerable ItemsSource
        {
            get => base.ItemsSource;
            set => base.ItemsSource = EnumerableWithDummies(value);
        }



        /// <summary>
        /// Must be called after ItemsSource is assigned: it recomputes the list height from the new
        /// items and then sizes the bottom spacer.
        /// </summary>
        public void OnItemsSourceSet()
        {
            ChallengeAndUpdateAllHeights();
            SetAllBottoms();
        }
        #endregion


        #endregion
    }
}

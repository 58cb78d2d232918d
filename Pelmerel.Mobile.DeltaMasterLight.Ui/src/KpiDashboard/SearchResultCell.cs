/*
 * Shows one search result row in an Android RecyclerView list, fed by a TreeItem whose ModelObject
 * is read as a SearchResultVm. The constructor first finds the row's child views in the inflated
 * item layout and sets their typeface, then registers bindings that are created once a data
 * context is present. The bindings push names, colors, button titles, visibility and commands from
 * the view model onto the views. The element name instead goes through the ElementName property,
 * which rebuilds the label text with its highlighted ranges colored and bold.
 */
using System.Runtime.CompilerServices;

using Android.Content;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;

using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Binders;
using MvvmCross.Plugin.Color.Platforms.Android;
using MvvmCross.Plugin.Color.Platforms.Android.Binding;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard;

public class SearchResultCell : TypedMvxRecyclerViewHolder<TreeItem>
{
    private DeltaTextView _kpiNameLabel;
    private DeltaTextView _structureNameLabel;
    private DeltaTextView _elementNameLabel;
    private Button _itemButton;
    private Button _addFilterButton;
    private Button _displayElementButton;
    private View _border;

    /// <summary>
    /// Last value set by the binding, stored even when it is null.
    /// </summary>
    private SearchResultVm.HighlightedText _elementName;
    public SearchResultVm.HighlightedText ElementName
    {
        get => _elementName;
        set
        {
            _elementName = value;
            // A null value leaves the label showing whatever text it had before, so the row is not
            // cleared.
            if (_elementName is null) return;

            // SpannableString wraps the plain text so that character ranges can be styled on their
            // own.
            var text = new SpannableString(_elementName.Text);

            foreach (var (start, length) in _elementName.HighlightedParts)
            {
                // The end is exclusive: for start 3 and length 4, end is 7 and the spans cover
                // characters 3 to 6.
                var end = start + length;

                // Each highlighted part gets two spans, a foreground color and a bold style.
                // ExclusiveExclusive keeps text inserted at either boundary from taking the style.
                text.SetSpan(
                    new ForegroundColorSpan(_elementName.HighlightColor.ToNativeColor()),
                    start,
                    end,
                    SpanTypes.ExclusiveExclusive);

                text.SetSpan(
                    new StyleSpan(Android.Graphics.TypefaceStyle.Bold),
                    start,
                    end,
                    SpanTypes.ExclusiveExclusive);
            }

            // BufferType.Spannable keeps the spans attached, so the colored and bold ranges are
            // drawn.
            _elementNameLabel.SetText(text, TextView.BufferType.Spannable);
        }
    }

    public SearchResultCell(View itemView, MvxAndroidBindingContext context) : base(itemView, context)
    {
        // CreateLayout must come first because the bindings target the fields it assigns.
        CreateLayout();
        CreateBindings();
    }

    private void CreateLayout()
    {
        // The item layout must contain this id; otherwise the field is null and setting Typeface
        // on the next line throws.
        _kpiNameLabel = ItemView.FindViewById<DeltaTextView>(Resource.Id.tvKpiName);
        _kpiNameLabel.Typeface = CommonViews.Ui.RegularTypeFace;

        _structureNameLabel = ItemView.FindViewById<DeltaTextView>(Resource.Id.tvStructureName);
        _structureNameLabel.Typeface = CommonViews.Ui.RegularTypeFace;

        _elementNameLabel = ItemView.FindViewById<DeltaTextView>(Resource.Id.tvElementName);
        _elementNameLabel.Typeface = CommonViews.Ui.RegularTypeFace;

        _itemButton = ItemView.FindViewById<Button>(Resource.Id.btItem);
        _addFilterButton = ItemView.FindViewById<Button>(Resource.Id.btAddFilter);
        _displayElementButton = ItemView.FindViewById<Button>(Resource.Id.btDisplayElement);
        _border = ItemView.FindViewById<View>(Resource.Id.vBorder);
    }

    private void CreateBindings()
    {
        // DelayBind holds these bindings back until the cell's binding context receives its data
        // context.
        this.DelayBind(() =>
        {
            var set = this.CreateBindingSet<SearchResultCell, TreeItem>();

            // ColorToColorConverter turns the view model's color into the native color that
            // BindBackgroundColor applies.
            set.Bind(ItemView).For(v => v.BindBackgroundColor()).To(vm => ((SearchResultVm)vm.ModelObject).BackgroundColor).WithConversion<ColorToColorConverter>();

            set.Bind(_kpiNameLabel).To(vm => ((SearchResultVm)vm.ModelObject).KpiName);
            set.Bind(_kpiNameLabel).For(v => v.BindTextColor()).To(vm => ((SearchResultVm)vm.ModelObject).FontColor).WithConversion<ColorToColorConverter>();

            set.Bind(_structureNameLabel).To(vm => ((SearchResultVm)vm.ModelObject).StructureName);
            set.Bind(_structureNameLabel).For(v => v.BindTextColor()).To(vm => ((SearchResultVm)vm.ModelObject).FontColor).WithConversion<ColorToColorConverter>();

            set.Bind(_elementNameLabel).For(v => v.BindTextColor()).To(vm => ((SearchResultVm)vm.ModelObject).FontColor).WithConversion<ColorToColorConverter>();
            // The element name binds to this cell's own property rather than to the label text, so
            // the highlight spans are applied and not replaced by plain text.
            set.Bind(this).For(v => v.ElementName).To(vm => ((SearchResultVm)vm.ModelObject).ElementName);

            set.Bind(_itemButton).To(vm => ((SearchResultVm)vm.ModelObject).SelectItemCommand);

            set.Bind(_addFilterButton).To(vm => ((SearchResultVm)vm.ModelObject).AddAsFilterCommand);
            set.Bind(_addFilterButton).For(v => v.BindText()).To(vm => ((SearchResultVm)vm.ModelObject).AddAsFilterTitle);
            set.Bind(_addFilterButton).For(v => v.BindTextColor()).To(vm => ((SearchResultVm)vm.ModelObject).FontColor).WithConversion<ColorToColorConverter>();
            set.Bind(_addFilterButton).For(v => v.BindBackgroundColor()).To(vm => ((SearchResultVm)vm.ModelObject).AddAsFilterBackgroundColor).WithConversion<ColorToColorConverter>();
            // The same AreActionsVisible value drives both action buttons, so they show and hide
            // together.
            set.Bind(_addFilterButton).For(v => v.BindVisible()).To(vm => ((SearchResultVm)vm.ModelObject).AreActionsVisible);

            set.Bind(_displayElementButton)
                .To(vm => ((SearchResultVm)vm.ModelObject).DisplayElementCommand);

            set.Bind(_displayElementButton).For(v => v.BindText()).To(vm => ((SearchResultVm)vm.ModelObject).DisplayElementTitle);
            set.Bind(_displayElementButton).For(v => v.BindTextColor()).To(vm => ((SearchResultVm)vm.ModelObject).FontColor).WithConversion<ColorToColorConverter>();
            set.Bind(_displayElementButton).For(v => v.BindBackgroundColor()).To(vm => ((SearchResultVm)vm.ModelObject).DisplayElementBackgroundColor).WithConversion<ColorToColorConverter>();
            set.Bind(_displayElementButton).For(v => v.BindVisible()).To(vm => ((SearchResultVm)vm.ModelObject).AreActionsVisible);

            set.Bind(_border).For(v => v.BindBackgroundColor()).To(vm => ((SearchResultVm)vm.ModelObject).BorderColor).WithConversion<ColorToColorConverter>();
            // None of the bindings declared above take effect until Apply runs.
            set.Apply();
        });
    }
}

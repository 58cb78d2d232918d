/*
 * Recycler view holder for one structure filter entry, built on the slidable button menu cell. It
 * shows a structure name and an element name, and turns the slide-out menu button into a delete
 * action. Views are looked up straight away in the constructor, while the bindings to
 * StructureFilterEntryVm are deferred with DelayBind until a data context is set.
 */
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.StructureFilter;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.StructureFilter
{
    [Register("pelmerel.mobile.deltamasterlight.ui.structurefilter.structurefilterentrycell")]
    public class StructureFilterEntryCell : SlidableButtonMenuMvxViewHolder
    {
        private DeltaTextView _structureNameLabel;
        private DeltaTextView _structureElementNameLabel;

        public StructureFilterEntryCell(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            CreateLayout(itemView);
            this.DelayBind(CreateBindings);
        }

        private void CreateLayout(View itemView)
        {
            _structureNameLabel = itemView.FindViewById<DeltaTextView>(Resource.Id.view_structurefilter_overview_list_name);
            _structureNameLabel.Typeface = CommonViews.Ui.MediumTypeFace;
            // The limit is the screen width minus one seventh of it. For example, 1080 px gives
            // 1080 - 154.29 = 925.71, truncated to 925, so the name takes at most six sevenths of
            // the screen.
            _structureNameLabel.SetMaxWidth((int)(CommonViews.Ui.ScreenWidth - CommonViews.Ui.ScreenWidth / 7f)); // max 6/7 of screen width
            _structureElementNameLabel = itemView.FindViewById<DeltaTextView>(Resource.Id.view_structurefilter_overview_list_element);
            _structureElementNameLabel.Typeface = CommonViews.Ui.LightTypeFace;
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<StructureFilterEntryCell, StructureFilterEntryVm>();
            set.Bind(_structureNameLabel).To(vm => vm.StructureName);
            set.Bind(_structureElementNameLabel).To(vm => vm.StructureElementName);
            // The slide-out menu button runs the entry's DeleteCommand, and its caption comes from
            // DeleteButtonText.
            set.Bind(this).For(view => view.MenuButtonClickCommand)
                            .To(vm => vm.DeleteCommand);
            set.Bind(this.MenuButton).For(button => button.Text)
                                     .To(vm => vm.DeleteButtonText);
            set.Apply();
        }

        protected override void BeforeResetView(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder currentViewHolder)
        {
        }
    }
}

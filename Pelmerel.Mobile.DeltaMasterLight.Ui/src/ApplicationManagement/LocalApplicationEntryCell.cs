/*
 * Binds one row of a tree list, whose TreeItem carries a LocalApplicationEntryVm, to a card
 * showing file name and last-access date, with inline renaming. The constructor resolves the
 * views, sets typefaces and hooks long-click, editor-action and focus events, while the bindings
 * wait until the row has a data context. A long press calls BeginEditing. The IsEditing binding
 * then swaps the name label for the text field, which gets focus, the soft keyboard and a caret at
 * the end. Editing ends through focus loss, a Done or Next key, or BeforeResetView before the
 * holder is reused. Each of these paths runs EndEditingCommand or hides the keyboard through the
 * top activity.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Plugin.Color.Platforms.Android.Binding;
using Java.Security;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.ApplicationManagement
{
    [Register("pelmerel.mobile.deltamasterlight.ui.applicationmanagement.localapplicationentrycell")]
    public class LocalApplicationEntryCell : SlidableButtonMenuMvxViewHolder
    {
        private readonly LinearLayout _buttonLayout;
        private readonly DeltaTextView _filenameLabel;
        private readonly EnchancedEditText _newFilenameTextField;
        private readonly DeltaTextView _dateLabel;
        /// <summary>
        /// Eight density-independent pixels in pixels, used as the indentation step per tree level.
        /// </summary>
        private static float Inset = Util.GetPxFromDp(8);

        public LocalApplicationEntryCell(
            View itemView,
            IMvxAndroidBindingContext context)
            : base(itemView, context)
        {
            _buttonLayout = itemView.FindViewById<LinearLayout>(Resource.Id.localApplicationCardContainer);
            _filenameLabel = _buttonLayout.FindViewById<DeltaTextView>(Resource.Id.applicationNameTextView);
            _filenameLabel.Typeface = CommonViews.Ui.MediumTypeFace;

            _newFilenameTextField = _buttonLayout.FindViewById<EnchancedEditText>(Resource.Id.localApplicationTextField);
            _newFilenameTextField.Typeface = CommonViews.Ui.MediumTypeFace;

            _dateLabel = _buttonLayout.FindViewById<DeltaTextView>(Resource.Id.dateTextView);
            _dateLabel.Typeface = CommonViews.Ui.RegularTypeFace;

            CreateLayout();
            this.DelayBind(CreateBindings);
        }

        private void CreateLayout()
        {
            _dateLabel.SetTextColor(Color.DarkGray);

            _buttonLayout.LongClick += _buttonLayout_LongClick;
            _newFilenameTextField.OnEditorAction(ImeAction.Done);
            _newFilenameTextField.EditorAction += EditorAction;
            _newFilenameTextField.FocusChange += FocusChange;
        }

        private void CreateBindings()
        {
            // Indentation is level times Inset, with levels of zero or below treated as one. For
            // example, level 3 with an Inset of 16 px pads by 48 px, while level 0 pads by 16 px.
            var padding = Java.Lang.Math.Round((((TreeItem)DataContext).Level > 0 ? ((TreeItem)DataContext).Level : 1) * Inset);
            _filenameLabel.SetPadding(padding, 0, 0, 0);
            _newFilenameTextField.SetPadding(padding, 0, 0, 0);
            _dateLabel.SetPadding(padding, 0, 0, 0);

            var set = this.CreateBindingSet<LocalApplicationEntryCell, TreeItem>();

            // A tap on the card runs SelectCommand.
            set.Bind(_buttonLayout).For(view => view.BindClick()).To(vm => ((LocalApplicationEntryVm)vm.ModelObject).SelectCommand);

            set.Bind(_filenameLabel).To(vm => ((LocalApplicationEntryVm)vm.ModelObject).Name);
            // The label and the text field are bound to the same IsEditing value with opposite
            // converters, so only one of the two shows at a time.
            set.Bind(_filenameLabel).For(view => view.Visibility).To(vm => ((LocalApplicationEntryVm)vm.ModelObject).IsEditing).WithConversion<BoolToVisibilityInvertedConverter>();
            set.Bind(_filenameLabel).For(v => v.BindTextColor()).To(vm => ((LocalApplicationEntryVm)vm.ModelObject).IsSelected).WithConversion<BoolToColorConverter>();
            set.Bind(_newFilenameTextField).To(vm => ((LocalApplicationEntryVm)vm.ModelObject).NewName);
            set.Bind(_newFilenameTextField).For(view => view.Visibility).To(vm => ((LocalApplicationEntryVm)vm.ModelObject).IsEditing).WithConversion<BoolToVisibilityConverter>();
            set.Bind(_dateLabel).For(l => l.Text).To(vm => ((LocalApplicationEntryVm)vm.ModelObject).LastAccessInfo);

            // The slide-out menu button runs DeleteCommand and shows DeleteText.
            set.Bind(this).For(view => view.MenuButtonClickCommand).To(vm => ((LocalApplicationEntryVm)vm.ModelObject).DeleteCommand);
            set.Bind(MenuButton).For(button => button.Text).To(vm => ((LocalApplicationEntryVm)vm.ModelObject).DeleteText);

            set.Apply();
        }

        /// <summary> Shows edit box for local applications on long press </summary>
        private void _buttonLayout_LongClick(object sender, View.LongClickEventArgs e)
        {
            ((LocalApplicationEntryVm)((TreeItem)DataContext).ModelObject).BeginEditing();

            // The keyboard is shown and the caret moved after the last character only when the
            // field actually obtained focus.
            if (_newFilenameTextField.RequestFocus())
            {
                var inputMethodManager = InputMethodManager.FromContext(_newFilenameTextField.Context);
                inputMethodManager.ShowSoftInput(_newFilenameTextField, ShowFlags.Implicit);
                _newFilenameTextField.SetSelection(_newFilenameTextField.Text.Length);
            }
        }

        private void FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // Losing focus ends editing only while the field is visible, that is, while in edit
            // mode. The null-conditional chain skips the call when the data context or command is
            // missing.
            if (!e.HasFocus && _newFilenameTextField.Visibility == ViewStates.Visible)
            {
                ((LocalApplicationEntryVm)((TreeItem)DataContext)?.ModelObject)?.EndEditingCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Runs before the holder is reused, so an open edit and its keyboard do not carry over to
        /// the next row.
        /// </summary>
        protected override void BeforeResetView(
            AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder currentViewHolder)
        {
            EndEditing();
        }

        public void EndEditing()
        {
            // The command runs only when the row is bound and editing is visible. The keyboard is
            // hidden in every case.
            if (DataContext != null && _newFilenameTextField.Visibility == ViewStates.Visible)
                ((LocalApplicationEntryVm)((TreeItem)DataContext).ModelObject).EndEditingCommand.Execute(null);

            HideSoftKeyboard(ItemView.WindowToken);
        }
        
        private void EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Done or Next with the field focused only clears its focus. That fires FocusChange,
            // which then runs EndEditingCommand. Without focus, editing ends and the keyboard
            // hides directly. Other actions are marked unhandled so that default processing
            // applies.
            if (e.ActionId == ImeAction.Next || e.ActionId == ImeAction.Done)
            {
                if (!_newFilenameTextField.HasFocus)
                {
                    ((LocalApplicationEntryVm)((TreeItem)DataContext).ModelObject).EndEditingCommand.Execute(null);
                    HideSoftKeyboard(ItemView.WindowToken);
                }
                else if (_newFilenameTextField.HasFocus)
                    _newFilenameTextField.ClearFocus();
            }
            else e.Handled = false;
        }
        
        /// <summary>
        /// The keyboard is hidden through the current top activity only when that activity is a
        /// DashboardsView. Otherwise nothing happens.
        /// </summary>
        private void HideSoftKeyboard(IBinder windowToken = null)
            => (Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity as DashboardsView)
                ?.HideSoftKeyboard(windowToken);
    }
}

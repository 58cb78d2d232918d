/*
 * Shows a password prompt as an MvvmCross dialog fragment bound to PasswordDialogVm. OnCreateView
 * inflates the layout through the base class and looks up the title, message, password field,
 * checkbox and two buttons. It then sets the field's hint and IME action before applying the
 * bindings. The Back key on the dialog is routed to the view model's cancel command, and that key
 * handler is detached again on disposal.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Common.Dialogs.Password;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Dialogs.Password;

[MvxDialogFragmentPresentation]
[Register("pelmerel.mobile.deltamasterlight.ui.common.dialogs.password.passworddialogview")]
public class PasswordDialogView : BaseDialogFragment<PasswordDialogVm>
{
    /// <summary>
    /// These view references are filled in OnCreateView and stay null until then, so CreateLayout
    /// and CreateBindings must run only after the lookups.
    /// </summary>
    private DeltaTextView _titleLabel = null!;
    private DeltaTextView _messageLabel = null!;
    private EnchancedEditText _passwordField = null!;
    private CheckBox _checkboxButton = null!;
    private Button _cancelButton = null!;
    private Button _okButton = null!;

    public PasswordDialogView()
    {
    }

    protected PasswordDialogView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    protected override int FragmentLayoutId => Resource.Layout.dialog_password;

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        View view = base.OnCreateView(inflater, container, savedInstanceState)!;

        _titleLabel = view.FindViewById<DeltaTextView>(Resource.Id.passwordDialogTitle)!;
        _messageLabel = view.FindViewById<DeltaTextView>(Resource.Id.passwordDialogMessage)!;
        _passwordField = view.FindViewById<EnchancedEditText>(Resource.Id.passwordDialogPasswordField)!;
        _checkboxButton = view.FindViewById<CheckBox>(Resource.Id.passwordDialogCheckbox)!;
        _cancelButton = view.FindViewById<Button>(Resource.Id.passwordDialogCancelButton)!;
        _okButton = view.FindViewById<Button>(Resource.Id.passwordDialogOkButton)!;

        CreateLayout();
        CreateBindings();

        // Requesting focus makes the password field the input target as soon as the dialog opens.
        _passwordField.RequestFocusFromTouch();

        // This handler is removed again in Dispose.
        Dialog!.KeyPress += DialogOnKeyPress;

        return view;
    }

    private void DialogOnKeyPress(object? sender, DialogKeyEventArgs e)
    {
        // Cancel runs only on key release, so one Back press triggers it once rather than on both
        // key down and key up.
        if (e.KeyCode == Keycode.Back && e.Event?.Action == KeyEventActions.Up)
        {
            ViewModel.CancelCommand.Execute();
        }

        // Back is handled here. Other keys stay unhandled so their default behaviour runs.
        e.Handled = e.KeyCode == Keycode.Back;
    }

    private void CreateLayout()
    {
        _passwordField.Hint = Strings.Password;

        _passwordField.ImeOptions = ImeAction.Done;
    }

    private void CreateBindings()
    {
        MvxFluentBindingDescriptionSet<PasswordDialogView, PasswordDialogVm> set = this.CreateBindingSet<PasswordDialogView, PasswordDialogVm>();
        // Title, message and checkbox text are bound OneTime, so later view-model changes to them
        // are not shown, while the password, checkbox state and checkbox visibility keep updating.
        set.Bind(_titleLabel).To(vm => vm.Title).OneTime();
        set.Bind(_messageLabel).To(vm => vm.Message).OneTime();
        set.Bind(_passwordField).To(vm => vm.Password);
        set.Bind(_checkboxButton).For(c => c.Checked).To(vm => vm.IsChecked);
        set.Bind(_checkboxButton).For(c => c.Visibility).To(vm => vm.HasCheckbox).WithConversion<BoolToVisibilityConverter>();
        set.Bind(_checkboxButton).For(view => view.Text).To(vm => vm.CheckboxText).OneTime();
        set.Bind(_cancelButton).To(vm => vm.CancelCommand);
        set.Bind(_okButton).To(vm => vm.OkCommand);
        set.Apply();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && Dialog != null)
        {
            Dialog.KeyPress -= DialogOnKeyPress;
        }
        base.Dispose(disposing);
    }
}

/*
 * Android dialog for creating a local application. It finds its views in the inflated layout,
 * labels them with localized strings, fills the template spinner from the view model's template
 * list, and binds the name field and both buttons to the view model. The spinner is wired by hand
 * through ItemSelected, which maps the picked position back into the template list. The back key
 * is routed to the cancel command, and both event handlers are detached again when the fragment is
 * disposed.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement.LocalApplicationCreation;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.ApplicationManagement;

/// <summary>
/// Dialog for a new local application: pick one of the bundled templates and give it a name.
/// </summary>
[MvxDialogFragmentPresentation]
[Register("pelmerel.mobile.deltamasterlight.ui.applicationmanagement.localapplicationcreationdialogview")]
public class LocalApplicationCreationDialogView : BaseDialogFragment<LocalApplicationCreationDialogVm>
{
    private DeltaTextView _titleLabel = null!;
    private MvxAppCompatSpinner _templateSpinner = null!;
    private EnchancedEditText _nameField = null!;
    private Button _cancelButton = null!;
    private Button _okButton = null!;

    public LocalApplicationCreationDialogView()
    {
    }

    /// <summary>
    /// Lets the Android runtime wrap an existing Java instance of this fragment.
    /// </summary>
    protected LocalApplicationCreationDialogView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    protected override int FragmentLayoutId => Resource.Layout.dialog_localapplication_creation;

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        // The base inflates FragmentLayoutId through the binding context, so the views are looked
        // up afterwards in that tree.
        View view = base.OnCreateView(inflater, container, savedInstanceState)!;

        _titleLabel = view.FindViewById<DeltaTextView>(Resource.Id.localApplicationCreationDialogTitle)!;
        _templateSpinner = view.FindViewById<MvxAppCompatSpinner>(Resource.Id.localApplicationCreationDialogTemplateSpinner)!;
        _nameField = view.FindViewById<EnchancedEditText>(Resource.Id.localApplicationCreationDialogNameField)!;
        _cancelButton = view.FindViewById<Button>(Resource.Id.localApplicationCreationDialogCancelButton)!;
        _okButton = view.FindViewById<Button>(Resource.Id.localApplicationCreationDialogOkButton)!;

        CreateLayout();
        CreateBindings();

        // Subscribed here and removed again in Dispose.
        Dialog!.KeyPress += DialogOnKeyPress;

        return view;
    }

    private void DialogOnKeyPress(object? sender, DialogKeyEventArgs e)
    {
        // Back routes through CancelCommand so the waiting caller gets its answer.
        if (e.KeyCode == Keycode.Back)
        {
            ViewModel.CancelCommand.Execute();
        }

        // Left unhandled, so after the cancel command has run the dialog still applies its own
        // handling of the key.
        e.Handled = false;
    }

    private void CreateLayout()
    {
        _titleLabel.Text = Strings.New;
        _nameField.Hint = Strings.Name;
        // Shows a Done action on the keyboard for the single text field.
        _nameField.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
        _cancelButton.Text = Strings.Cancel;
        _okButton.Text = Strings.Ok;

        // The templates are fixed for the dialog's lifetime, so the spinner lists their names once
        // and hands the picked one to the view model.
        _templateSpinner.ItemsSource = ViewModel.Templates.Select(t => t.Name).ToList();
        if (ViewModel.SelectedTemplate != null)
        {
            // Spinner positions equal indices in Templates, because ItemsSource was built from
            // that list in order; for example, the third template sits at position 2.
            _templateSpinner.SetSelection(ViewModel.Templates.IndexOf(ViewModel.SelectedTemplate));
        }
        _templateSpinner.ItemSelected += TemplateSpinnerOnItemSelected;
    }

    private void TemplateSpinnerOnItemSelected(object? sender, AdapterView.ItemSelectedEventArgs e)
    {
        // The inverse of the mapping above: the spinner position indexes straight into Templates.
        ViewModel.SelectedTemplate = ViewModel.Templates[e.Position];
    }

    private void CreateBindings()
    {
        // Only the name field and the two buttons are bound here; the spinner goes through its
        // event instead.
        var set = this.CreateBindingSet<LocalApplicationCreationDialogView, LocalApplicationCreationDialogVm>();
        set.Bind(_nameField).To(vm => vm.ApplicationName);
        set.Bind(_cancelButton).To(vm => vm.CancelCommand);
        set.Bind(_okButton).To(vm => vm.OkCommand);
        set.Apply();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            // The handlers are removed only on managed disposal, after the base has disposed.
            _templateSpinner.ItemSelected -= TemplateSpinnerOnItemSelected;
            Dialog!.KeyPress -= DialogOnKeyPress;
        }
    }
}

/*
 * Android activity for editing a KPI value group, with fields for KPI name, period, a factor
 * switch and a numeric value bound to KpiValueGroupEditorVm. OnCreate picks a phone slide
 * transition, calls the base OnCreate, inflates and styles the layout, and then creates the
 * MvvmCross bindings. Validation feedback comes from the view model's ErrorsChanged event. The
 * first error for a field switches it to the error background and shows the message as its hint,
 * and the OK button border follows whether OkCommand can execute. Finish and the back press mirror
 * the opening slide, and back navigation also runs CancelCommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Runtime;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using AndroidX.AppCompat.Widget;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using AndroidX.Core.Content;
using Pelmerel.Mobile.Commons.Core.Device;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Editors;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Editors;

using Ui = Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews.Ui;

/// <summary>
/// A KPI value group editor to input a value in an input field.
/// <see cref="KpiValueGroupEditorVm"/> for more details.
/// </summary>
[Activity(Label = "KpiValueGroupEditor", Theme = "@style/Theme.FragmentActivity")]
[Register("pelmerel.mobile.deltamasterlight.ui.kpidashboard.kpivaluegroupeditorview")]
public class KpiValueGroupEditorView : BaseFragmentActivity<KpiValueGroupEditorVm>
{
    private EnchancedEditText _kpiNameField;
    private EnchancedEditText _periodField;
    private ExtraButtonBarEditText _valueField;
    private DeltaTextView _editorAppBarText;
    private DeltaTextView _kpiNameLabel;
    private DeltaTextView _periodLabel;
    private DeltaTextView _factorLabel;
    private DeltaTextView _valueLabel;
    private SwitchCompat _factorSwitch;
    private Button _okButton;
    private Button _cancelButton;
    private LinearLayout _okButtonBorder;
    /// <summary>
    /// Resolved once from the IoC container when the activity is constructed; it selects the slide
    /// transitions and the status bar colour.
    /// </summary>
    private DeviceIdiom _deviceIdiom = Mvx.IoCProvider.Resolve<DeviceInfo>().Idiom;

    #region Handling

    #region View model

    /// <summary>
    /// Null when DataContext is not a KpiValueGroupEditorVm; CreateLayout and the handlers below
    /// assume it is set.
    /// </summary>
    private KpiValueGroupEditorVm ViewModel => DataContext as KpiValueGroupEditorVm;

    #endregion

    /// <inheritdoc />
    protected override void OnCreate(Bundle savedInstanceState)
    {
        // Create the layout (non-data-bound)
        CreateLayout(savedInstanceState);

        // Create the bindings
        CreateBindings();
    }

    /// <summary>
    /// Creates the non-data-bound layout of the view.
    /// </summary>
    private void CreateLayout(Bundle savedInstanceState)
    {
        // Transition overrides run before base.OnCreate. Phones on Android 14 (API 34) or later
        // use OverrideActivityTransition, older phones use OverridePendingTransition, and other
        // idioms keep the default transition.
        switch (_deviceIdiom)
        {
            // Workaround: Fix animation for Android 14/no animation flag set for transition in AndroidManifest.xml
            case DeviceIdiom.Phone when OperatingSystem.IsAndroidVersionAtLeast(34):
                OverrideActivityTransition(OverrideTransition.Open, Resource.Animation.slide_from_right,
                    Resource.Animation.slide_to_right);
                break;

            case DeviceIdiom.Phone:
                OverridePendingTransition(Resource.Animation.slide_from_right, Resource.Animation.slide_to_right);
                break;
        }

        // SetContentView comes after base.OnCreate, and every FindViewById below depends on this
        // inflated layout.
        base.OnCreate(savedInstanceState);
        SetContentView(Resource.Layout.MainActivityKpiValueGroupEditor);

        // Editor title
        _editorAppBarText = FindViewById<DeltaTextView>(Resource.Id.KpiValueGroupEditor_AppBarText);
        _editorAppBarText.Text = Strings.Input;
        _editorAppBarText.Typeface = Ui.MediumTypeFace;

        // KPI name
        _kpiNameLabel = FindViewById<DeltaTextView>(Resource.Id.KpiValueGroupEditor_KpiNameLabel);
        _kpiNameLabel.Text = Strings.KpiName;
        _kpiNameLabel.Typeface = Ui.MediumTypeFace;
        _kpiNameField = FindViewById<EnchancedEditText>(Resource.Id.KpiValueGroupEditor_KpiNameField);
        _kpiNameField.Typeface = Ui.RegularTypeFace;

        // Period
        _periodLabel = FindViewById<DeltaTextView>(Resource.Id.KpiValueGroupEditor_PeriodLabel);
        _periodLabel.Text = Strings.Period;
        _periodLabel.Typeface = Ui.MediumTypeFace;
        _periodField = FindViewById<EnchancedEditText>(Resource.Id.KpiValueGroupEditor_PeriodField);
        _periodField.Typeface = Ui.RegularTypeFace;

        // Factor switch
        _factorLabel = FindViewById<DeltaTextView>(Resource.Id.KpiValueGroupEditor_FactorLabel);
        _factorLabel.Text = Strings.Factor;
        _factorLabel.Typeface = Ui.MediumTypeFace;
        _factorSwitch = FindViewById<SwitchCompat>(Resource.Id.KpiValueGroupEditor_FactorSwitch);

        // Value field
        _valueLabel = FindViewById<DeltaTextView>(Resource.Id.KpiValueGroupEditor_ValueLabel);
        // The value label gets no text here; its caption comes from ValueTitle through the
        // one-time binding in CreateBindings.
        _valueLabel.Typeface = Ui.MediumTypeFace;
        _valueField = FindViewById<ExtraButtonBarEditText>(Resource.Id.KpiValueGroupEditor_ValueField);
        _valueField.Typeface = Ui.RegularTypeFace;

        // Buttons
        _okButton = FindViewById<Button>(Resource.Id.KpiValueGroupEditor_OkButton);
        _okButton.Text = Strings.Apply;
        _okButton.Typeface = Ui.MediumTypeFace;
        // The StateEnabled entry uses delta_blut and the empty entry is the fallback for every
        // other state (delta_grau_400), so the OK text colour tracks the button's Enabled state.
        _okButton.SetTextColor(new ColorStateList(
            [[global::Android.Resource.Attribute.StateEnabled], []],
            [ContextCompat.GetColor(this, Resource.Color.delta_blut), ContextCompat.GetColor(this, Resource.Color.delta_grau_400)]
        ));

        _okButton.Clickable = true;
        _okButton.Focusable = true;
        _cancelButton = FindViewById<Button>(Resource.Id.KpiValueGroupEditor_CancelButton);
        _cancelButton.Text = Strings.Cancel;
        _cancelButton.Typeface = Ui.MediumTypeFace;
        _cancelButton.SetTextColor(new Color(ContextCompat.GetColor(this, Resource.Color.delta_blut)));
        _cancelButton.Clickable = true;
        _cancelButton.Focusable = true;
        _okButtonBorder = FindViewById<LinearLayout>(Resource.Id.KpiValueGroupEditor_OkButtonBorder);
        
        // Requires the view model to be attached already, because ViewModel is dereferenced here
        // right after the layout is set up.
        ViewModel.ErrorsChanged += OnValidationErrorsChanged;
    }

    /// <summary>
    /// Creates the data bindings for this view.
    /// </summary>
    private void CreateBindings()
    {
        MvxFluentBindingDescriptionSet<KpiValueGroupEditorView, KpiValueGroupEditorVm> set =
            this.CreateBindingSet<KpiValueGroupEditorView, KpiValueGroupEditorVm>();

        set.Bind(_kpiNameField).To(vm => vm.KpiName);
        set.Bind(_periodField).To(vm => vm.Period);
        // BindChecked targets the switch's checked state, so IsFactorPositive follows the toggle.
        set.Bind(_factorSwitch).For(s => s.BindChecked()).To(vm => vm.IsFactorPositive);
        // OneTime reads ValueTitle once; later changes to it do not update the label.
        set.Bind(_valueLabel).To(vm => vm.ValueTitle).OneTime();
        set.Bind(_valueField).To(vm => vm.Value);
        set.Bind(_okButton).To(vm => vm.OkCommand);
        set.Bind(_cancelButton).To(vm => vm.CancelCommand);

        set.Apply();
        // Called after the bindings are applied, with the numeric panel mode.
        _valueField.Initialize(ExtraButtonBarEditText.PanelModeEnum.Numeric);
    }

    /// <inheritdoc />
    protected override Color GetStatusBarColor()
    {
        // Non-phone devices get the delta_grau_130 status bar colour; phones get a transparent
        // one.
        return _deviceIdiom != DeviceIdiom.Phone ? new Color(ContextCompat.GetColor(this, Resource.Color.delta_grau_130)) : Color.Transparent;
    }

    /// <summary>
    /// Handles the ErrorsChanged event.
    /// This event is only fired for errors set in the view model. 
    /// </summary>
    private void OnValidationErrorsChanged(object sender, DataErrorsChangedEventArgs e)
    {
        // Only the first message per property is shown; it is null when the property has no
        // errors, which clears that field's error display.
        IEnumerable<string> errors = ViewModel.GetErrors(e.PropertyName).Cast<string>();
        var firstError = errors.FirstOrDefault();

        // Errors for any other property are not shown on a field, but the OK border below is still
        // refreshed.
        switch (e.PropertyName)
        {
            case nameof(KpiValueGroupEditorVm.KpiName):
                DisplayValidationError(_kpiNameField, firstError);
                break;

            case nameof(KpiValueGroupEditorVm.Period):
                DisplayValidationError(_periodField, firstError);
                break;

            case nameof(KpiValueGroupEditorVm.Value):
                DisplayValidationError(_valueField, firstError);
                break;
        }

        // Re-evaluated on every errors change, so the border colour follows CanExecute as
        // validation errors appear and clear.
        _okButtonBorder.SetBackgroundResource(ViewModel.OkCommand
            .CanExecute() 
            ? Resource.Color.delta_blut 
            : Resource.Color.delta_grau_400);
    }
    
    /// <summary>
    /// Displays a validation error using hint and error background.
    /// </summary>
    private static void DisplayValidationError(EnchancedEditText control, string error)
    {
        // Null and empty messages both take the else branch, restoring the normal filter
        // background with an empty hint.
        if (error?.Length > 0)
        {
            control.SetBackgroundResource(Resource.Drawable.error_background);
            control.Hint = error;
        }
        else
        {
            control.SetBackgroundResource(Resource.Drawable.filter_background);
            control.Hint = "";
        }
    }

    #endregion

    /// <inheritdoc />
    public override void Finish()
    {
        // The closing override comes after base.Finish; the entering animation is 0 (none) and the
        // leaving activity uses slide_to_right.
        base.Finish();

        switch (_deviceIdiom)
        {
            // Workaround: Fix animation for Android 14/no animation flag set for transition in AndroidManifest.xml
            case DeviceIdiom.Phone when OperatingSystem.IsAndroidVersionAtLeast(34):
                OverrideActivityTransition(OverrideTransition.Close, 0, Resource.Animation.slide_to_right);
                break;

            case DeviceIdiom.Phone:
                OverridePendingTransition(0, Resource.Animation.slide_to_right);
                break;
        }
    }

    /// <inheritdoc />
    public override void OnBackPressed()
    {
        // The dispatcher handles the default back navigation first, and then the same
        // CancelCommand bound to the Cancel button runs.
        OnBackPressedDispatcher.OnBackPressed();
        ViewModel.CancelCommand.Execute();
    }
}

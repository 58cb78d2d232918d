/*
 * Drives an editor for one KPI value group. Prepare copies a KpiValueGroupEditorData into bindable
 * string and bool properties. Each string setter reruns every validation rule, and each resulting
 * error change re-queries whether OK may run. OK and Cancel both rebuild a data object from the
 * current fields, close the view, and only then pass that object to the caller's OnFinished
 * callback, with IsOk telling the two apart. Validation errors reach the view through
 * INotifyDataErrorInfo by forwarding to an adapter over the same validator.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmValidation;
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;

using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Editors
{
    public class KpiValueGroupEditorData
    {
        public string KpiName { get; set; }

        public string Period { get; set; }

        public int Factor { get; set; }

        public string ValueName { get; set; }

        public double Value { get; set; }

        public bool IsOk { get; set; }

        /// <summary>
        /// Compares name, period, factor and value only; ValueName and IsOk are not checked.
        /// Because double.Epsilon is the smallest positive double, any nonzero difference in Value
        /// counts as a change.
        /// </summary>
        public bool HasChanged(KpiValueGroupEditorData original)
        {
            return !string.Equals(KpiName, original.KpiName, StringComparison.InvariantCulture) ||
                !string.Equals(Period, original.Period, StringComparison.InvariantCulture) ||
                Factor != original.Factor ||
                Math.Abs(Value - original.Value) >= double.Epsilon;
        }
    }

    public class KpiValueGroupEditorParameter
    {
        public KpiValueGroupEditorData Data { get; }

        public Func<KpiValueGroupEditorData, Task> OnFinished { get; }

        /// <summary>
        /// Pairs the data to edit with the callback that receives the edited copy; the editor
        /// awaits the callback only after closing itself.
        /// </summary>
        public KpiValueGroupEditorParameter(KpiValueGroupEditorData data, Func<KpiValueGroupEditorData, Task> onFinished)
        {
            Data = data;
            OnFinished = onFinished;
        }
    }

    public class KpiValueGroupEditorVm : MvxViewModel<KpiValueGroupEditorParameter>, INotifyDataErrorInfo
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly ValidationHelper _validator;
        private readonly NotifyDataErrorInfoAdapter _notifyDataErrorInfoAdapter;
        private Func<KpiValueGroupEditorData, Task> _onFinished;
        private string _kpiName;
        private string _period;
        private bool _isFactorPositive;
        private string _valueName;
        private string _value;

        public KpiValueGroupEditorVm(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            // OK's availability comes from CanExecuteOk and is re-queried only when the
            // ErrorsChanged handler calls RaiseCanExecuteChanged.
            OkCommand = new MvxAsyncCommand(ExecuteOk, CanExecuteOk);
            CancelCommand = new MvxAsyncCommand(ExecuteCancel);
            _validator = new ValidationHelper();
            // The adapter wraps this validator, so ErrorsChanged, GetErrors and HasErrors all
            // reflect the rules added in InitValidationRules.
            _notifyDataErrorInfoAdapter = new NotifyDataErrorInfoAdapter(_validator);

            InitValidationRules();
            // Any validation change re-evaluates whether OK can run; the handler is removed again
            // in ViewDestroy when the view is finishing.
            ErrorsChanged += KpiValueGroupEditorVm_ErrorsChanged;
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing)
            {
                ErrorsChanged -= KpiValueGroupEditorVm_ErrorsChanged;
            }
            base.ViewDestroy(viewFinishing);
        }

        private void KpiValueGroupEditorVm_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            OkCommand.RaiseCanExecuteChanged();
        }

        public IMvxAsyncCommand OkCommand { get; }

        public IMvxAsyncCommand CancelCommand { get; }

        public string KpiName
        {
            get => _kpiName;
            set
            {
                SetProperty(ref _kpiName, value);
                // Revalidates every rule, not just this property, so errors on the other fields
                // are refreshed too.
                _validator.ValidateAll();
            }
        }

        public string Period
        {
            get => _period;
            set
            {
                SetProperty(ref _period, value);
                _validator.ValidateAll();
            }
        }

        public bool IsFactorPositive
        {
            get => _isFactorPositive;
            set => SetProperty(ref _isFactorPositive, value);
        }

        /// <summary>
        /// Built from _valueName, which Prepare assigns directly without raising a property change.
        /// </summary>
        public string ValueTitle => $"{Strings.Value} ({_valueName})";

        public string Value
        {
            get => _value;
            set
            {
                SetProperty(ref _value, value);
                _validator.ValidateAll();
            }
        }

        private void InitValidationRules()
        {
            _validator.AddRequiredRule(() => KpiName, Strings.NameRequired);
            _validator.AddRequiredRule(() => Period, Strings.PeriodRequired);
            // Value is kept as text so any input can be typed. It is valid only when
            // double.TryParse accepts it under the current culture, the same culture Prepare
            // formats it with.
            _validator.AddRule(() => Value, () =>
                double.TryParse(Value, out var _)
                    ? RuleResult.Valid()
                    : RuleResult.Invalid(Strings.ValueRequired));
        }

        public override void Prepare(KpiValueGroupEditorParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            // Assigning through the setters rather than the fields runs validation, so errors and
            // the OK command's state already reflect the incoming data.
            KpiName = parameter.Data.KpiName;
            Period = parameter.Data.Period;
            // Factor is reduced to a sign. Zero and any positive factor become true and come back
            // as 1 from GetResult, so 5 returns as 1 and -3 returns as -1.
            IsFactorPositive = parameter.Data.Factor >= 0;
            _valueName = parameter.Data.ValueName;
            Value = parameter.Data.Value.ToString(CultureInfo.CurrentCulture);
            _onFinished = parameter.OnFinished;
        }

        private bool CanExecuteOk()
        {
            return _validator.GetResult().IsValid;
        }

        private async Task ExecuteOk()
        {
            var data = GetResult();
            data.IsOk = true;
            // The view is closed before the callback is awaited, so the callback runs after this
            // editor has been dismissed.
            await _navigationService.Close(this);
            await _onFinished(data);
        }

        private async Task ExecuteCancel()
        {
            // Cancel still hands back the current fields; IsOk false is what marks them as not
            // accepted.
            var data = GetResult();
            data.IsOk = false;
            await _navigationService.Close(this);
            await _onFinished(data);
        }

        private KpiValueGroupEditorData GetResult()
        {
            // If Value does not parse, value stays 0. This can happen on Cancel, because OK is
            // enabled only while the value parses.
            double.TryParse(Value, out var value);

            var data = new KpiValueGroupEditorData
            {
                KpiName = KpiName,
                Period = Period,
                Factor = IsFactorPositive ? 1 : -1,
                ValueName = _valueName,
                Value = value
            };

            return data;
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
        {
            // Subscriptions go straight to the adapter, which is how the constructor's handler
            // hears the validator's changes.
            add => _notifyDataErrorInfoAdapter.ErrorsChanged += value;
            remove => _notifyDataErrorInfoAdapter.ErrorsChanged -= value;
        }

        public IEnumerable GetErrors(string propertyName)
        {
            return _notifyDataErrorInfoAdapter.GetErrors(propertyName);
        }

        public bool HasErrors => _notifyDataErrorInfoAdapter.HasErrors;
    }
}

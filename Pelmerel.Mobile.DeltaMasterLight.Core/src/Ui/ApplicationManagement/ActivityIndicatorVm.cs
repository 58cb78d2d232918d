/*
 * Holds a single bindable busy flag; setting IsBusy raises a property change only when the value
 * actually differs.
 */
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement
{
    public class ActivityIndicatorVm : MvxViewModel
    {
        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
    }
}

/*
 * A settings row that shows a title and subtitle and runs a caller-supplied async action when
 * selected, gated by an optional predicate; both delegates receive the row itself.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings
{
    public class SelectableLabelItemVm : SettingsItemVm
    {
        private readonly Func<SelectableLabelItemVm, Task> _selectFunc;
        private readonly Func<SelectableLabelItemVm, bool> _canSelectFunc;
        private string _title;
        private string _subTitle;

        /// <summary>
        /// Title and Subtitle raise change notifications when set, so an owning screen can update a
        /// row in place.
        /// </summary>
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Subtitle
        {
            get => _subTitle;
            set => SetProperty(ref _subTitle, value);
        }

        public bool IsNextIndicatorVisible { get; }

        public IMvxAsyncCommand SelectCommand { get; }

        public SelectableLabelItemVm(string title, bool isNextIndicatorVisible, Func<SelectableLabelItemVm, Task> selectFunc,
            Func<SelectableLabelItemVm, bool> canSelectFunc = null, string subtitle = "") : base(SettingsItemType.SelectableLabelItem)
        {
            // The select action is mandatory, while the can-select predicate may stay null.
            _selectFunc = selectFunc ?? throw new ArgumentNullException(nameof(selectFunc));
            _canSelectFunc = canSelectFunc;
            Title = title;
            Subtitle = subtitle;
            IsNextIndicatorVisible = isNextIndicatorVisible;
            SelectCommand = new MvxAsyncCommand(ExecuteSelectionAsync, ExecuteCanSelect);
        }

        private async Task ExecuteSelectionAsync()
        {
            await _selectFunc.Invoke(this);
        }

        private bool ExecuteCanSelect()
        {
            // With no predicate the row is always selectable; otherwise the predicate decides on
            // each call.
            return (_canSelectFunc == null) || _canSelectFunc.Invoke(this);
        }
    }
}

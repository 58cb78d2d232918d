/*
 * A settings row that offers a list of SelectableItem choices and tracks the chosen one by index.
 * The constructor rejects an empty list or a selected value absent from it, so SelectedItem starts
 * out valid.
 */
using System;
using System.Collections.Generic;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings
{
    public class SelectableValuesItemVm : SettingsItemVm
    {
        private string _title;
        private IList<SelectableItem> _items;
        private int _selectedIndex;
        private bool _isEnabled = true;

        public SelectableValuesItemVm(string title, IList<SelectableItem> items, SelectableItem selectedValue) : base(SettingsItemType.SelectableValuesItem)
        {
            Title = title;

            if (items.Count == 0)
            {
                throw new ArgumentException("Provided items list is empty", nameof(items));
            }

            Items = items;

            // The lookup goes through SelectableItem.Equals where the list uses it, as List<T>
            // does, so a fresh item with Value 2 among items with Values 1, 2 and 3 resolves to
            // index 1.
            var valueIndex = items.IndexOf(selectedValue);
            if (valueIndex == -1)
            {
                throw new ArgumentException("Selected value is not contained in list of available items");
            }

            SelectedIndex = valueIndex;
        }
        

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public IList<SelectableItem> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                SetProperty(ref _selectedIndex, value);
                // SelectedItem is derived from the index, so its watchers are notified too.
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        /// <summary>
        /// SelectedIndex must stay within the bounds of Items for this to return an item.
        /// </summary>
        public SelectableItem SelectedItem => Items[SelectedIndex];

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }
    }
}

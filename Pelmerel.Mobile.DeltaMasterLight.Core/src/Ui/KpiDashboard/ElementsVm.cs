/*
 * Holds the elements shown in one dashboard cell of a structure and tracks which one is selected.
 * Each instance takes the next number from a static counter as its Id. Height changes of the
 * selected element are passed on as CellHeight. Any change of selection after the first is
 * reported to Parent by index.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    public class ElementsVm : MvxViewModel, IDashboardCellViewModel
    {
        /// <summary>
        /// Shared by all instances; reading BaseId increments it, so Ids start at 1 and rise by one
        /// per instance.
        /// </summary>
        private static long _baseId;
        private static long BaseId => _baseId = _baseId + 1;
        public long Id { get; private set; }

        private ObservableCollection<BaseElementVm> _elements;
        private BaseElementVm _selectedElement;

        public ElementsVm(IEnumerable<BaseElementVm> elements, StructuresVm parent)
        {
            Id = BaseId;
            Elements = new ObservableCollection<BaseElementVm>(elements);
            Parent = parent;
            // This first assignment does not call Parent, because the setter reports a change only
            // when a previous selection existed.
            SelectedElement = Elements.FirstOrDefault();
        }

        public StructuresVm Parent { get; }

        public ObservableCollection<BaseElementVm> Elements
        {
            get { return _elements; }
            private set { SetProperty(ref _elements, value); }
        }

        public BaseElementVm SelectedElement {
            get { return _selectedElement; }
            private set {
                if (_selectedElement == value) {
                    return;
                }

                // Moves the PropertyChanged subscription from the old element to the new one, so
                // only the selected element's Height drives CellHeight.
                if (_selectedElement != null) {
                    _selectedElement.PropertyChanged -= SelectedElementPropertyChanged;
                }

                var hasSelectedElementChanged = _selectedElement != null;
                SetProperty(ref _selectedElement, value);

                if (_selectedElement != null) {
                    _selectedElement.PropertyChanged += SelectedElementPropertyChanged;
                }

                if (hasSelectedElementChanged) {
                    UpdateParentSelection();
                }
            }
        }

        public int CellHeight
        {
            // 21 when there is no selected element, as with an empty collection.
            get { return SelectedElement?.Height ?? 21; }
        }

        public void UpdateTreeLevelForAllElements(int level)
        {
            foreach (var element in Elements)
            {
                element.TreeLevel = level;
            }
        }
        
        private int IndexOfSelectedElement => Elements.IndexOf(SelectedElement);

        private void UpdateParentSelection()
        {
            // IndexOf gives -1 if the selected element is not in Elements.
            Parent.SelectStructureByIndex(IndexOfSelectedElement);
        }

        private void SelectedElementPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(BaseElementVm.Height))
            {
                RaisePropertyChanged(() => CellHeight);
            }
        }
    }
}

using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    /// <summary>
    /// Common base of the rows below an expanded structure (elements, placeholders, "more" and info
    /// rows). The last row of a drill gets extra spacing below it.
    /// </summary>
    public abstract class BaseElementVm : MvxViewModel
    {
        private bool _isLastItem;
        private int _treeLevel;
        private bool _isUserInteractionEnabled = true;

        protected BaseElementVm(StructureVm structureVm)
        {
            Parent = structureVm;
        }

        /// <summary>
        /// The structure the row belongs to; placeholder rows may have none.
        /// </summary>
        public StructureVm Parent { get; }

        public bool IsLastItem
        {
            get => _isLastItem;
            set
            {
                if (SetProperty(ref _isLastItem, value))
                {
                    RaisePropertyChanged(nameof(BottomSpacing));
                    RaisePropertyChanged(nameof(Height));
                }
            }
        }

        public int BottomSpacing => IsLastItem ? Ui.LastItemBottomSpacing : 0;

        /// <summary>
        /// The height of a row with the default font: 21, or 23 on the last row.
        /// </summary>
        public virtual int Height => (IsLastItem ? 10 : 8) + Ui.DefaultFontHeight;

        public int TreeLevel
        {
            get => _treeLevel;
            set => SetProperty(ref _treeLevel, value);
        }

        /// <summary>
        /// Rows of one drill share this id, so their horizontal scrolling stays in step.
        /// </summary>
        public int GroupScrollId { get; set; }

        public bool IsUserInteractionEnabled
        {
            get => _isUserInteractionEnabled;
            set => SetProperty(ref _isUserInteractionEnabled, value);
        }
    }
}

/*
 * A fixed "more elements" row in the KPI dashboard: white background, height 24 and localized
 * label. Its select command asks the structure parent, supplied through the base constructor, to
 * expand its drill.
 */
using System.Drawing;
using MvvmValidation;
using MvvmCross.Commands;
using Mobile.Commons.Core.Mvx.ViewModels;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    public class MoreElementVm : BaseElementVm
    {
        public string Text => Strings.MoreElements;

        public Color BackgroundColor => Ui.White;

        public override int Height => 24;

        public IMvxCommand SelectCommand { get; }

        public MoreElementVm(StructureVm structureVm)
            : base(structureVm)
        {
            SelectCommand = new MvxCommand(Select);
        }

        private void Select()
        {
            Parent.ExpandDrill();
        }
    }
}

/*
 * Element of a structure that carries no values or text of its own, only a mid grey background.
 */
using System.Drawing;
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    public class DummyElementVm : BaseElementVm
    {
        public DummyElementVm(StructureVm structureVm) : base(structureVm)
        {
        }

        public Color BackgroundColor => Ui.MidGreyColor;
    }
}

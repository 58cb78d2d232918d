/*
 * Element of a structure that shows only a fixed text on a white background.
 */
using System.Drawing;
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    public class InfoElementVm : BaseElementVm
    {
        public string Text { get; }

        public Color BackgroundColor => Ui.White;

        public InfoElementVm(StructureVm structureVm, string text) : base(structureVm)
        {
            Text = text;
        }
    }
}

using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Common;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;

/// <summary>
/// This interface is used for sole purpose to interpret the cell heights
/// and widths for the user interface.
/// </summary>
/// <remarks>
/// The scrolling container needs to know, how wide the cell is. In scrolled direction this is set by
/// <see cref="CellHeight"/>. In other direction by <see cref="ILayoutCallback"/>.
/// </remarks>
public interface IDashboardCellViewModel
{
    /// <summary>
    /// The cell height used in the virtualized dashboard list.
    /// </summary>
    public int CellHeight { get; }
}

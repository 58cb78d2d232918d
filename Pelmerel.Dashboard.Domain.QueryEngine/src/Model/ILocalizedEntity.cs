/*
 * Contract for model entities that carry a settable list of localization entries.
 */
using System.Collections.Generic;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public interface ILocalizedEntity
{
    IReadOnlyList<LocalizationEntry> Localizations { get; set; }
}

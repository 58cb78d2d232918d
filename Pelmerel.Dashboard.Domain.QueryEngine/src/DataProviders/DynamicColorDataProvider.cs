/*
 * Fills dynamic color values into KPI value DTOs, for both plain value requests and drill results.
 * It runs DynamicColorQuery through the caching executor against a separate color KPI that the
 * displayed KPI references. Each entry point resolves that color KPI from the analysis model and
 * builds one query covering all relevant group/value pairs. It copies matching result columns by
 * alias into the DTOs, then issues one extra historic query per value that has history, mapping
 * columns by period id. Results are written into the DTOs passed in rather than returned.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Exceptions;
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders;

public class DynamicColorDataProvider(ICachingQueryExecutor<DynamicColorQuery, DynamicColorQueryResult> dynamicColorQueryExecutor,
    AnalysisModel model)
    : DataProviderBase<DynamicColorQuery, DynamicColorQueryResult>(dynamicColorQueryExecutor, model)
{
    protected override async Task AddDataToValuesAsyncInternal(Kpi kpi,
        KpiQueryDto kpiQueryDto,
        KpiValueDto[] kpiValueDtos,
        CancellationToken cancellationToken)
    {
        // A KPI without a color KPI reference is left unchanged and no query runs.
        if(kpi.DynamicBiColorKpi == null)
        {
            return;
        }

        var colorKpi = AnalysisModel.FindKpi(kpi.DynamicBiColorKpi);

        if(colorKpi == null)
        {
            // A reference that does not resolve in the model throws instead of being skipped.
            throw new InvalidOperationException("Dynamic BI color KPI not found.");
        }

        // One round trip covers every value of every visible group, e.g. two groups with three
        // values each give six ids; filters are translated for the color KPI, not the displayed
        // one.
        var query = new DynamicColorQuery
        {
            Kpi = colorKpi,
            StructureFilters = colorKpi.GetQueryFilters(kpiQueryDto.Filters),
            GroupAndValueIds = kpi.VisibleValueGroups.SelectMany(g => g.Values).Select(v => new KpiQueryValueId(v.ValueGroup.Id, v.Id)).ToArray()
        };

        var result = await QueryExecutor.ExecuteAsync(query, cancellationToken);

        // A null or empty result leaves every DTO untouched, including its historic entries.
        if(result == null || !result.Rows.Any())
        {
            return;
        }

        foreach(var groupAndValueId in query.GroupAndValueIds)
        {
            // DTOs are matched on both group id and value id; ids with no DTO are skipped.
            var kpiValueDto = kpiValueDtos.FirstOrDefault(kv => kv.Id.ValueId == groupAndValueId.ValueId && kv.Id.GroupId == groupAndValueId.GroupId);

            if(kpiValueDto == null)
            {
                continue;
            }

            var kpiValue = GetKpiValueForDrillId(colorKpi, groupAndValueId);
            // The alias comes from the color KPI's matching value when one exists, otherwise from
            // a fallback alias built from the id pair.
            var alias = kpiValue == null ? groupAndValueId.GetMissingDynamicColorAlias(true) : kpiValue.GetMeasureColumnNameAndAlias(true).Item2;

            // Only the first row is read; a missing column leaves the DTO's color as it was.
            if(result.Rows.First().ValuesByColumnName.TryGetValue(alias, out double maybeDynamicColorValue))
            {
                kpiValueDto.DynamicColorValue = maybeDynamicColorValue;
            }

            // History is checked on the displayed KPI's value, not the color KPI's, and the DTO
            // must already hold historic entries to fill.
            if(GetKpiValueForDrillId(kpi, groupAndValueId)?.HasHistoryData != true || kpiValueDto.HistoricData == null)
            {
                continue;
            }

            // One extra query per value with history, so the number of executions grows with those
            // values.
            var queryHistoric = new DynamicColorQuery
            {
                Kpi = colorKpi,
                StructureFilters = colorKpi.GetQueryFilters(kpiQueryDto.Filters),
                GroupAndValueIds = [groupAndValueId],
                RequestHistoricData = true
            };

            var resultHistoric = await QueryExecutor.ExecuteAsync(queryHistoric, cancellationToken);

            if(resultHistoric == null || !resultHistoric.Rows.Any())
            {
                continue;
            }

            var rowHistoric = resultHistoric.Rows.First();

            foreach(var kpiValueHistoric in kpiValueDto.HistoricData)
            {
                // Historic columns are keyed by period id; an entry without a period looks up the
                // empty string.
                if(rowHistoric.ValuesByColumnName.TryGetValue(kpiValueHistoric.Period?.Id ?? string.Empty, out double maybeDynamicColorValueHistoric))
                {
                    kpiValueHistoric.DynamicColorValue = maybeDynamicColorValueHistoric;
                }
            }

            // After the loop the first historic entry is set to the current color value, replacing
            // anything read from its period column.
            kpiValueDto.HistoricData[0].DynamicColorValue = kpiValueDto.DynamicColorValue;
        }
    }

    /// <summary>
    /// Same flow as above, but colors are written per structure element row of a drill result.
    /// </summary>
    protected override async Task AddDataToDrillResultAsyncInternal(Kpi kpi,
        KpiDrillQueryDto drillQuery,
        KpiDrillResultDto drillResultDto,
        CancellationToken cancellationToken)
    {
        if(kpi.DynamicBiColorKpi == null)
        {
            return;
        }

        var colorKpi = AnalysisModel.FindKpi(kpi.DynamicBiColorKpi);

        if(colorKpi == null)
        {
            throw new InvalidOperationException("Dynamic BI color KPI not found.");
        }

        // The query is limited to structure elements already in the drill result and to the
        // requested value groups; a null ValueGroupIds selects no groups, so no ids are queried.
        var query = new DynamicColorQuery
        {
            Kpi = colorKpi,
            StructureFilters = colorKpi.GetQueryFilters(drillQuery.StructureFilters),
            GroupByStructureId = drillQuery.GroupByStructureId,
            AllowedStructureElements = drillResultDto.Rows.Select(r => r.StructureElement.Id).ToList(),
            GroupAndValueIds = kpi.ValueGroups.Where(g => drillQuery.ValueGroupIds?.Contains(g.Id) == true).SelectMany(g => g.Values).Select(v => new KpiQueryValueId(v.ValueGroup.Id, v.Id)).ToArray()
        };

        var result = await QueryExecutor.ExecuteAsync(query, cancellationToken);

        if(result == null || !result.Rows.Any())
        {
            return;
        }

        foreach(var row in result.Rows)
        {
            // Result rows are matched to drill rows by structure element id; unmatched rows are
            // skipped.
            var drillRow = drillResultDto.Rows.FirstOrDefault(r => r.StructureElement.Id == row.StructureElementId);

            if(drillRow == null)
            {
                continue;
            }

            foreach(var groupAndValueId in query.GroupAndValueIds)
            {
                var kpiValueDto = drillRow.KpiValues.FirstOrDefault(v => v.Id.ValueId == groupAndValueId.ValueId && v.Id.GroupId == groupAndValueId.GroupId);

                if(kpiValueDto == null)
                {
                    continue;
                }

                var kpiValue = GetKpiValueForDrillId(colorKpi, groupAndValueId);
                var alias = kpiValue == null ? groupAndValueId.GetMissingDynamicColorAlias(true) : kpiValue.GetMeasureColumnNameAndAlias(true).Item2;

                if(row.ValuesByColumnName.TryGetValue(alias, out double maybeDynamicColorValue))
                {
                    kpiValueDto.DynamicColorValue = maybeDynamicColorValue;
                }
            }
        }

        // The historic pass runs after all current colors are set, so the index-0 copy below uses
        // the fresh value.
        foreach(var groupAndValueId in query.GroupAndValueIds)
        {
            // There is no DTO check here; the per-row lookups below tolerate a missing drill row
            // or value.
            if(GetKpiValueForDrillId(kpi, groupAndValueId)?.HasHistoryData != true)
            {
                continue;
            }

            var queryHistoric = new DynamicColorQuery
            {
                Kpi = colorKpi,
                StructureFilters = colorKpi.GetQueryFilters(drillQuery.StructureFilters),
                GroupByStructureId = drillQuery.GroupByStructureId,
                AllowedStructureElements = drillResultDto.Rows.Select(r => r.StructureElement.Id).ToList(),
                GroupAndValueIds = [groupAndValueId],
                RequestHistoricData = true
            };

            var resultHistoric = await QueryExecutor.ExecuteAsync(queryHistoric, cancellationToken);

            if(resultHistoric == null || !resultHistoric.Rows.Any())
            {
                continue;
            }

            foreach(var row in resultHistoric.Rows)
            {
                var drillRow = drillResultDto.Rows.FirstOrDefault(r => r.StructureElement.Id == row.StructureElementId);
                var kv = drillRow?.KpiValues.FirstOrDefault(v => v.Id.ValueId == groupAndValueId.ValueId && v.Id.GroupId == groupAndValueId.GroupId);
                if(kv?.HistoricData != null)
                {
                    foreach(var kpiValueHistoric in kv.HistoricData)
                    {
                        if(row.ValuesByColumnName.TryGetValue(kpiValueHistoric.Period?.Id ?? string.Empty, out double maybeDynamicColorValueHistoric))
                        {
                            kpiValueHistoric.DynamicColorValue = maybeDynamicColorValueHistoric;
                        }
                    }
                    // As in the value path, the first historic entry takes the current color
                    // value.
                    kv.HistoricData[0].DynamicColorValue = kv.DynamicColorValue;
                }
            }
        }
    }

    /// <summary>
    /// Returns null when either the group or the value is absent from the given KPI.
    /// </summary>
    private static KpiValue? GetKpiValueForDrillId(Kpi kpi, KpiQueryValueId queryValueId)
    {
        return kpi.GetGroup(queryValueId.GroupId)?.GetValue(queryValueId.ValueId);
    }
}

/*
 * Supplies KPI values and drill rows to the dashboard query service. For plain value queries it
 * only tags each visible value's DTO with its aggregation type. For drill queries it builds one
 * KpiQuery covering all requested value groups and runs it through the inherited caching executor.
 * It then turns each result row into a drill row holding one value DTO per requested value that
 * has a non-empty measure alias. Drill sort settings are translated from DTO enums into
 * query-library types, and a value's format can be taken from a corresponding dashboard KPI found
 * in the analysis model.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions.System;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Common;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Exceptions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Structure = Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model.Structure;
using SortType = Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries.SortType;
using ValueType = Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Common.ValueType;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders
{
    public class KpiDataProvider : DataProviderBase<KpiQuery, KpiQueryResult?>
    {
        public KpiDataProvider(ICachingQueryExecutor<KpiQuery, KpiQueryResult?> kpiQueryExecutor,
            AnalysisModel model) : base(kpiQueryExecutor, model)
        {
        }

        protected override Task AddDataToValuesAsyncInternal(Kpi kpi, KpiQueryDto kpiQueryDto, KpiValueDto[] kpiValueDtos, CancellationToken cancellationToken)
        {
            // Only values from visible groups are considered; a value is skipped when
            // FindKpiValueDto returns null for it.
            var visibleValuesOfKpi = kpi.GetValuesByGroupIds(kpi.VisibleValueGroups.Select(g => g.Id).ToArray());

            foreach (var visibleValueOfKpi in visibleValuesOfKpi)
            {
                var kpiValueDto = FindKpiValueDto(kpiValueDtos, visibleValueOfKpi);

                if (kpiValueDto != null)
                {
                    SetAggregationType(kpiValueDto, visibleValueOfKpi);
                }
            }

            return Task.CompletedTask;
        }

        protected override async Task AddDataToDrillResultAsyncInternal(Kpi kpi, KpiDrillQueryDto drillQuery, KpiDrillResultDto drillResultDto,
            CancellationToken cancellationToken)
        {
            // With SortByRootKpi set, the root KPI is queried instead, and its groups, structure
            // and filters are used for the rest of the method.
            var queryKpi = drillQuery.SortByRootKpi ? kpi.RootKpi : kpi;
            // Keeps only requested group ids that exist on the queried KPI; a null ValueGroupIds
            // gives an empty array and the early return below.
            var kpiQueryValueGroupIds = queryKpi.ValueGroups.Where(g => drillQuery.ValueGroupIds?.Contains(g.Id) == true).Select(g => g.Id).ToArray();

            var structure = queryKpi.GetStructure(drillQuery.GroupByStructureId);

            // Without a matching structure or any requested group, no query runs and the drill
            // result stays unchanged.
            if (structure == null || kpiQueryValueGroupIds.Length == 0)
            {
                return;
            }

            // LowerRowNumber and UpperRowNumber pass straight through, and the result reports
            // whether more rows lie beyond either bound.
            var query = new KpiQuery
            {
                Kpi = queryKpi,
                GroupByStructureId = structure.Id,
                ValueGroupIds = kpiQueryValueGroupIds,
                StructureFilters = queryKpi.GetQueryFilters(drillQuery.StructureFilters),
                SortParameter = MapSortParameter(drillQuery.SortParameter),
                SelectedPeriodId = drillQuery.SelectedPeriodId,
                Language = drillQuery.Language,
                SingleElementId = drillQuery.SingleElementId,
                LowerRowNumber = drillQuery.LowerRowNumber,
                UpperRowNumber = drillQuery.UpperRowNumber
            };

            var result = await QueryExecutor.ExecuteAsync(query, cancellationToken);

            // Empty results return before the paging flags are copied, so the HasMore flags keep
            // whatever values they already had.
            if (result == null || !result.Rows.Any())
            {
                return;
            }

            // ValueGroupIds cannot be null here, because a null list made the id array empty and
            // the method already returned; the throw only satisfies the nullable type.
            var valuesToFill = queryKpi.GetValuesByGroupIds(drillQuery.ValueGroupIds ?? throw new InvalidOperationException());

            drillResultDto.HasMoreLowerRowNumbers = result.HasMoreLowerRowNumbers;
            drillResultDto.HasMoreUpperRowNumbers = result.HasMoreUpperRowNumbers;

            foreach (var row in result.Rows)
            {
                var drillRowDto = CreateDrillRowDto(row);

                foreach (var valueOfInterest in valuesToFill)
                {
                    // Values without a measure alias are left out, so a row can hold fewer values
                    // than were requested, and it is still added to the result.
                    var valueAlias = valueOfInterest.GetMeasureColumnNameAndAlias(true).MeasureColumnAlias;

                    if (!string.IsNullOrEmpty(valueAlias))
                    {
                        var kpiValueDto = CreateKpiDrillValue(row, valueOfInterest, AnalysisModel);
                        // Drill values get their aggregation type the same way as on the plain
                        // value path, so both paths read the same additional info.
                        SetAggregationType(kpiValueDto, valueOfInterest);
                        drillRowDto.KpiValues.Add(kpiValueDto);
                    }
                }
                drillResultDto.Rows.Add(drillRowDto);
            }
        }

        /// <summary>
        /// Name sorts pass only the direction, and every other type needs ValueId. For example,
        /// ByValueDescending with a null ValueId throws InvalidOperationException, and an undefined
        /// enum value with a ValueId set reaches MapSortType and throws ArgumentOutOfRangeException
        /// there.
        /// </summary>
        private static KpiQuerySortParameter MapSortParameter(KpiDrillSortParameterDto drillQuerySortParameter)
        {
            switch (drillQuerySortParameter.SortType)
            {
                case Dtos.SortType.BySortId:
                    return KpiQuerySortParameter.CreateForSortBySortId();

                case Dtos.SortType.ByNameAscending:
                case Dtos.SortType.ByNameDescending:
                    return KpiQuerySortParameter.CreateForSortByName(MapSortType(drillQuerySortParameter.SortType));

                default:
                    if (drillQuerySortParameter.ValueId == null)
                    {
                        throw new InvalidOperationException();
                    }

                    return KpiQuerySortParameter.CreateForSortByValue(
                        MapSortType(drillQuerySortParameter.SortType),
                        new KpiQueryValueId(drillQuerySortParameter.ValueId.GroupId, drillQuerySortParameter.ValueId.ValueId));
            }
        }

        /// <summary>
        /// Maps the five DTO sort types to the query-library types of the same name, and throws for
        /// any other value.
        /// </summary>
        private static SortType MapSortType(Dtos.SortType sortOrder)
        {
            var queryLibSortOrder = sortOrder switch
            {
                Dtos.SortType.ByValueDescending => SortType.ByValueDescending,
                Dtos.SortType.ByValueAscending => SortType.ByValueAscending,
                Dtos.SortType.BySortId => SortType.BySortId,
                Dtos.SortType.ByNameAscending => SortType.ByNameAscending,
                Dtos.SortType.ByNameDescending => SortType.ByNameDescending,
                _ => throw new ArgumentOutOfRangeException(nameof(sortOrder))
            };

            return queryLibSortOrder;
        }

        /// <summary>
        /// The row starts without values; the drill loop adds one value DTO per requested value
        /// afterwards.
        /// </summary>
        private static KpiDrillRowDto CreateDrillRowDto(KpiQueryResultRow row)
        {
            var drillRowDto = new KpiDrillRowDto
            {
                StructureElement = new StructureElementDto
                {
                    Id = row.StructureElementId,
                    DisplayName = row.ElementDisplayName
                },
                Unit = row.Unit,
                RowNumber = row.RowNumber
            };
            return drillRowDto;
        }

        private static KpiValueDto CreateKpiDrillValue(KpiQueryResultRow row, KpiValue originalValue, AnalysisModel model)
        {
            // A corresponding format is found only when both ids are set and each lookup along the
            // dashboard, KPI, group and value chain succeeds; any null step gives null.
            string? correspondingValueFormat = row.CorrespondingDashboardId.HasValue && row.CorrespondingKpiId.HasValue
                                ? model.GetDashboard(row.CorrespondingDashboardId.Value)?.GetKpi(row.CorrespondingKpiId.Value)?.GetGroup(originalValue.ValueGroup.Id)?.GetValue(originalValue.Id)?.Format
                                : null;

            // Falls back to the value's own format. For example, a percentage corresponding format
            // over an original format of type Absolute sets IsPercentageAdjustmentRequired, while
            // a missing corresponding format leaves it false.
            var kpiDrillValue = new KpiValueDto(new KpiValueIdDto(originalValue.ValueGroup.Id, originalValue.Id))
            {
                Name = originalValue.Name,
                Format = correspondingValueFormat ?? originalValue.Format,
                IsPercentageAdjustmentRequired = correspondingValueFormat?.IsAnyPercentageFormat() == true && originalValue.Format?.DetermineValueType() == ValueType.Absolute
            };

            return kpiDrillValue;
        }

        private static void SetAggregationType(KpiValueDto valueDto, KpiValue value)
        {
            // Reads the AggregationType additional info and passes Sum as the fallback.
            var aggregationType = value.GetAdditionalInfo("AggregationType", AggregationType.Sum);
            valueDto.AggregationType = aggregationType;
        }
    }
}

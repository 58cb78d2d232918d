namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

/// <summary>
/// Defines the data transfer object for the KPI drill result.
/// </summary>
public class KpiDrillResultDto
{
    /// <summary>
    /// Gets or sets a value indicating whether more row numbers are available.
    /// </summary>
    public bool HasMoreLowerRowNumbers { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether more row numbers are available.
    /// </summary>
    public bool HasMoreUpperRowNumbers { get; set; }

    /// <summary>
    /// Gets or sets the number of rows fetched by the query
    /// </summary>
    public int TotalRowCount { get; set; }

    /// <summary>
    /// Gets or sets the KPI drill rows.
    /// </summary>
    /// <value>The KPI drill rows.</value>
    public List<KpiDrillRowDto> Rows { get; set; } = new();

    /// <summary>
    /// Gets or sets the aggregation info for each KPI value (valueID and value) fetched by the query.
    /// </summary>
    /// <value>The aggregation info by KPI value id.</value>
    public IDictionary<KpiValueIdDto, KpiDrillAggregateInfoDto> AggregateInfoByValueId { get; set; } =
        new Dictionary<KpiValueIdDto, KpiDrillAggregateInfoDto>();

    /// <summary>
    /// Gets or sets the aggregation info for every historic data for KPI value (valueID and value) fetched by the query.
    /// </summary>
    /// <value>The aggregation info by KPI value id.</value>
    public IDictionary<KpiValueIdDto, IDictionary<string, KpiDrillAggregateInfoDto>> HistoricAggregateInfoByValueId { get; set; } =
        new Dictionary<KpiValueIdDto, IDictionary<string, KpiDrillAggregateInfoDto>>();
}

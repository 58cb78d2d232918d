using System.ComponentModel.DataAnnotations;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

/// <summary>
/// Defines the data transfer object for a KPI value.
/// </summary>
public class KpiValueDto
{
    /// <summary>
    /// Initializes a new instance of the <see cref="KpiValueDto" /> class.
    /// </summary>
    /// <param name="id">The id of this KPI value.</param>
    /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="id" /> is null.</exception>
    public KpiValueDto(KpiValueIdDto id)
    {
        ArgumentNullException.ThrowIfNull(id);
        Id = id;
    }

    /// <summary>
    /// Gets or sets the id of the KPI.
    /// </summary>
    public KpiValueIdDto Id { get; }

    /// <summary>
    /// Gets or sets the KPI value name.
    /// </summary>
    /// <value>The KPI value name.</value>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the KPI value.
    /// </summary>
    /// <value>The KPI value.</value>
    public double? Value { get; set; }

    /// <summary>
    /// Gets or sets the already formatted representation of the value which considers mode, number of decimal places and delimiters.
    /// </summary>
    /// <value>The formatted KPI value.</value>
    public string? Format { get; set; }

    /// <summary>
    /// Gets or sets the aggregation type for fetched value.
    /// This property, that always when the value was fetched, determines how to aggregate the value to some higher level.
    /// </summary>
    /// <value>The aggregation type.</value>
    public AggregationType AggregationType { get; set; } = AggregationType.Sum;


    /// <summary>
    /// Gets value indicating whether this <see cref="KpiValueDto"/> has historic data.
    /// </summary>
    /// <value><c>true</c> if this entity has historic data; otherwise, <c>false</c>.</value>
    public bool HasHistoryData { get; private set; }

    /// <summary>
    /// Gets the list of historic KPI values.
    /// Used for displaying bar charts.
    /// </summary>
    /// <value>The historic KPI values.</value>
    public IList<HistoricKpiValueDto>? HistoricData { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="KpiValueDto"/> is stauts.
    /// </summary>
    /// <value><c>true</c> if this valuet is staust; otherwise, <c>false</c>.</value>
    public bool IsStatus { get; private set; }

    /// <summary>
    /// Gets the status texts.
    /// </summary>
    /// <value>The status texts.</value>
    public IReadOnlyDictionary<double, string>? StatusTextsByValue { get; private set; }

    /// <summary>
    /// Gets or sets the dynamic color value.
    /// </summary>
    /// <value>The dynamic color value.</value>
    public double DynamicColorValue { get; set; } = -2;

    /// <summary>
    /// Gets or sets a value indicating whether the value requires percentage adjustment.
    /// </summary>
    /// <value>True if percentage adjustment is required; otherwise, False.</value>
    public bool IsPercentageAdjustmentRequired { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a KPI switch is active.
    /// </summary>
    /// <value>True if a KPI switch is active; otherwise, False.</value>
    public bool IsKpiSwitchActive { get; set; }

    /// <summary>
    /// Sets the historic data.
    /// </summary>
    /// <param name="historicData">The historic data.</param>
    public void SetHistoricData(IEnumerable<HistoricKpiValueDto>? historicData)
    {
        // ToList makes a new list, so later changes to the source sequence do not affect
        // HistoricData. The HistoricKpiValueDto items themselves are shared, and the code below
        // modifies them.
        HistoricData = historicData?.ToList();
        // HasHistoryData depends on null, not on emptiness: an empty sequence still sets it to
        // true.
        HasHistoryData = HistoricData != null;

        // Entry 0 is overwritten with the current Value, so Value must be set before this method
        // is called.
        if (HistoricData?.Any() == true)
        {
            HistoricData[0].Value = Value;
        }

        //Calculate sparkline data
        for (var i = 0; HistoricData != null && i < HistoricData.Count - 1; i++)
        {
            // Each entry is compared only with the entry after it. The last entry therefore never
            // receives a deviation, and pairs containing a null value keep their previous
            // deviation.
            var firstValue = HistoricData[i];
            var nextValue = HistoricData[i + 1];

            if (firstValue.Value == null || nextValue.Value == null)
            {
                continue;
            }

            // A zero divisor is skipped so that no infinity or NaN is stored.
            if (Math.Abs(nextValue.Value.Value) < double.Epsilon)
            {                
                continue;
            }

            // Gives the relative change against the next entry. For example, 110 followed by 100
            // gives |100 - 110| / 100 = 0.1. At this point the sign follows the sign of the next
            // value.
            firstValue.SparklineDeviationValue = Math.Abs(nextValue.Value.Value - firstValue.Value.Value) / nextValue.Value.Value;

            // After this correction the result is negative when this entry is lower than the next
            // and positive when it is higher, whatever the sign of the next value. For example, 90
            // then 100 gives -0.1, and -110 then -100 gives -0.1.
            if ((firstValue.Value.Value < nextValue.Value.Value && Math.Sign(firstValue.SparklineDeviationValue.Value) == 1)
                || (firstValue.Value.Value > nextValue.Value.Value && Math.Sign(firstValue.SparklineDeviationValue.Value) == -1))
            {
                firstValue.SparklineDeviationValue *= -1;
            }
        }
    }

    /// <summary>
    /// Sets the status texts.
    /// </summary>
    /// <param name="statusTextsByValue">The status text.</param>
    public void SetStatusTexts(IReadOnlyDictionary<double, string>? statusTextsByValue)
    {
        // IsStatus depends on null, not on emptiness: an empty dictionary still marks the value as
        // a status.
        StatusTextsByValue = statusTextsByValue;
        IsStatus = StatusTextsByValue != null;
    }
}

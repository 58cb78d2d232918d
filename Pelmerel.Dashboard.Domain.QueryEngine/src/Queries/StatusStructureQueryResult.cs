/*
 * Holds a status structure query's output as a list of rows, each pairing an integer value with a
 * name; Rows starts empty.
 */
using System.Collections.Generic;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public class StatusStructureQueryResult : QueryResult
{
    public IList<StatusStructureQueryResultRow> Rows { get; set; } =
        new List<StatusStructureQueryResultRow>();
}

public class StatusStructureQueryResultRow
{
    public int Value { get; set; }

    public string Name { get; set; }
}

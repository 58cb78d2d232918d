/*
 * Column names used to build SQLite queries and to read their results. Bracketed names go straight
 * into SQL text. The unbracketed Name is compared against the result column names SQLite reports,
 * which have no brackets.
 */
namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;

internal static class CommonSqlParts
{
    public const string StructureDataCorrespondingDashboardIdColumnName = "CorrespondingDashboardID";
    public const string StructureDataCorrespondingKpiIdColumnName = "CorrespondingKPIID";

    public const string StructureUnitColumnName = "Unit";

    public const string StructureIdColumnName = "[ID]";
    public const string StructureNameColumnName = "[Name]";
    public const string StructureNameColumnNameWithoutBrackets = "Name";
    public const string StructureSortIdColumnName = "[SortID]";

    public const string StatusStructureIdColumnName = "[ID]";
    public const string StatusStructureNameColumnName = "[Name]";
}

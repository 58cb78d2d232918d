/*
 * Holds the localization type string "Name" as a constant.
 */
namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Records;

internal static class LocalizationTypes
{
    internal const string Name = "Name";
}

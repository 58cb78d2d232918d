/*
 * Declares a statement part that appends its SQL to a StringBuilder.
 */
using System.Text;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql.QueryBuildInfos;

internal interface ISqliteInfo
{
    void AddStatement(StringBuilder builder);
}

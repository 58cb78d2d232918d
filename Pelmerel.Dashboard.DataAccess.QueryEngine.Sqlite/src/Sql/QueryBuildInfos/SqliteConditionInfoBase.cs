/*
 * Abstract base for a condition item that keeps the logical operator it was constructed with and
 * leaves writing its SQL text to the subclass's AddStatement.
 */
using System.Text;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql.QueryBuildInfos
{
    internal abstract class SqliteConditionInfoBase : ISqliteInfo
    {
        protected SqliteConditionInfoBase(SqliteConditionalLogicalOperator logicalOperator)
        {
            ConditionalLogicalOperator = logicalOperator;
        }

        public abstract void AddStatement(StringBuilder builder);

        public SqliteConditionalLogicalOperator ConditionalLogicalOperator { get; }
    }
}

using Microsoft.Extensions.Logging;
using System;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;
/// <summary>
/// Will be thrown during the initialization of a <see cref="SqliteDatamodel"/>,
/// if the underlying database does not have any elements that are referenced in the datamodel json.
/// </summary>
public class InvalidStructureElementException : Exception
{
    /// <summary>
    /// Without a message, the base Exception supplies its default text.
    /// </summary>
    public InvalidStructureElementException()
    {
    }

    public InvalidStructureElementException(string message) : base(message)
    {
    }

    /// <summary>
    /// Keeps the causing exception as InnerException, so its details and stack trace stay attached.
    /// </summary>
    public InvalidStructureElementException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

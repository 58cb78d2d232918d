namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

/// <summary>
/// Provides information about a certain model template.
/// </summary>
public class ModelTemplateInfo
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ModelTemplateInfo" /> class.
    /// </summary>
    /// <param name="id">The unique identifier of the model template.</param>
    /// <param name="version">The version of the model template.</param>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="version" /> is null.</exception>
    public ModelTemplateInfo(int id, Version version)
    {
        // Version is checked before anything is assigned. Id is not validated, so zero or negative
        // ids are accepted.
        ArgumentNullException.ThrowIfNull(version);
        Id = id;
        Version = version;
    }

    /// <summary>
    /// Gets the unique identifier of the associated model template.
    /// </summary>
    /// <value>The primary key of the associated model template.</value>
    public int Id { get; }

    /// <summary>
    /// Gets the version of the associated model template.
    /// </summary>
    /// <value>The version of the associated model template.</value>
    public Version Version { get; }
}

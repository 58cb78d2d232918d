using System.Globalization;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Records;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Data.SQLitePCL;

using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Model;

/// <summary>
/// Reads the model-wide settings from the Key/Value rows of T_APP_Info. The rows are read once and
/// kept until ClearCache; where a key appears twice, the first row counts.
/// </summary>
internal sealed class AppInfoReader : ModelPartReader
{
    internal const string TemplateIdKey = "TemplateId";
    internal const string TemplateVersionKey = "TemplateVersion";
    internal const string DefaultGlobalScaleModeKey = "DefaultGlobalScaleMode";
    internal const string StructureTotalElementIdKey = "StructureTotalElementId";
    internal const string DefaultLocaleKey = "DefaultLocale";

    private Dictionary<string, string>? _values;

    internal AppInfoReader(SQLiteConnection connection, ILogger logger) : base(connection, logger) { }

    /// <summary>
    /// Null unless both the template id (an integer) and the template version (e.g. "1.0") are set
    /// and readable.
    /// </summary>
    internal ModelTemplateInfo? Template
    {
        get
        {
            if (int.TryParse(GetValue(TemplateIdKey), NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) &&
                Version.TryParse(GetValue(TemplateVersionKey), out var version))
            {
                return new ModelTemplateInfo(id, version);
            }

            return null;
        }
    }

    /// <summary>
    /// The stored number 0 to 2; a missing or other value gives ScaleMode.Structure (0).
    /// </summary>
    internal ScaleMode DefaultGlobalScaleMode =>
        int.TryParse(GetValue(DefaultGlobalScaleModeKey), NumberStyles.Integer, CultureInfo.InvariantCulture, out var mode) && Enum.IsDefined(typeof(ScaleMode), mode)
            ? (ScaleMode)mode
            : ScaleMode.Structure;

    internal string? StructureTotalElementId => GetValue(StructureTotalElementIdKey);

    internal string? DefaultLocale => GetValue(DefaultLocaleKey);

    private string? GetValue(string key)
    {
        if (_values == null)
        {
            _values = new Dictionary<string, string>();
            foreach (var record in Connection.Query<AppInfoRecord>("SELECT * FROM T_APP_Info"))
            {
                if (record.Key != null && record.Value != null)
                {
                    _values.TryAdd(record.Key, record.Value);
                }
            }
        }

        return _values.GetValueOrDefault(key);
    }

    internal override void ClearCache()
    {
        _values = null;
    }
}

/*
 * Holds an in-memory tree in which an AnalysisModel owns dashboards, each Dashboard owns KPIs, and
 * each Kpi owns value groups and structures. The TryAdd methods on each parent reject an id
 * already used under that parent, then pass the parent into the child's constructor, so a KpiValue
 * can reach its group, KPI, dashboard and model. Every entity derives from EntityBase, which
 * stores free-form string key/value info and converts it to typed values when read.
 * KpiValueExtensions derives query column aliases from a value's measure column name and caches
 * them back into that info, so repeated calls return the same alias.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public class AnalysisModel : EntityBase
{
    public IEnumerable<Dashboard> Dashboards => _dashboards;
    public ModelTemplateInfo TemplateInfo { get; }
    public ScaleMode DefaultGlobalScaleMode { get; }
    public Version Version { get; }

    private readonly List<Dashboard> _dashboards = new();

    /// <summary>
    /// The model always gets id 1, and only version is null-checked.
    /// </summary>
    public AnalysisModel(Version version, ModelTemplateInfo templateInfo, ScaleMode defaultGlobalScaleMode) : base(1)
    {
        ArgumentNullException.ThrowIfNull(version);

        Version = version;
        TemplateInfo = templateInfo;
        DefaultGlobalScaleMode = defaultGlobalScaleMode;
    }

    /// <summary>
    /// On a duplicate id this returns false with a null dashboard and leaves the list unchanged;
    /// otherwise the new dashboard is linked back to this model and appended in insertion order.
    /// </summary>
    public bool TryAddDashboard(int id, out Dashboard? dashboard)
    {
        dashboard = null;

        if (_dashboards.Any(d => d.Id == id))
        {
            return false;
        }

        dashboard = new(id, this);
        _dashboards.Add(dashboard);
        return true;
    }

    /// <summary>
    /// TryAddDashboard is the only code that fills the list and rejects duplicate ids, so
    /// SingleOrDefault finds at most one match; a missing id gives null.
    /// </summary>
    public Dashboard? GetDashboard(int dashboardId)
    {
        return Dashboards.SingleOrDefault(d => d.Id == dashboardId);
    }
}

public class Dashboard : EntityBase
{
    public AnalysisModel Model { get; }
    public NumberPresentationMode DefaultNumberPresentationMode { get; set; }
    public bool IsVisible { get; set; }
    /// <summary>
    /// Read through the owning model on each access, so a dashboard always reports the model's
    /// current scale mode.
    /// </summary>
    public ScaleMode DefaultGlobalScaleMode => Model.DefaultGlobalScaleMode;
    public IEnumerable<Kpi> Kpis => _kpis;

    private readonly List<Kpi> _kpis = new();

    public Dashboard(int id, AnalysisModel model) : base(id)
    {
        ArgumentNullException.ThrowIfNull(model);

        Model = model;
    }

    /// <summary>
    /// Same duplicate rule as TryAddDashboard: a repeated id returns false with a null KPI.
    /// </summary>
    public bool TryAddKpi(int id, out Kpi? kpi)
    {
        kpi = null;

        if (_kpis.Any(l => l.Id == id))
            return false;

        kpi = new(id, this);

        _kpis.Add(kpi);
        return true;
    }

    public Kpi? GetKpi(int kpiId)
    {
        return Kpis.SingleOrDefault(l => l.Id == kpiId);
    }
}

public abstract class EntityBase : INamedEntity, ILocalizedEntity
{
    public int Id { get; }

    private readonly Dictionary<string, string> _additionalInfos = new();

    public string Name { get; set; } = string.Empty;
    public IReadOnlyList<LocalizationEntry> Localizations { get; set; } = new List<LocalizationEntry>(0);

    protected EntityBase(int id)
    {
        Id = id;
    }

    public string? GetAdditionalInfo(string key)
    {
        // Returns null for a missing key; keys match case-sensitively under the dictionary's
        // default comparer.
        return _additionalInfos.GetValueOrDefault(key);
    }

    public T GetAdditionalInfo<T>(string key)
    {
        // A missing key yields default(T), such as 0 for int or null for a reference type.
        return GetAdditionalInfo(key, default(T)!);
    }

    /// <summary>
    /// A present key whose text cannot be converted throws instead of returning defaultValue, for
    /// example "abc" read as int.
    /// </summary>
    public T GetAdditionalInfo<T>(string key, T defaultValue)
    {
        if (!_additionalInfos.TryGetValue(key, out var info))
        {
            return defaultValue;
        }

        return ConvertInfo<T>(info);
    }

    public bool TryGetAdditionalInfo(string key, [NotNullWhen(true)] out string? info)
    {
        return _additionalInfos.TryGetValue(key, out info);
    }

    public bool TryGetAdditionalInfo<T>(string key, [NotNullWhen(true)] out T? info)
    {
        return TryGetAdditionalInfo<T>(key, out info, default);
    }

    public bool TryGetAdditionalInfo<T>(string key, [NotNullWhen(true)] out T? info, T defaultValue)
    {
        // info starts as defaultValue, so a missing key returns false with that value; a
        // conversion failure throws instead of returning false.
        info = defaultValue;
        if (!_additionalInfos.TryGetValue(key, out var s))
        {
            return false;
        }


        info = ConvertInfo<T>(s);
        return true;
    }

    [return: NotNull]
    private static T ConvertInfo<T>(string info)
    {
        // Enums go through Enum.Parse because Convert.ChangeType cannot turn a string into an
        // enum; a member name or a numeric string such as "2" is accepted.
        if (typeof(T).IsEnum)
        {
            var v = (T)Enum.Parse(typeof(T), info);
            if (v == null)
            {
                throw new InvalidOperationException();
            }

            return v;
        }

        // The invariant culture keeps parsing independent of the thread culture, so "1.5" becomes
        // 1.5 as a double everywhere.
        return (T)Convert.ChangeType(info, typeof(T), CultureInfo.InvariantCulture);
    }

    public void AddAdditionalInfo(string key, string value)
    {
        // Assigning through the indexer overwrites any earlier value for the same key.
        _additionalInfos[key] = value;
    }
}

public class Kpi : EntityBase
{
    private readonly List<KpiValueGroup> _valueGroups = [];
    private readonly List<Structure> _structures = [];

    public BiColorThresholds BiColorThresholds { get; set; } = BiColorThresholds.Zero;
    public Dashboard Dashboard { get; }

    public int DefaultKpiValueGroudId { get; set; }
    public IReadOnlyList<Period> AvailablePeriods { get; set; } = [];

    public int ScaleGroupId { get; set; }

    public int Factor { get; set; }

    /// <summary>
    /// Factor defaults to 0, so a new KPI counts as positive.
    /// </summary>
    public bool IsPositive => Factor >= 0;

    public double ScaleFactor { get; set; }
    public bool InvertSign { get; set; }
    public TimeStructureSemanticType TimeStructureSemanticType { get; set; }
    public IEnumerable<KpiValueGroup> ValueGroups => _valueGroups;
    public IEnumerable<KpiValueGroup> VisibleValueGroups => _valueGroups.Where(g => g.IsVisible);
    /// <summary>
    /// Flattens the values of all groups, in the order the groups were added.
    /// </summary>
    public IEnumerable<KpiValue> Values => _valueGroups.SelectMany(g => g.Values);
    public IEnumerable<Structure> Structures => _structures;
    public KpiId DynamicBiColorKpi { get; set; }
    public bool IsVisible { get; set; }
    public int? ParentKpiId { get; set; }

    /// <summary>
    /// Resolved within the same dashboard on each access; null when no parent id is set or no KPI
    /// has that id.
    /// </summary>
    internal Kpi? ParentKpi => ParentKpiId.HasValue ? Dashboard.GetKpi(ParentKpiId.Value) : null;

    /// <summary>
    /// Follows parents upward until a KPI has no resolvable parent: if KPI 3 has parent 2 and 2 has
    /// parent 1, the root of 3 is 1.
    /// </summary>
    internal Kpi RootKpi => ParentKpi?.RootKpi ?? this;

    public Kpi(int id, Dashboard dashboard) : base(id)
    {
        ArgumentNullException.ThrowIfNull(dashboard);

        Dashboard = dashboard;
    }

    /// <summary>
    /// A repeated id returns false with a null group; otherwise the group is linked to this KPI and
    /// appended.
    /// </summary>
    public bool TryAddValueGroup(int id, out KpiValueGroup? group)
    {
        group = null;
        if (_valueGroups.Any(g => g.Id == id))
        {
            return false;
        }

        group = new(id, this);

        _valueGroups.Add(group);
        return true;
    }

    /// <summary>
    /// A repeated id returns false with a null structure; otherwise the structure is linked to this
    /// KPI and appended.
    /// </summary>
    public bool TryAddStructure(int id, out Structure? structure)
    {
        structure = null;
        if (_structures.Any(g => g.Id == id))
        {
            return false;
        }

        structure = new(id, this);
        _structures.Add(structure);


        return true;
    }

    public Structure? GetStructure(int structureId)
    {
        return Structures.SingleOrDefault(s => s.Id == structureId);
    }

    public IReadOnlyList<KpiValue> GetValuesByGroupIds(params int[] valuesGroupIds)
    {
        // An array implements IReadOnlyList<int>, so the cast selects the list overload; passing
        // no ids returns an empty list.
        return GetValuesByGroupIds(valuesGroupIds as IReadOnlyList<int>);
    }

    /// <summary>
    /// Results follow the order in which groups were added, not the requested order: with groups
    /// added as 2 then 5, the ids [5, 2] still yield group 2's values first. A repeated id does not
    /// repeat values.
    /// </summary>
    public IReadOnlyList<KpiValue> GetValuesByGroupIds(IReadOnlyList<int> valuesGroupIds)
    {
        ArgumentNullException.ThrowIfNull(valuesGroupIds);

        return ValueGroups
            .Where(g => valuesGroupIds.Contains(g.Id))
            .SelectMany(g => g.Values)
            .ToList();
    }

    public bool HasStructure(string name)
    {
        return Structures.Any(s => s.Name == name);
    }

    /// <summary>
    /// Names are matched exactly and are not checked for uniqueness on insert, so the first
    /// structure with the name wins.
    /// </summary>
    public Structure? GetStructureByName(string name)
    {
        return Structures.FirstOrDefault(s => s.Name == name);
    }

    public KpiValueGroup? GetGroup(int groupId)
    {
        return ValueGroups.FirstOrDefault(g => g.Id == groupId);
    }

    /// <summary>
    /// A null list returns false, and names without a matching structure are ignored; the result is
    /// true only when a named structure exists and is invisible.
    /// </summary>
    public bool ContainsInvisibleStructure(IEnumerable<string> structureNames)
    {
        if (structureNames == null)
        {
            return false;
        }

        return structureNames.Any(name => GetStructureByName(name) is { IsVisible: false });
    }
}

public class KpiValue : EntityBase
{
    public KpiValueGroup ValueGroup { get; }
    public string? Format { get; set; }
    public bool HasHistoryData { get; set; }
    public int HistoryDataLength { get; set; }
    public bool IsStatus { get; set; }

    public KpiValue(int id, KpiValueGroup group) : base(id)
    {
        ArgumentNullException.ThrowIfNull(group);

        ValueGroup = group;
    }

    public IReadOnlyList<Period> GetPeriods()
    {
        // Without history data the value has no periods, whatever the KPI offers.
        if (!HasHistoryData)
        {
            return [];
        }

        var availablePeriods = ValueGroup.Kpi.AvailablePeriods;
        var currentPeriod = ValueGroup.Period;

        int index = -1;
        for (int i = 0; i < availablePeriods.Count; i++)
        {
            if (availablePeriods[i].Equals(currentPeriod))
            {
                index = i;
                break;
            }
        }

        // When the group's current period is not among the KPI's available periods, the full list
        // is returned unchanged.
        if (index == -1)
        {
            return availablePeriods;
        }

        // The window starts at the current period: with periods [P0, P1, P2, P3], current P1 and
        // length 2, the result is [P1, P2]. A length past the end stops at the last period, and a
        // length of 0 or less gives an empty list.
        return availablePeriods.Skip(index).Take(HistoryDataLength).ToList();
    }
}

public static class KpiValueExtensions
{
    public const string AliasPrefix = "_";
    public const string HistoricColumnAliasPrefix = "H";
    public const string SwitchExpressionAliasPrefix = "Case";

    public const string AverageAliasPrefix = "Avg";
    public const string MinimumAliasPrefix = "Min";
    public const string MaximumAliasPrefix = "Max";

    /// <summary>
    /// Requires a MeasureColumnName entry. With no stored alias, "_groupId_valueId_" is inserted
    /// after the first character and saved: "[Sales]" in group 3, value 7 becomes "[_3_7_Sales]".
    /// Bracket trimming applies only to the returned strings, and the stored alias keeps its
    /// brackets.
    /// </summary>
    public static (string MeasureColumnName, string MeasureColumnAlias) GetMeasureColumnNameAndAlias(
        this KpiValue value, bool shouldTrimBrackets = false)
    {
        ArgumentNullException.ThrowIfNull(value);

        var columnName = value.GetAdditionalInfo("MeasureColumnName");
        if (string.IsNullOrEmpty(columnName))
        {
            throw new InvalidOperationException();
        }

        var alias = value.GetAdditionalInfo("MeasureColumnAlias");
        // Only a missing entry triggers generation; a stored empty alias is returned as is.
        if (alias == null)
        {
            var idPart = AliasPrefix + value.ValueGroup.Id + AliasPrefix + value.Id + AliasPrefix;
            // The empty check above guarantees at least one character, so inserting at index 1
            // cannot go out of range.
            alias = columnName.Insert(1, idPart);
            value.AddAdditionalInfo("MeasureColumnAlias", alias);
        }

        return shouldTrimBrackets
            ? (columnName.TrimBrackets(), alias.TrimBrackets())
            : (columnName, alias);
    }

    /// <summary>
    /// Builds on the measure alias, inserting "Case" after its first character: "[_3_7_Sales]"
    /// becomes "[Case_3_7_Sales]". The result is cached under its own key.
    /// </summary>
    public static string GetSwitchExpressionAlias(this KpiValue value, bool shouldTrimBrackets = false)
    {
        ArgumentNullException.ThrowIfNull(value);

        var alias = value.GetAdditionalInfo("SwitchExpressionAlias");
        if (alias == null)
        {
            var measureColumnAlias = value.GetMeasureColumnNameAndAlias().MeasureColumnAlias;
            alias = measureColumnAlias.Insert(1, SwitchExpressionAliasPrefix);
            value.AddAdditionalInfo("SwitchExpressionAlias", alias);
        }

        return shouldTrimBrackets ? alias.TrimBrackets() : alias;
    }

    /// <summary>
    /// Inserts "H" after the first character of the measure alias, for example "[H_3_7_Sales]", and
    /// caches it.
    /// </summary>
    public static string GetHistoricColumnAlias(this KpiValue value, bool shouldTrimBrackets = false)
    {
        ArgumentNullException.ThrowIfNull(value);

        var alias = value.GetAdditionalInfo("HistoricMeasureColumnAlias");
        if (alias == null)
        {
            var measureColumnAlias = value.GetMeasureColumnNameAndAlias().MeasureColumnAlias;
            alias = measureColumnAlias.Insert(1, HistoricColumnAliasPrefix);
            value.AddAdditionalInfo("HistoricMeasureColumnAlias", alias);
        }

        return shouldTrimBrackets ? alias.TrimBrackets() : alias;
    }

    public static (string AverageAlias, string MinimumAlias, string MaximumAlias) GetAggregationColumnsAliases(
        this KpiValue value, bool shouldTrimBrackets = false)
    {
        ArgumentNullException.ThrowIfNull(value);

        var averageColumnAlias = value.GetAdditionalInfo("AverageAggregationColumnAlias");
        var minimumColumnAlias = value.GetAdditionalInfo("MinimumAggregationColumnAlias");
        var maximumColumnAlias = value.GetAdditionalInfo("MaximumAggregationColumnAlias");

        // If any one of the three aliases is missing, all three are rebuilt from the measure alias
        // and overwritten, for example "[Avg_3_7_Sales]", "[Min_3_7_Sales]" and "[Max_3_7_Sales]".
        if (averageColumnAlias == null || minimumColumnAlias == null || maximumColumnAlias == null)
        {
            var measureColumnAlias = value.GetMeasureColumnNameAndAlias().MeasureColumnAlias;

            averageColumnAlias = measureColumnAlias.Insert(1, AverageAliasPrefix);
            value.AddAdditionalInfo("AverageAggregationColumnAlias", averageColumnAlias);
            minimumColumnAlias = measureColumnAlias.Insert(1, MinimumAliasPrefix);
            value.AddAdditionalInfo("MinimumAggregationColumnAlias", minimumColumnAlias);
            maximumColumnAlias = measureColumnAlias.Insert(1, MaximumAliasPrefix);
            value.AddAdditionalInfo("MaximumAggregationColumnAlias", maximumColumnAlias);
        }

        return shouldTrimBrackets
            ? (averageColumnAlias.TrimBrackets(), minimumColumnAlias.TrimBrackets(), maximumColumnAlias.TrimBrackets())
            : (averageColumnAlias, minimumColumnAlias, maximumColumnAlias);
    }
}

/*
 * Reads a dashboard analysis model out of a SQLite database and turns it into an AnalysisModel,
 * reporting failure as a ModelReaderResult code rather than an exception. GetModel runs a fixed
 * order of steps: table setup, version check, preprocessing, model creation from app info, loading
 * localizations, then dashboards, which in turn read their KPIs, value groups, values and
 * structures, and finally a check of KPI colour references and model validation. Localization rows
 * and name columns live in fields only for one read and are reset in the finally block, while the
 * built model stays in _model. GetPeriodAsync relies on that kept model to resolve periods later.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Pelmerel.Data.SQLitePCL;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Extensions;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Records;
using Pelmerel.Dashboard.Domain.QueryEngine.Common;
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Common;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model.Extensions;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Model
{
    public class SqliteModelReader : IModelReader, IDisposable
    {
        /// <summary>
        /// Accepted model versions form a half-open range checked by IsModelCompatible: 3.5.2
        /// passes, 4.0.0 fails.
        /// </summary>
        private readonly Version _minSupportedVersion = new(1, 0, 0);
        private readonly Version _maxSupportedVersionExclusive = new(4, 0, 0);

        /// <summary>
        /// For model versions at or above this one, ReadStructures requires every structure record
        /// to name its StructureTable and throws otherwise.
        /// </summary>
        internal static readonly Version VersionWithoutElementPreCheck = new(3, 0, 0);

        private bool _isDisposed;
        /// <summary>
        /// Starts empty and is replaced only when the localization query returns rows. GetModel's
        /// finally block clears it after each read.
        /// </summary>
        private List<AppDefLocalizationRecord> _localizations = [];
        /// <summary>
        /// Set by CreateModel and not reset in the finally block, so it outlives the read.
        /// GetPeriod looks up KPIs in it.
        /// </summary>
        private AnalysisModel? _model;
        private readonly IModelPreprocessor _preprocessor;
        private readonly ModelPartsReader _partsReader;
        /// <summary>
        /// Holds one localization column per distinct lowercase language code, with "Name" appended
        /// last. Filled by ReadLocalizations and consumed by the time structure reader and the
        /// structure table column check.
        /// </summary>
        private string[] _nameColumns = [];

        /// <summary>
        /// Owned by this reader whichever constructor supplied it, since Dispose disposes it.
        /// </summary>
        protected SQLiteConnection Connection { get; }
        protected ILogger<SqliteModelReader> Logger { get; }

        public string DatabasePath => Connection.DatabasePath;

        public SqliteModelReader(string databasePath, IModelPreprocessor preprocessor, ILogger<SqliteModelReader> logger)
        {
            ArgumentException.ThrowIfNullOrEmpty(databasePath);
            ArgumentNullException.ThrowIfNull(preprocessor);
            ArgumentNullException.ThrowIfNull(logger);

            Connection = new SQLiteConnection(databasePath, true);
            _preprocessor = preprocessor;
            Logger = logger;

            _partsReader = new ModelPartsReader(Connection, logger);
        }

        /// <summary>
        /// Lets a subclass hand in an existing connection. The reader takes ownership of it and of
        /// the preprocessor, and disposes both.
        /// </summary>
        protected SqliteModelReader(SQLiteConnection connection, IModelPreprocessor preprocessor, ILogger<SqliteModelReader> logger)
        {
            ArgumentNullException.ThrowIfNull(connection);
            ArgumentNullException.ThrowIfNull(preprocessor);
            ArgumentNullException.ThrowIfNull(logger);

            Connection = connection;
            _preprocessor = preprocessor;
            Logger = logger;

            _partsReader = new ModelPartsReader(Connection, logger);
        }

        /// <summary>
        /// Moves the synchronous SQLite work onto the thread pool. GetModel keeps its working state
        /// in instance fields, so overlapping calls on one instance would share that state.
        /// </summary>
        public async Task<(ModelReaderResult, AnalysisModel?)> GetModelAsync()
        {
            return await Task.Run(GetModel);
        }

        private (ModelReaderResult, AnalysisModel?) GetModel()
        {
            using var activity = Tracing.ActivitySource.StartActivity("SqliteModelReader.GetModel");

            try
            {
                CreateTableMapping();

                // TryReadModelVersion is evaluated first, so IsModelCompatible only ever sees a
                // parsed version. A missing row, an unparsable string or an out-of-range version
                // all end up as ModelVersionNotSupported.
                if (!TryReadModelVersion(out var version) || !IsModelCompatible(version))
                {
                    Logger.LogWarning("Model version is not compatible.");
                    return (ModelReaderResult.ModelVersionNotSupported, null);
                }

                // Runs after the version check and before any model data is read. A false result
                // stops the read with ModelNotCompatible.
                if (!_preprocessor.Execute())
                {
                    Logger.LogWarning("Model could not be preprocessed.");
                    return (ModelReaderResult.ModelNotCompatible, null);
                }

                // The order matters: CreateModel must come first because ReadDashboards returns
                // early while _model is null. ReadLocalizations must run before the dashboards
                // because GetLocalizedNames and _nameColumns are used throughout. The colour check
                // comes last because a reference may point at any KPI in any dashboard.
                CreateModel(version);
                ReadLocalizations();
                ReadDashboards();
                CheckStructureConsistencyOfDynamicColoredKpis();

                // Each validation error is logged as its own warning before the read is rejected.
                // _model still holds the invalid model, but null is returned.
                var (isModelValid, modelErrors) = ModelValidator.IsModelValid(_model);
                if (!isModelValid)
                {
                    Logger.LogWarning("Model validation failed.");
                    foreach (var error in modelErrors)
                    {
                        Logger.LogWarning("{Error}", error);
                    }

                    return (ModelReaderResult.ModelNotCompatible, null);
                }
            }
            catch (InvalidStructureElementException)
            {
                // This exception maps to its own result without logging. Any other exception,
                // including the InvalidOperationException from ReadStructures, is logged and
                // reported as ModelNotCompatible.
                return (ModelReaderResult.ModelStructureElementIsMissing, null);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Could not load model from database.");
                return (ModelReaderResult.ModelNotCompatible, null);
            }
            finally
            {
                // Runs on every path, including the early returns, so the per-read caches never
                // carry over to the next GetModel call.
                _partsReader.ClearCache();
                _localizations.Clear();
                _nameColumns = [];
            }

            // Reached only when no step returned or threw, so _model has been created and has
            // passed validation.
            return (ModelReaderResult.Ok, _model);
        }

        private void CreateTableMapping()
        {
            Connection.CreateTable<AppDefDashboardsRecord>();
            Connection.CreateTable<AppDefDashboardKpisRecord>();
            Connection.CreateTable<AppDefDashboardKpiStructuresRecord>();
            Connection.CreateTable<AppDefDashboardKpiValueGroupsRecord>();
            Connection.CreateTable<AppDefDashboardKpiValuesRecord>();
            Connection.CreateTable<PeriodViewRecord>();
            Connection.CreateTable<SystemRecord>();
            Connection.CreateTable<AppInfoRecord>();
            Connection.CreateTable<AppDefLocalizationRecord>();
        }

        private bool TryReadModelVersion([NotNullWhen(true)] out Version? version)
        {
            using var activity = Tracing.ActivitySource.StartActivity("SqliteModelReader.TryReadModelVersion");

            // Only the first T_System row is used. With no rows the version string is null,
            // TryParse returns false, and the caller reports an unsupported version.
            var versionRecord = Connection.Query<SystemRecord>("SELECT * FROM T_System").FirstOrDefault();

            return Version.TryParse(versionRecord?.Version, out version);
        }

        private bool IsModelCompatible(Version modelVersion)
        {
            return modelVersion >= _minSupportedVersion && modelVersion < _maxSupportedVersionExclusive;
        }

        [MemberNotNull(nameof(_model))]
        private void CreateModel(Version modelVersion)
        {
            // Template, default scale mode and the optional entries all come from the parts
            // reader's AppInfoReader. Blank values for the optional entries are simply not added.
            _model = new AnalysisModel(modelVersion, _partsReader.AppInfoReader.Template, _partsReader.AppInfoReader.DefaultGlobalScaleMode);
            if (!string.IsNullOrWhiteSpace(_partsReader.AppInfoReader.StructureTotalElementId))
            {
                _model.AddAdditionalInfo("StructureTotalElementId", _partsReader.AppInfoReader.StructureTotalElementId);
            }
            if (!string.IsNullOrWhiteSpace(_partsReader.AppInfoReader.DefaultLocale))
            {
                _model.AddAdditionalInfo("ModelDefaultLocale", _partsReader.AppInfoReader.DefaultLocale);
            }
        }

        private void ReadLocalizations()
        {
            using var activity = Tracing.ActivitySource.StartActivity("SqliteModelReader.ReadLocalizations");

            var localizationRecords = Connection.Query<AppDefLocalizationRecord>("SELECT * FROM T_APPDEF_Localization");
            // When the query yields nothing, _localizations keeps the empty list left by the
            // previous finally block.
            if (localizationRecords != null && localizationRecords.Count > 0)
            {
                _localizations = localizationRecords;
            }

            // Example: language codes "DE", "de" and "en" reduce to "de" and "en", each is mapped
            // through GetLocalizationColumn, and "Name" is appended. With no localizations the
            // array is just ["Name"].
            _nameColumns = _localizations.Select(l => l.LanguageCode.ToLowerInvariant()).Distinct().Select(lc => lc.GetLocalizationColumn()).Append("Name").ToArray();
        }

        private void ReadDashboards()
        {
            if (_model == null)
            {
                return;
            }

            using var activity = Tracing.ActivitySource.StartActivity("SqliteModelReader.ReadDashboards");

            // Dashboards are added in DashboardID order. When TryAddDashboard fails, that record
            // and all its KPIs are skipped.
            var dashboards = Connection.Query<AppDefDashboardsRecord>("SELECT * FROM T_APPDEF_Dashboards ORDER BY [DashboardID]");
            foreach (var dashboardRecord in dashboards)
            {
                if (_model.TryAddDashboard(dashboardRecord.DashboardId, out var dashboard) && dashboard != null)
                {
                    dashboard.Name = dashboardRecord.DashboardName ?? string.Empty;
                    dashboard.Localizations = GetLocalizedNames("Name", dashboardRecord.DashboardId);

                    dashboard.DefaultNumberPresentationMode = MapNumberPresentationMode(dashboardRecord.DefaultNumberPresentationMode);
                    // A null Visibility counts as visible. Only the value 1 keeps it visible
                    // otherwise, so 0 or 2 hide the dashboard.
                    dashboard.IsVisible = dashboardRecord.Visibility == null || dashboardRecord.Visibility == 1;

                    ReadKpis(dashboard);
                }
            }
        }

        private static NumberPresentationMode MapNumberPresentationMode(int dbValue)
        {
            // Only 0 is remapped. Any other stored value is cast directly, so 3 becomes
            // (NumberPresentationMode)3 without a range check.
            return dbValue == 0 ? NumberPresentationMode.OneKpiPerRowPluralAxis : (NumberPresentationMode)dbValue;
        }

        private void ReadKpis(Domain.QueryEngine.QueryService.Model.Dashboard dashboard)
        {
            using var activity = Tracing.ActivitySource.StartActivity("SqliteModelReader.ReadKpis");

            // KPIs are added in SortID order within the dashboard.
            var reader = Connection.Query<AppDefDashboardKpisRecord>("SELECT * FROM T_APPDEF_DashboardKpis WHERE [DashboardID]=? ORDER BY [SortID]", dashboard.Id);
            foreach (var kpiRecord in reader)
            {
                if (dashboard.TryAddKpi(kpiRecord.KpiId, out var kpi) && kpi != null)
                {
                    kpi.Name = kpiRecord.KpiName ?? string.Empty;
                    kpi.Localizations = GetLocalizedNames("Name", kpiRecord.DashboardId, kpiRecord.KpiId);

                    kpi.Factor = kpiRecord.Factor;
                    // A null or effectively zero scale factor falls back to 1. For example, 0
                    // gives 1, 1000 stays 1000 and -0.5 stays -0.5.
                    kpi.ScaleFactor = kpiRecord.ScaleFactor.HasValue && Math.Abs(kpiRecord.ScaleFactor.Value) > double.Epsilon ? kpiRecord.ScaleFactor.Value : 1;
                    // Only a positive stored value inverts the sign. Zero and negative values do
                    // not.
                    kpi.InvertSign = kpiRecord.InvertSign > 0;
                    kpi.ScaleGroupId = kpiRecord.ScaleGroupId;
                    kpi.DefaultKpiValueGroudId = kpiRecord.DefaultKpiValueGroupId;
                    if (!string.IsNullOrEmpty(kpiRecord.SourceTable))
                    {
                        kpi.AddAdditionalInfo("SourceTableName", kpiRecord.SourceTable);
                    }
                    if (!string.IsNullOrEmpty(kpiRecord.HistorySourceTable))
                    {
                        kpi.AddAdditionalInfo("HistorySourceTableName", kpiRecord.HistorySourceTable);
                    }
                    if (!string.IsNullOrEmpty(kpiRecord.TimeStructureSourceTable))
                    {
                        kpi.AddAdditionalInfo("TimeStructureSourceTableName", kpiRecord.TimeStructureSourceTable);
                    }
                    if (!string.IsNullOrEmpty(kpiRecord.TimeStructureColumn))
                    {
                        kpi.AddAdditionalInfo("TimeStructureColumnName", kpiRecord.TimeStructureColumn);
                    }

                    // Must be assigned before ReadKpiValueGroups runs, because GetPeriod resolves
                    // a group's TimeStructureId against this KPI's AvailablePeriods through
                    // _model.
                    kpi.AvailablePeriods = _partsReader.TimeStructureReader.ReadTimeStructures(kpiRecord, _nameColumns);
                    kpi.TimeStructureSemanticType = (TimeStructureSemanticType)kpiRecord.TimeStructureSemanticTypeId;

                    // Missing threshold or range values each default to 0.
                    kpi.BiColorThresholds = new BiColorThresholds(kpiRecord.BIColorThreshold ?? 0, kpiRecord.BIColorRangeLow ?? 0, kpiRecord.BIColorRangeHigh ?? 0);

                    kpi.IsVisible = kpiRecord.Visibility == null || kpiRecord.Visibility == 1;
                    // The reference is kept only when both ids are positive.
                    // CheckStructureConsistencyOfDynamicColoredKpis may clear it again later.
                    if (kpiRecord.BIColorDashboardID > 0 && kpiRecord.BIColorKpiID > 0)
                    {
                        kpi.DynamicBiColorKpi = new KpiId(kpiRecord.BIColorDashboardID, kpiRecord.BIColorKpiID);
                    }

                    ReadKpiValueGroups(kpi);
                    ReadStructures(kpi);

                    // Stored as the string "True", since bool.ToString yields that capitalisation.
                    if (kpiRecord.ReplaceNullByZero == 1)
                    {
                        kpi.AddAdditionalInfo("ReplaceNullByZero", true.ToString());
                    }
                    // The pattern fails for null, so a null, zero or negative parent id leaves
                    // ParentKpiId unchanged.
                    if (kpiRecord.ParentKpiId is > 0)
                    {
                        kpi.ParentKpiId = kpiRecord.ParentKpiId.Value;
                    }
                }
            }
        }

        private void ReadKpiValueGroups(Kpi kpi)
        {
            var groupReader = Connection.Query<AppDefDashboardKpiValueGroupsRecord>("SELECT * FROM T_APPDEF_DashboardKpiValueGroups WHERE [DashboardID]=? AND [KpiID]=? ORDER BY [SortID]", kpi.Dashboard.Id, kpi.Id);
            foreach (var groupRecord in groupReader)
            {
                if (kpi.TryAddValueGroup(groupRecord.KpiValueGroupId, out var group) && group != null)
                {
                    // Unlike dashboards, KPIs and structures, a null Visibility here hides the
                    // group, because only exactly 1 counts as visible.
                    group.IsVisible = groupRecord.Visibility == 1;
                    group.Period = GetPeriod(groupRecord);

                    ReadKpiValues(group);
                }
            }
        }

        /// <summary>
        /// Looks up a single group row by its three ids outside of GetModel. Before any read has
        /// built _model, only the CurrentValue fallback in GetPeriod can produce a result.
        /// </summary>
        public async Task<Period> GetPeriodAsync(int dashboardId, int kpiId, int groupId)
        {
            return await Task.Run(() => GetPeriod(dashboardId, kpiId, groupId));
        }

        private Period GetPeriod(int dashboardId, int kpiId, int groupId)
        {
            var groupRecord = Connection.Query<AppDefDashboardKpiValueGroupsRecord>("SELECT * FROM T_APPDEF_DashboardKpiValueGroups WHERE [DashboardID]=? AND [KpiID]=? AND [KpiValueGroupID]=?", dashboardId, kpiId, groupId).FirstOrDefault();
            return GetPeriod(groupRecord);
        }

        private Period GetPeriod(AppDefDashboardKpiValueGroupsRecord groupRecord)
        {
            // Covers both a missing group row, where FirstOrDefault returns null, and a group
            // without a PeriodView.
            if (groupRecord?.PeriodView == null)
            {
                return Period.Unknown;
            }

            var periodRecord = Connection.Query<PeriodViewRecord>("SELECT * FROM T_D_PeriodView WHERE [PeriodView]=?", groupRecord.PeriodView).FirstOrDefault();
            if (periodRecord == null)
            {
                return Period.Unknown;
            }

            // Resolution order: a TimeStructureId that matches one of the KPI's available periods
            // wins. Otherwise a non-null CurrentValue builds a new Period, and failing both the
            // result is Period.Unknown. For example, a TimeStructureId with no matching period but
            // a CurrentValue falls through to the CurrentValue branch.
            if (periodRecord.TimeStructureId != null)
            {
                var kpi = _model?.GetDashboard(groupRecord.DashboardId)?.GetKpi(groupRecord.KpiId);
                var period = kpi?.AvailablePeriods.FirstOrDefault(p => p.Id == periodRecord.TimeStructureId);
                if (period != null)
                {
                    return period;
                }
            }

            return periodRecord.CurrentValue != null ? new Period(periodRecord.CurrentValue) : Period.Unknown;
        }

        private void ReadStructures(Kpi kpi)
        {
            var reader = Connection.Query<AppDefDashboardKpiStructuresRecord>("SELECT * FROM T_APPDEF_DashboardKpiStructures WHERE [DashboardID]=? AND [KpiID]=? ORDER BY [SortID]", kpi.Dashboard.Id, kpi.Id);
            foreach (var structureRecord in reader)
            {
                // Both checks run before TryAddStructure, so a bad record fails the whole read
                // even if it would not have been added. GetModel turns the exception into
                // ModelNotCompatible.
                if (structureRecord.Column == null)
                {
                    throw new InvalidOperationException("Missing structure column");
                }
                if (_model!.Version >= VersionWithoutElementPreCheck && structureRecord.StructureTable == null)
                {
                    throw new InvalidOperationException($"Missing structure table for structure id: {structureRecord.StructureId}, KPIId: {structureRecord.KpiId}, DashboardId: {structureRecord.DashboardId}");
                }

                if (kpi.TryAddStructure(structureRecord.StructureId, out var structure) && structure != null)
                {
                    structure.Name = structureRecord.StructureName ?? string.Empty;
                    structure.Localizations = GetLocalizedNames("Name", structureRecord.DashboardId, structureRecord.KpiId, structureId: structureRecord.StructureId);

                    structure.IsVisible = structureRecord.Visibility == null || structureRecord.Visibility == 1;

                    structure.AddAdditionalInfo("StructureColumnName", structureRecord.Column);
                    structure.AddAdditionalInfo("StructureHasTotalElement", structureRecord.StructureHasTotalElement.ToString());
                    if (structureRecord.StructureTable != null)
                    {
                        structure.AddAdditionalInfo("StructureTableName", structureRecord.StructureTable);

                        // The structure table's column names are compared case-insensitively
                        // against _nameColumns. Every name column that exists, "Name" included, is
                        // flagged with "True" under its own name.
                        var columns = Connection.GetTableInfo(structureRecord.StructureTable.TrimBrackets()).Select(i => i.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
                        foreach (var localizationColumn in _nameColumns)
                        {
                            if (columns.Contains(localizationColumn))
                            {
                                structure.AddAdditionalInfo(localizationColumn, true.ToString());
                            }
                        }
                    }

                    // Only the values 1 and 2 are mapped to a CaseStructureType name. A null, 0 or
                    // any other value adds nothing.
                    if (structureRecord.IsCaseStructure is >= 1 and <= 2)
                    {
                        structure.AddAdditionalInfo("StructureCaseStructureType", ((CaseStructureType)structureRecord.IsCaseStructure).ToString());
                    }

                    if (structureRecord.StructureDrill == 1)
                    {
                        structure.AddAdditionalInfo("ShowAllStructureElements", true.ToString());
                    }

                    // Receives the structure only after its name, localizations and additional
                    // info have been filled in, together with the model being built.
                    _partsReader.StructureElementReader.CheckStructureElements(structure, _model);
                }
            }
        }

        private void ReadKpiValues(KpiValueGroup group)
        {
            // Values are ordered by KpiValueID, not by a sort column.
            var reader = Connection.Query<AppDefDashboardKpiValuesRecord>("SELECT * FROM T_APPDEF_DashboardKpiValues WHERE [DashboardID]=? AND [KpiID]=? AND [KpiValueGroupID]=? ORDER BY [KpiValueID]", group.Kpi.Dashboard.Id, group.Kpi.Id, group.Id);
            foreach (var valueRecord in reader)
            {
                if (group.TryAddValue(valueRecord.KpiValueId, out var value) && value != null)
                {
                    value.Name = valueRecord.Name ?? string.Empty;
                    value.Localizations = GetLocalizedNames("Name", valueRecord.DashboardId, valueRecord.KpiId, valueRecord.KpiValueGroupId, valueRecord.KpiValueId);

                    // A null Format stays null. Otherwise it is trimmed before
                    // UnescapeUnicodePoints is applied.
                    value.Format = valueRecord.Format?.Trim().UnescapeUnicodePoints();
                    // Any non-zero flag counts as true, here and for IsStatusKpi below.
                    value.HasHistoryData = valueRecord.HistoryData != 0;
                    value.HistoryDataLength = valueRecord.HistoryDataLength;
                    if (!string.IsNullOrWhiteSpace(valueRecord.Column))
                    {
                        value.AddAdditionalInfo("MeasureColumnName", valueRecord.Column);
                    }
                    if (!string.IsNullOrWhiteSpace(valueRecord.Expression))
                    {
                        value.AddAdditionalInfo("Expression", valueRecord.Expression);
                    }
                    value.IsStatus = valueRecord.IsStatusKpi != 0;
                    // The status structure table is recorded only for values flagged as status
                    // values.
                    if (value.IsStatus && !string.IsNullOrWhiteSpace(valueRecord.StatusStructureTable))
                    {
                        value.AddAdditionalInfo("StatusStructureTableName", valueRecord.StatusStructureTable);
                    }
                    if (!string.IsNullOrWhiteSpace(valueRecord.CaseStructureExpression))
                    {
                        value.AddAdditionalInfo("CaseStructureExpression", valueRecord.CaseStructureExpression);
                    }
                    // The pattern also rejects null. Values 0 to 6 are stored as invariant-culture
                    // text, so 4 becomes "4", while 7 or -1 are dropped.
                    if (valueRecord.AggregationType is >= 0 and <= 6)
                    {
                        value.AddAdditionalInfo("AggregationType", valueRecord.AggregationType.Value.ToString(CultureInfo.InvariantCulture));
                    }
                    if (!string.IsNullOrWhiteSpace(valueRecord.KpiSwitchExpression))
                    {
                        value.AddAdditionalInfo("KpiSwitchExpression", valueRecord.KpiSwitchExpression);
                    }
                }
            }
        }

        /// <summary>
        /// Every id is matched exactly, null included, so each level only picks up its own rows. A
        /// dashboard name matches only rows whose KPI, group, value and structure ids are all null,
        /// and a structure passes null for group and value. Language codes come out lowercased.
        /// </summary>
        private List<LocalizationEntry> GetLocalizedNames(string type, int dashboardId, int? kpiId = null, int? kpiValueGroupId = null, int? kpiValueId = null, int? structureId = null)
        {
            var entries = _localizations.Where(lr => lr.Type.Equals(type, StringComparison.OrdinalIgnoreCase) && lr.DashboardId == dashboardId && lr.KpiId == kpiId && lr.KpiValueGroupId == kpiValueGroupId && lr.KpiValueId == kpiValueId && lr.StructureId == structureId)
                                        .Select(lr => new LocalizationEntry()
                                        {
                                            Type = MapLocalizationType(type),
                                            LanguageCode = lr.LanguageCode.ToLowerInvariant(),
                                            Value = lr.Text
                                        }).ToList();
            return entries;
        }

        /// <summary>
        /// Only "Name" is supported and any other type throws. It is called once per matched row,
        /// so a lookup with no matches never reaches it.
        /// </summary>
        private static LocalizationType MapLocalizationType(string type)
        {
            return type switch
            {
                "Name" => LocalizationType.Name,
                _ => throw new ArgumentException("", nameof(type))
            };
        }

        private void CheckStructureConsistencyOfDynamicColoredKpis()
        {
            // Requires CreateModel to have run first.
            if (_model == null)
            {
                throw new InvalidOperationException();
            }

            using var activity = Tracing.ActivitySource.StartActivity("SqliteModelReader.CheckStructureConsistencyOfDynamicColoredKpis");

            // Each KPI with a colour reference is checked. A target that cannot be found has its
            // reference cleared. Otherwise the structure sets are compared in both directions
            // using the name-and-id comparer, and any difference clears the reference. Structures
            // the target lacks are reported before structures it has in excess.
            foreach (var kpi in _model.Dashboards.SelectMany(d => d.Kpis).Where(k => k.DynamicBiColorKpi != null))
            {
                var coloredKpi = _model.FindKpi(kpi.DynamicBiColorKpi!);
                if (coloredKpi == null)
                {
                    Logger.LogWarning("Referenced color KPI with DashboardId {ColorKpiDashboardId} and KpiId {ColorKpiId} not found", kpi.DynamicBiColorKpi!.DashboardId, kpi.DynamicBiColorKpi.Id);
                    kpi.DynamicBiColorKpi = null;
                    continue;
                }

                // Contains this KPI's structures that the colour KPI does not have, which the
                // warning reports as missing from the colour KPI.
                var missingStructures = kpi.Structures.Except(coloredKpi.Structures, NameAndIdStructureEqualityComparer.Instance).ToArray();
                var additionalStructures = coloredKpi.Structures.Except(kpi.Structures, NameAndIdStructureEqualityComparer.Instance).ToArray();
                if (missingStructures.Length != 0)
                {
                    kpi.DynamicBiColorKpi = null;
                    Logger.LogWarning("Color KPI ({ColorKpiDashboardId}, {ColorKpiId}) is missing structures: {MissingStructures}", coloredKpi.Dashboard.Id, coloredKpi.Id, string.Join(",", missingStructures.Select(s => s.Name)));
                }
                else if (additionalStructures.Length != 0)
                {
                    kpi.DynamicBiColorKpi = null;
                    Logger.LogWarning("Color KPI ({ColorKpiDashboardId}, {ColorKpiId}) has too many structures: {AdditionalStructures}", coloredKpi.Dashboard.Id, coloredKpi.Id, string.Join(",", additionalStructures.Select(s => s.Name)));
                }
            }
        }

        public void Dispose()
        {
            // Disposes the owned connection and preprocessor. The finalizer is suppressed because
            // no unmanaged state is held directly.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless. Owned resources are released only on the
            // first call, and only when called with disposing set to true.
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                Connection.Dispose();
                _preprocessor.Dispose();
            }

            _isDisposed = true;
        }
    }
}

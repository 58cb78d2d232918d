/*
 * Manages the applications of each configured server and the ones kept only on the device. It
 * lists applications by merging the server's list with the repository rows, finds which ones need
 * an update, downloads offline data files and records them, imports a queued local file (unpacking
 * a password-protected archive first), and creates applications from bundled templates. Each
 * server call uses a service that GetService builds fresh, and the `using` declarations dispose it
 * when the calling method ends. The instance holds state between calls: the one queued import
 * path, the template IDs made at construction, and two temporary folders that
 * ClearLocalApplicationImportQueue empties. An import needs QueueLocalApplicationForImport before
 * ImportLocalApplicationAsync, and only a successful import clears the queue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Mappings;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement
{
    public class ApplicationManagementService : IApplicationManagementService
    {
        /// <summary>
        /// The archive extension is compared ignoring case in ImportLocalApplicationAsync, so
        /// ".dbc" also counts as an archive.
        /// </summary>
        private const string DbcFileExtension = ".DBC";
        private const string DbFileExtension = ".DB";
        private const string TemplatesFolderName = "Templates";
        private readonly ILogger _logger;
        private readonly IApplicationManagementRepository _repository;
        private readonly IServerSettingsRepository _serverSettingsRepository;
        private readonly IDeltaAppServiceFactory _deltaAppServiceFactory;
        private readonly IFileStore _fileStore;
        private readonly TimeProvider _timeProvider;
        /// <summary>
        /// Holds at most one path; a second QueueLocalApplicationForImport call replaces the first,
        /// and ClearLocalApplicationImportQueue sets it back to null.
        /// </summary>
        private string? _localApplicationFileToImport;
        /// <summary>
        /// A whitespace-only path counts as nothing queued, the same as null.
        /// </summary>
        public bool HasLocalApplicationToImport => !string.IsNullOrWhiteSpace(_localApplicationFileToImport);
        private readonly string _inboxFolder;
        private readonly string _unzipFolder;
        /// <summary>
        /// Only resources whose file name, extension included, matches one of these exactly become
        /// templates; InitializeTemplates compares case-sensitively.
        /// </summary>
        private readonly string[] _supportedTemplates = new[] { "My KPI Dashboard.DB", "Profit and Loss.DB" };
        /// <summary>
        /// Keys are new Guids made when the service is constructed, so a template ID is only valid
        /// for this instance and differs in every other one.
        /// </summary>
        private readonly Dictionary<Guid, string> _templateFilesById = new();



        public ApplicationManagementService(IApplicationManagementRepository repository, IServerSettingsRepository serverSettingsRepository, IDeltaAppServiceFactory deltaAppServiceFactory, IFileStore fileStore, TimeProvider timeProvider, Microsoft.Extensions.Logging.ILogger<ApplicationManagementService> logger)
        {
            _repository = Guard.Against.Null(repository, nameof(repository));
            _serverSettingsRepository = Guard.Against.Null(serverSettingsRepository, nameof(serverSettingsRepository));
            _deltaAppServiceFactory = Guard.Against.Null(deltaAppServiceFactory, nameof(deltaAppServiceFactory));
            _fileStore = Guard.Against.Null(fileStore, nameof(fileStore));
            _timeProvider = Guard.Against.Null(timeProvider, nameof(timeProvider));
            _logger = Guard.Against.Null(logger, nameof(logger));
            // Both temporary folders are resolved once. The archive is extracted into the unzip
            // folder, and ClearLocalApplicationImportQueue cleans both folders.
            _inboxFolder = fileStore.GetFullPath(FolderType.TemporaryFiles, "Inbox");
            _unzipFolder = fileStore.GetFullPath(FolderType.TemporaryFiles, "Unzip");
            // Runs last because it reads _fileStore, which must already be assigned.
            InitializeTemplates();
        }


        private void InitializeTemplates()
        {
            // For example, a resource ending in "Profit and Loss.DB" is kept and given a fresh
            // Guid, while "profit and loss.DB" is dropped because the match is case-sensitive.
            // ToArray finishes the filter before Apply adds each kept path.
            _fileStore.GetFilesFromResources(DbFileExtension, TemplatesFolderName).Where(t => _supportedTemplates.Contains(Path.GetFileName(t), StringComparer.InvariantCulture)).ToArray().Apply(tf => _templateFilesById.Add(Guid.NewGuid(), tf));
        }

        /// <summary>
        /// The caller owns the returned service and must dispose it. The handler writes refreshed
        /// tokens back through the settings repository, so a token renewed during a call is
        /// persisted for later calls.
        /// </summary>
        private IDeltaAppService GetService(Model.ServerSetting setting)
        {
            var service = _deltaAppServiceFactory.Create(setting);
            service.TokensChanged += (_, _) =>
            {
                if (setting.Id != Guid.Empty) // Do not save data of new server setting
                    _serverSettingsRepository.SaveOidcData(setting);
            };
            return service;
        }

        /// <summary>
        /// Reads only the repository and makes no server call. ToArray maps the rows at once, so
        /// the OfflineFile paths are computed at call time.
        /// </summary>
        public IEnumerable<Dtos.Application> GetLocalApplicationsOfServer(Guid serverId) => MapApplicationToApplicationDto(_repository.GetApplicationsOfServer(serverId)).ToArray();

        /// <summary>
        /// Throws ArgumentException for an unknown server. The merged list is returned only for Ok;
        /// each listed failure returns its mapped result with an empty list, and an unlisted value
        /// throws. The local rows are read even when the server call failed.
        /// </summary>
        public async Task<(Dtos.RequestResult, IEnumerable<Dtos.Application> apps)> GetApplicationsOfServerAsync(Guid serverId)
        {
            var setting = _serverSettingsRepository.GetServerSetting(serverId);
            if (setting == null)
                throw new ArgumentException($"Server setting with ID={serverId} does not exist.");

            using var service = GetService(setting);

            var (serviceResult, serviceApplications) = await service.GetApplicationsAsync();
            var localApplications = _repository.GetApplicationsOfServer(serverId);
            // The switch is on the mapped Dtos value, so every service result must map to one of
            // the arms below or the default arm throws.
            var returnResult = RequestResultMapping.MapServiceRequestResult(serviceResult);
            var result = returnResult switch
            {
                Dtos.RequestResult.Ok => CombineApplicationLists(serviceApplications, localApplications),
                Dtos.RequestResult.NoNetwork => Enumerable.Empty<Dtos.Application>(),
                Dtos.RequestResult.ServiceRequestFailed => Enumerable.Empty<Dtos.Application>(),
                Dtos.RequestResult.Unauthenticated => Enumerable.Empty<Dtos.Application>(),
                Dtos.RequestResult.ApiVersionIncompatible => Enumerable.Empty<Dtos.Application>(),
                Dtos.RequestResult.TenantNotFound => Enumerable.Empty<Dtos.Application>(),
                Dtos.RequestResult.SystemNotFound => Enumerable.Empty<Dtos.Application>(),
                Dtos.RequestResult.LoginExpired => Enumerable.Empty<Dtos.Application>(),
                Dtos.RequestResult.Canceled => Enumerable.Empty<Dtos.Application>(),
                _ => throw new InvalidEnumArgumentException(nameof(returnResult))
            };

            return (returnResult, result);
        }

        /// <summary>
        /// Matches entries by ApplicationId, which for server entries is their
        /// PublishedApplicationId. Example: server {A,B} and local {B,C} give [B,C,A]; C is marked
        /// obsolete, and B takes the server's name, update time and order only if its
        /// IsOfflineAvailable is true.
        /// </summary>
        private IEnumerable<Dtos.Application> CombineApplicationLists(IEnumerable<ApplicationDto> serverApplications, IEnumerable<Model.Application> localApplications)
        {
            var serverApps = MapServiceApplicationToApplicationDto(serverApplications).ToArray();
            var localApps = MapApplicationToApplicationDto(localApplications).ToArray();

            // Set all local applications to obsolete which are not on the server anymore.
            localApps.Where(la => serverApps.All(sa => sa.ApplicationId != la.ApplicationId))
                .Apply(la => la.IsObsolete = true);

            var resultApps = new List<Dtos.Application>(localApps);
            // Entries only on the server go after all local ones, so local order comes first in
            // the result.
            resultApps.AddRange(serverApps.Where(sa => localApps.All(la => la.ApplicationId != sa.ApplicationId)));

            // Update local applications, if they are available on the server
            foreach (var app in resultApps)
            {
                // If the server lists an ID twice, the first entry supplies the values.
                var serverApp = serverApps.FirstOrDefault(sa => sa.ApplicationId == app.ApplicationId);
                if (serverApp != null && app.IsOfflineAvailable)
                {
                    app.Name = serverApp.Name;
                    app.LastUpdateUtc = serverApp.LastUpdateUtc;
                    app.DisplayOrder = serverApp.DisplayOrder;
                }
            }

            return resultApps;
        }

        /// <summary>
        /// Returns the published IDs of server applications that are missing locally or are newer
        /// than the local copy. Every known failure gives an empty list instead of an error, and an
        /// unknown value throws. Unlike GetApplicationsOfServerAsync, it switches on the raw
        /// service result.
        /// </summary>
        public async Task<IEnumerable<Guid>> GetUpdatableApplicationsOfServerAsync(Guid serverId)
        {
            var setting = _serverSettingsRepository.GetServerSetting(serverId);
            if (setting == null)
                throw new ArgumentException($"Server setting with ID={serverId} does not exist.");

            using var service = GetService(setting);

            var (result, serverApplications) = await service.GetApplicationsAsync();
            
            var localApplications = _repository.GetApplicationsOfServer(serverId);

            switch (result)
            {
                case Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService.RequestResult.Ok:
                    return GetUpdatableApplications(localApplications.ToArray(), serverApplications);
                case Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService.RequestResult.NoNetwork:
                case Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService.RequestResult.ServiceRequestFailed:
                case Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService.RequestResult.Unauthenticated:
                case Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService.RequestResult.ApiVersionIncompatible:
                case Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService.RequestResult.TenantNotFound:
                case Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService.RequestResult.SystemNotFound:
                case Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService.RequestResult.LoginExpired:
                case Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService.RequestResult.Canceled:
                    return Enumerable.Empty<Guid>();
                default:
                    throw new InvalidEnumArgumentException(nameof(result));
            }
        }

        /// <summary>
        /// Example: local X updated 10:00; server X at 11:00 plus server Y gives [X,Y]; server X at
        /// 10:00 gives only [Y], since the time must be strictly newer. Local applications absent
        /// from the server never appear.
        /// </summary>
        private static IEnumerable<Guid> GetUpdatableApplications(Model.Application[] localApplications, IEnumerable<ApplicationDto> serverApplications) => 
            serverApplications.Where(sa => 
                            localApplications.All(la => la.ApplicationId!=sa.PublishedApplicationId) || // The local application could not be found OR
                            localApplications.Any(la => la.ApplicationId==sa.PublishedApplicationId && sa.LastUpdateTimestamp > la.LastUpdateUtc) // local application is outdated since the update time is newer.
                            ).Select(sa => sa.PublishedApplicationId).ToArray();

        /// <summary>
        /// Server entries carry no LastAccessUtc or OfflineFile, so those stay at their defaults.
        /// </summary>
        private static IEnumerable<Dtos.Application> MapServiceApplicationToApplicationDto(IEnumerable<ApplicationDto> apps)
        {
            return apps.Select(a => new Dtos.Application()
            {
                ApplicationId = a.PublishedApplicationId,
                Name = a.Name,
                LastUpdateUtc = a.LastUpdateTimestamp,
                DisplayOrder = a.DisplayOrder
            });
        }

        /// <summary>
        /// OfflineFile is derived from the row's Id, not its ApplicationId. The Select is lazy, so
        /// callers that don't materialize it re-map the rows on each enumeration.
        /// </summary>
        private IEnumerable<Dtos.Application> MapApplicationToApplicationDto(IEnumerable<Model.Application> apps)
        {
            return apps.Select(a => new Dtos.Application()
            {
                ApplicationId = a.ApplicationId,
                Name = a.Name,
                LastUpdateUtc = a.LastUpdateUtc,
                LastAccessUtc = a.LastAccessUtc,
                OfflineFile = _fileStore.GetOfflineFilePath(a.Id),
                DisplayOrder = a.DisplayOrder
            });
        }

        private static IEnumerable<Dtos.UrlApplication> MapServiceUrlApplicationToUrlApplication(IEnumerable<UrlApplicationDto> apps) => 
            apps.Select(a => new Dtos.UrlApplication() {Id = a.PublishedApplicationId, Name = a.Name, Url = a.Url, DisplayOrder = a.DisplayOrder});

        /// <summary>
        /// Throws for an unknown server. A missing local row counts as MinValue, so any server copy
        /// looks newer. A missing server entry counts as MaxValue, which forces a download attempt
        /// that then fails. Example: local 10:00 and server 10:00 return the local file without a
        /// new time; server 11:00 downloads it and reports 11:00.
        /// </summary>
        public async Task<OfflineApplicationResult> GetOfflineApplicationAsync(Guid serverId, Guid appId)
        {
            var setting = _serverSettingsRepository.GetServerSetting(serverId);
            if (setting == null)
                throw new ArgumentException($"Server setting with ID={serverId} does not exist."); 
            
            using var service = GetService(setting);

            var localApp = _repository.GetApplicationOfServer(serverId, appId);
            var lastUpdateLocalApp = localApp?.LastUpdateUtc ?? DateTime.MinValue;

            var (result, serverApplications) = await service.GetApplicationsAsync();

            // Any server failure returns the existing local path, or whatever GetOfflineFilePath
            // gives for a null Id, so BuildOfflineApplicationResult can still pass back a cached
            // file.
            if (result != Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService.RequestResult.Ok)
                return BuildOfflineApplicationResult(result, _fileStore.GetOfflineFilePath(localApp?.Id), default);
            
            var serverApp = serverApplications.SingleOrDefault(a => a.PublishedApplicationId == appId);
            var lastUpdateServerApp = serverApp?.LastUpdateTimestamp ?? DateTime.MaxValue;
            if (lastUpdateServerApp <= lastUpdateLocalApp && localApp != null)
                return BuildOfflineApplicationResult(result, _fileStore.GetOfflineFilePath(localApp.Id), default);

            var (resultOfflineService, path) = await GetOfflineApplicationFromServerAsync(serverId, appId, service);
            // A failed download falls back to the local path, and the new update time is set only
            // when a file was actually stored.
            return BuildOfflineApplicationResult(resultOfflineService, path ?? _fileStore.GetOfflineFilePath(localApp?.Id), path!=null?serverApp?.LastUpdateTimestamp:null );
        }

        /// <summary>
        /// Makes no server call and always reports Ok. The path comes from the repository row, and
        /// a null Id is passed when no row exists.
        /// </summary>
        public OfflineApplicationResult GetLocalOfflineApplication(Guid serverId, Guid appId)
        {
            var localApp = _repository.GetApplicationOfServer(serverId, appId);
            return BuildOfflineApplicationResult(DeltaAppService.RequestResult.Ok, _fileStore.GetOfflineFilePath(localApp?.Id), default);
        }

        /// <summary>
        /// Downloads to a temporary file, then fetches the application list again for the current
        /// metadata, moves the file to the row's path and only then saves the row. Each failure
        /// after the download deletes the temporary file and returns a null path.
        /// </summary>
        private async Task<(DeltaAppService.RequestResult, string?)> GetOfflineApplicationFromServerAsync(Guid serverId, Guid appId,  IDeltaAppService service)
        {
            var (result, tempFile) = await service.GetOfflineDataAsync(appId);
            
            if (result != Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService.RequestResult.Ok)
                return (result, null);

            var (resultApplications, serverApplications) = await service.GetApplicationsAsync();
            if (resultApplications != Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService.RequestResult.Ok)
            {
                _fileStore.TryDeleteFile(tempFile);
                return (resultApplications, null);
            }

            var serverApp = serverApplications?.SingleOrDefault(ai => ai.PublishedApplicationId == appId);
            if (serverApp == null)
            {
                _fileStore.TryDeleteFile(tempFile);
                return (DeltaAppService.RequestResult.ServiceRequestFailed, null); // Application found in cache but not on server. Should not occur
            }

            // Reusing an existing row keeps its Id, so the destination path is unchanged and the
            // overwriting move replaces the old file. A new row gets a fresh Id.
            var localApp = _repository.GetApplicationOfServer(serverId, appId) ?? new Model.Application() { Id = Guid.NewGuid() };

            localApp.ApplicationId = appId;
            localApp.Name = serverApp.Name;
            localApp.LastUpdateUtc = serverApp.LastUpdateTimestamp;
            localApp.DisplayOrder = serverApp.DisplayOrder;
            localApp.ServerSettingId = serverId;

            var destFile = _fileStore.GetOfflineFilePath(localApp.Id);

            // The file is moved, with overwrite, before the row is saved. The row is only saved
            // when the move succeeds.
            if (!_fileStore.TryMoveFile(tempFile, destFile, true))
            {
                _logger.LogError("Cannot move downloaded offline file to destination on disk.");
                _fileStore.TryDeleteFile(tempFile);
                return (DeltaAppService.RequestResult.ServiceRequestFailed, null);
            }

            _repository.CreateOrUpdate(localApp);

            return (DeltaAppService.RequestResult.Ok, destFile);
        }

        /// <summary>
        /// Network and service failures, Ok, API incompatibility and cancellation keep the given
        /// path, so a cached file can still be opened. Login and tenant or system failures return a
        /// null path. Any other value throws.
        /// </summary>
        private OfflineApplicationResult BuildOfflineApplicationResult(DeltaAppService.RequestResult result,
            string? path, DateTime? newLastUpdateUtc)
        {
            return result switch
            {
                DeltaAppService.RequestResult.NoNetwork or DeltaAppService.RequestResult.ServiceRequestFailed or DeltaAppService.RequestResult.Ok or DeltaAppService.RequestResult.ApiVersionIncompatible or DeltaAppService.RequestResult.Canceled=> new(RequestResultMapping.MapServiceRequestResult(result), path, newLastUpdateUtc),
                DeltaAppService.RequestResult.Unauthenticated or DeltaAppService.RequestResult.TenantNotFound or DeltaAppService.RequestResult.SystemNotFound or DeltaAppService.RequestResult.LoginExpired=> new(RequestResultMapping.MapServiceRequestResult(result), null, newLastUpdateUtc),
                _ => throw new InvalidEnumArgumentException(nameof(result)),
            };
        }

        /// <summary>
        /// Returns quietly when no row exists. It removes the row first, then tries to delete the
        /// file at the row's Id path, and the outcome of the file deletion does not change
        /// anything.
        /// </summary>
        public void DeleteApplicationOfflineData(Guid serverId, Guid applicationId)
        {
            var app = _repository.GetApplicationOfServer(serverId, applicationId);
            if (app == null)
                return;
            _repository.DeleteApplication(app);
            _fileStore.TryDeleteFile(_fileStore.GetOfflineFilePath(app.Id));
        }
        
        /// <summary>
        /// Throws for an unknown server. The list is mapped only for Ok; every other result is
        /// mapped and paired with an empty list.
        /// </summary>
        public async Task<(Dtos.RequestResult, IEnumerable<Dtos.UrlApplication>)> GetUrlApplicationsAsync(Guid serverId)
        {
            var setting = _serverSettingsRepository.GetServerSetting(serverId);
            if (setting == null)
                throw new ArgumentException($"Server setting with ID={serverId} does not exist.");

            using var service = GetService(setting);

            var (result, urlApplications) = await service.GetUrlApplicationsAsync();

            return result == DeltaAppService.RequestResult.Ok ?
                (RequestResultMapping.MapServiceRequestResult(result), MapServiceUrlApplicationToUrlApplication(urlApplications)) :
                (RequestResultMapping.MapServiceRequestResult(result), Enumerable.Empty<Dtos.UrlApplication>());
        }

        /// <summary>
        /// Not materialized, so each enumeration maps the rows again and recomputes the file paths.
        /// </summary>
        public IEnumerable<Dtos.Application> GetLocalApplications()
        {
            var apps = _repository.GetLocalApplications();
            return MapApplicationToApplicationDto(apps);
        }

        public Dtos.Application? GetLocalApplication(Guid applicationId)
        {
            var app = _repository.GetLocalApplication(applicationId);
            // Wraps the single row in an array so the shared mapping, including the file path, is
            // reused.
            return app==null ? null : MapApplicationToApplicationDto(new[] { app }).Single();
        }

        public bool HasLocalApplicationWithName(string name)
        {
            // Only null is rejected; empty or blank names go to the repository unchanged.
            if (name == null) 
                throw new ArgumentNullException(nameof(name));
            return _repository.HasLocalApplicationWithName(name);
        }

        /// <summary>
        /// Looks the row up by ApplicationId. A new row takes the supplied Id when one is given and
        /// otherwise keeps the model's default. Name and both timestamps are overwritten even on
        /// existing rows; ServerSettingId and DisplayOrder are left as they were.
        /// </summary>
        public void CreateOrUpdateLocalApplication(LocalApplicationUpdate application)
        {
            var existingApp = _repository.GetLocalApplication(application.ApplicationId);
            if (existingApp == null)
            {
                // new App
                existingApp = new();
                if (application.Id != null)
                    existingApp.Id = application.Id.Value;
            }
            existingApp.ApplicationId = application.ApplicationId;
            existingApp.Name = application.Name;
            existingApp.LastUpdateUtc = application.LastUpdateUtc;
            existingApp.LastAccessUtc = application.LastAccessUtc;
            _repository.CreateOrUpdate(existingApp);
        }

        /// <summary>
        /// A missing file counts as already deleted, so the row is removed then too.
        /// </summary>
        public void DeleteLocalApplication(Guid applicationId)
        {
            var app = _repository.GetLocalApplication(applicationId);
            if(app == null)
                return;
            // If file cannot be delete, then do not delete model metadata!
            if (_fileStore.ExistsFile(_fileStore.GetOfflineFilePath(app.Id)) && 
                !_fileStore.TryDeleteFile(_fileStore.GetOfflineFilePath(app.Id)))
            {
                _logger.LogWarning("Cannot delete offline file of local application ID={ApplicationId}. Therefore application cannot be deleted.", applicationId);
                return;
            }
            _repository.DeleteLocalApplication(applicationId);
        }

        public void QueueLocalApplicationForImport(string file)
        {
            // Blank input is ignored and does not replace or clear a path that is already queued.
            if (string.IsNullOrWhiteSpace(file))
                return;
            _localApplicationFileToImport = file;
        }

        /// <summary>
        /// Returns NothingToImport when nothing is queued. A .DBC file is first extracted with the
        /// password, and an invalid or empty password gives InvalidPassword. The file is then
        /// copied to the path of a fresh Id and stored with the current UTC time. Failures return
        /// early and keep the file queued, so a retry, for instance with another password, can use
        /// it.
        /// </summary>
        public async Task<(ImportResult result, Guid? appId)> ImportLocalApplicationAsync(string? password)
        {
            if (!HasLocalApplicationToImport)
                return (ImportResult.NothingToImport, default);

            var file = _localApplicationFileToImport!;

            // Archived dwh file has to be extracted first
            if (string.Equals(Path.GetExtension(file), DbcFileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                var (unzipResult, tempFile) = await ExtractApplicationFromArchiveAsync(file, password);
                if (unzipResult == UnzipResult.InvalidPassword || unzipResult == UnzipResult.PasswordIsEmpty)
                    return (ImportResult.InvalidPassword, default);
                if (unzipResult == UnzipResult.InvalidFile)
                    return (ImportResult.InvalidFile, default);
                file = tempFile!;
            }

            //Create entry in repository
            var id = Guid.NewGuid();
            var applicationId = Guid.NewGuid();
            // For an archive the name comes from the extracted .DB file, not from the archive. It
            // is made unique against all local names.
            var name = GetUniqueName(Path.GetFileNameWithoutExtension(file), 
                _repository.GetLocalApplications().Select(a => a.Name).ToArray());
            var destFile = _fileStore.GetOfflineFilePath(id);
            // Overwrite is off; the target path belongs to a fresh Guid.
            if(!_fileStore.TryCopy(file, destFile, false))
            {
                _logger.LogError("Cannot copy imported offline file to destination on disk.");
                return (ImportResult.InvalidFile, default);
            }
            var app = new Model.Application() { Id = id, ApplicationId = applicationId, Name = name, LastUpdateUtc = _timeProvider.GetUtcNow().UtcDateTime };
            _repository.CreateOrUpdate(app);

            ClearLocalApplicationImportQueue();
            return (ImportResult.Ok, applicationId);
        }

        /// <summary>
        /// ExtractZip returns its result directly, so it runs on the thread pool to keep the caller
        /// free. The first .DB file listed in the unzip folder is taken, and a valid archive
        /// without one is reported as InvalidFile.
        /// </summary>
        private async Task<(UnzipResult, string?)> ExtractApplicationFromArchiveAsync(string file, string? password)
        {
            var unzipResult = await Task.Run(() => _fileStore.ExtractZip(file, password, _unzipFolder));
            if (unzipResult != UnzipResult.Ok)
            {
                _logger.LogWarning("Could not extract application file from archive ({Result})", unzipResult);
                return (unzipResult, null);
            }

            var resultFile = _fileStore.GetFiles(_unzipFolder, DbFileExtension).FirstOrDefault();
            if (resultFile == null)
            {
                _logger.LogWarning("No application file found in archive {Filename}", Path.GetFileName(file));
                return (UnzipResult.InvalidFile, null);
            }
            return (UnzipResult.Ok, resultFile);
        }


        /// <summary>
        /// The suffix is always added to the requested name, not to the last candidate. Example:
        /// "Sales" with existing "sales" and "Sales-1" tries "Sales", then "Sales-1", and returns
        /// "Sales-2", since the comparison ignores case.
        /// </summary>
        private string GetUniqueName(string requestedName, string[] existingNames)
        {
            int tries = 1;
            var uniqueName=requestedName;
            while (existingNames.Any(en => string.Equals(en, uniqueName, StringComparison.InvariantCultureIgnoreCase)))
            {
                uniqueName = $"{requestedName}-{tries++}";
            }

            return uniqueName;
        }


        /// <summary>
        /// Also empties the inbox and unzip folders, which removes extracted archive contents. The
        /// results of the two clean calls are ignored.
        /// </summary>
        public void ClearLocalApplicationImportQueue()
        {
            _localApplicationFileToImport = null;
            _fileStore.TryCleanDirectory(_inboxFolder);
            _fileStore.TryCleanDirectory(_unzipFolder);
        }

        /// <summary>
        /// The name shown is the resource file name without ".DB"; the ID is valid only for this
        /// service instance.
        /// </summary>
        public IEnumerable<Dtos.Template> GetTemplates() => 
            _templateFilesById.Select(kv => new Dtos.Template() {Id = kv.Key, Name = Path.GetFileNameWithoutExtension(kv.Value)});

        /// <summary>
        /// Returns null for an unknown template ID, an existing name or a failed copy; otherwise it
        /// returns the new ApplicationId. Unlike import, the name is not made unique: a clash is
        /// refused instead.
        /// </summary>
        public Guid? CreateLocalApplicationFromTemplate(Guid templateId, string applicationName)
        {
            if(!_templateFilesById.ContainsKey(templateId))
                return null;
            if (_repository.HasLocalApplicationWithName(applicationName))
                return null;
            var file = _templateFilesById[templateId];
            var id = Guid.NewGuid();
            var applicationId = Guid.NewGuid();
            var destFile = _fileStore.GetOfflineFilePath(id);
            if (!_fileStore.TryCopy(file, destFile, false))
            {
                _logger.LogError("Cannot create offline file from template file on disk.");
                return null;
            }
            // The creation time from the TimeProvider becomes LastUpdateUtc, the same as for
            // imported files.
            var app = new Model.Application() { Id = id, ApplicationId = applicationId, Name = applicationName, LastUpdateUtc = _timeProvider.GetUtcNow().UtcDateTime };
            _repository.CreateOrUpdate(app);
            return applicationId;
        }
    }
}

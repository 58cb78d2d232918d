/*
 * Imports server settings into the server management service from a .DBSETTINGS file, which is
 * either JSON text or a zip archive holding one. A caller first queues a file URL, then runs the
 * import. The import checks the extension and existence, extracts archives into the cache Unzip
 * folder and deserializes the server list. Each entry then overrides a matching stored setting or
 * is added unless it duplicates one. The queued path is the state shared between these calls.
 * Clearing the queue drops it and empties the Inbox, Unzip and Temp cache folders.
 */
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.Commons.Core.File;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.ServerSettingImport
{
    public class ServerSettingImporter: IServerSettingImporter
    {
        private const string SettingsFileExtension = ".DBSETTINGS";

        private readonly ILogger _logger;
        private readonly IServerManagementService _serverManagementService;
        private readonly IFileStore _fileStore;

        /// <summary>
        /// The only mutable state: queuing again before importing replaces the earlier path.
        /// </summary>
        private string _fileToImport;
        private readonly string _unzipFolder;
        private readonly string _inboxFolder;
        private readonly string _tempFolder;

        public bool HasSettingToImport => !string.IsNullOrWhiteSpace(_fileToImport);


        /// <summary>
        /// Folder paths are resolved once here; Unzip is both the extraction target and the folder
        /// searched afterwards.
        /// </summary>
        public ServerSettingImporter(ILogger<ServerSettingImporter> logger, IServerManagementService serverManagementService, IFileStore fileStore)
        {
            _logger = Guard.Against.Null(logger, nameof(logger));
            _serverManagementService = Guard.Against.Null(serverManagementService, nameof(serverManagementService));
            _fileStore = Guard.Against.Null(fileStore, nameof(fileStore));

            _unzipFolder = fileStore.GetFullPath(FolderType.Cache, "Unzip");
            _inboxFolder = fileStore.GetFullPath(FolderType.Cache, "Inbox");
            _tempFolder = fileStore.GetFullPath(FolderType.Cache, "Temp");
        }

        /// <summary>
        /// Only file URLs are accepted, e.g. https throws ArgumentException; the local path
        /// replaces any file already queued.
        /// </summary>
        public void QueueSettingForImport(Uri url)
        {
            Guard.Against.Null(url, nameof(url));
            if (!url.IsFile)
                throw new ArgumentException("Url must reference a file.", nameof(url));

            _fileToImport = url.ToPath();
        }

        /// <summary>
        /// archivePassword matters only when the queued file is an archive. The tuple pairs an
        /// outcome with the ids of settings saved; every failure returns an empty list.
        /// </summary>
        public async Task<(ImportResult result, IReadOnlyList<Guid> serverIds)> ImportSettingAsync(string archivePassword = null)
        {
            // Runs first, so an empty queue reports InvalidFile, because Path.GetExtension(null)
            // is null. The comparison ignores case: "x.dbsettings" passes.
            if (!string.Equals(Path.GetExtension(_fileToImport), SettingsFileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                ClearImportQueue();
                return (ImportResult.InvalidFile, Array.Empty<Guid>());
            }

            // A queued file that no longer exists yields NothingToImport.
            if (!_fileStore.ExistsFile(_fileToImport))
            {
                ClearImportQueue();
                return (ImportResult.NothingToImport, Array.Empty<Guid>());
            }

            try
            {
                var settingFile = _fileToImport;

                // An archive with the .DBSETTINGS extension is unpacked, and the settings file
                // found inside is read instead.
                if (_fileStore.IsArchive(settingFile))
                {
                    (var unzipResult, settingFile) = await ExtractSettingsFromArchiveAsync(settingFile, archivePassword);
                    // These early returns skip ClearImportQueue, so the file stays queued and
                    // HasSettingToImport remains true for a retry with a password.
                    if (unzipResult == UnzipResult.PasswordIsEmpty || unzipResult == UnzipResult.InvalidPassword)
                        return (ImportResult.InvalidPassword, Array.Empty<Guid>());

                    if (unzipResult == UnzipResult.ExtractStreamFailed)
                        return (ImportResult.InvalidFile, Array.Empty<Guid>());

                    // Catches every other non-Ok unzip result, since the helper returns a null
                    // path for any failure.
                    if (settingFile == null)
                        return (ImportResult.InvalidFile, Array.Empty<Guid>());
                }

                // Read or JSON errors fall to the catch and report InvalidFile. A document without
                // Servers, or the literal null, leaves Servers null, and ImportServers reports
                // NothingToImport.
                var importServersJson = await _fileStore.ReadAllTextAsync(settingFile);
                var settingsDto = JsonConvert.DeserializeObject<ServerSettingsImportDto>(importServersJson);
                var result = ImportServers(settingsDto?.Servers);

                ClearImportQueue();
                return result;
            }
            catch (Exception ex)
            {
                // Only the file name is logged, not the full path; the queue is cleared so the
                // broken file isn't offered again.
                _logger.LogWarning(ex, "Cannot import server setting file ({Filename})", Path.GetFileName(_fileToImport));
                ClearImportQueue();
                return (ImportResult.InvalidFile, Array.Empty<Guid>());
            }
        }

        /// <summary>
        /// Runs the blocking extraction on a thread-pool thread. Non-Ok results pass through with a
        /// null path. A successful extraction with no .DBSETTINGS file inside is reported as
        /// ExtractStreamFailed, which the caller treats as an invalid file.
        /// </summary>
        private async Task<(UnzipResult Result, string SettingsFile)> ExtractSettingsFromArchiveAsync(string file, string password)
        {
            var unzipResult = await Task.Run(() => _fileStore.ExtractZip(file, password, _unzipFolder));
            if (unzipResult != UnzipResult.Ok)
            {
                _logger.LogWarning("Could not extract settings file from archive ({Result})", unzipResult);
                return (unzipResult, null);
            }

            // Only the first match in the Unzip folder is used.
            var settingsFile = _fileStore.GetFiles(_unzipFolder, SettingsFileExtension).FirstOrDefault();
            if (settingsFile == null)
            {
                _logger.LogWarning("No settings file found in archive {Filename}", Path.GetFileName(file));
                return (UnzipResult.ExtractStreamFailed, null);
            }

            return (UnzipResult.Ok, settingsFile);
        }

        /// <summary>
        /// Validation is all-or-nothing: one invalid entry rejects the whole file before anything
        /// is saved. Each entry then tries override first, then add. For example, three entries
        /// where one is overridden, one is new and one duplicates a stored setting return Ok with
        /// two ids.
        /// </summary>
        private (ImportResult ImportResult, IReadOnlyList<Guid> ImportedServerSetting) ImportServers(ServerSettingImportDto[] servers)
        {
            if (servers == null)
                return (ImportResult.NothingToImport, Array.Empty<Guid>());

            if (!AreServersValid(servers))
                return (ImportResult.InvalidFile, Array.Empty<Guid>());

            var importedSetting = new List<Guid>(servers.Length);

            foreach (var server in servers)
            {
                // A true result also covers an ambiguous criterion, which keeps the entry from
                // being added as a new setting.
                if (TryOverrideSetting(server, out var settingId))
                {
                    importedSetting.Add(settingId);
                    continue;
                }

                if (TryAddSetting(server, out settingId))
                    importedSetting.Add(settingId);
            }

            return (ImportResult.Ok, importedSetting);
        }

        /// <summary>
        /// Returns false when there is no criterion or no match, so the caller tries adding.
        /// Returns true after overwriting the single match, or when several settings match, in
        /// which case nothing is saved.
        /// </summary>
        private bool TryOverrideSetting(ServerSettingImportDto s, out Guid settingId)
        {
            settingId = Guid.Empty;
            if (s.OverrideCriterion == null)
                return false;

            var serverSettingIds = GetSettingIdsByCriterion(s.OverrideCriterion);
            if (serverSettingIds.Length > 1)
            {
                _logger.LogWarning("Override criterion results in multiple setting candidates. Server setting (Host={Host}, Username={Username}) not imported", s.Host, s.Username);
                return true;
            }

            // With zero matches, SingleOrDefault gives Guid.Empty; exactly one match continues.
            if (serverSettingIds.SingleOrDefault() == Guid.Empty)
                return false;

            // The matched Id is set on the mapped setting, so the saved record carries the
            // existing setting's id.
            var setting = MapDto(s);
            setting.Id = serverSettingIds.Single();

            // The server setting should be overridden including name, so the current name is read and given to the import setting before saving.
            if (setting.Name == null)
            {
                // Only a missing name is taken from the stored setting. Other null fields, such as
                // Password or Tenant, go to the save as null.
                var currentSetting = _serverManagementService.GetServerSetting(setting.Id);
                setting.Name = currentSetting.Name;
            }

            _serverManagementService.CreateOrUpdateServerSetting(setting);
            settingId = setting.Id;
            return true;
        }

        /// <summary>
        /// Every non-null criterion field must match and null fields are ignored, so an all-null
        /// criterion matches every stored setting. Host compares ignoring case; the other strings
        /// compare ordinally with case. Example: Host "SRV" with Username "bob" matches host "srv",
        /// user "bob", but not user "Bob".
        /// </summary>
        private Guid[] GetSettingIdsByCriterion(OverrideCriterion criterion)
        {
            return _serverManagementService.GetServerSettings().Where(s =>
            {
                var idIsEqual = true;
                var hostIsEqual = true;
                var usernameIsEqual = true;
                var tenantIsEqual = true;
                var systemIsEqual = true;

                if (criterion.Id != null)
                    idIsEqual = criterion.Id == s.Id;

                if (criterion.Host != null)
                    hostIsEqual = string.Equals(criterion.Host, s.Host, StringComparison.InvariantCultureIgnoreCase);

                if (criterion.Username != null)
                    usernameIsEqual = string.Equals(criterion.Username, s.Username);

                if (criterion.Tenant != null)
                    tenantIsEqual = string.Equals(criterion.Tenant, s.Tenant);

                if (criterion.System != null)
                    systemIsEqual = string.Equals(criterion.System, s.System);

                return idIsEqual && hostIsEqual && usernameIsEqual && tenantIsEqual && systemIsEqual;
            }).Select(s => s.Id).ToArray();
        }

        /// <summary>
        /// Stored settings are fetched on each call. A missing name falls back to Host, and the id
        /// is read from newSetting after saving.
        /// </summary>
        private bool TryAddSetting(ServerSettingImportDto setting, out Guid settingId)
        {
            settingId = Guid.Empty;
            var currentSettings = _serverManagementService.GetServerSettings();
            var newSetting = MapDto(setting);

            if (currentSettings.Any(es => IsDuplicateServerSetting(es, newSetting)))
            {
                _logger.LogWarning("Duplicate server setting (Host={Host}, Username={Username}) not imported", newSetting.Host, newSetting.Username);
                return false;
            }

            newSetting.Name ??= newSetting.Host;
            _serverManagementService.CreateOrUpdateServerSetting(newSetting);
            settingId = newSetting.Id;
            return true;
        }

        /// <summary>
        /// Same host ignoring case, same auth type, and same username, tenant and system, with null
        /// equal to "". Name and password are not compared. Example: "A.example" with user null
        /// equals "a.example" with user "" when the auth types match.
        /// </summary>
        private static bool IsDuplicateServerSetting(ServerSetting setting1, ServerSetting setting2)
        {
            return
                string.Equals(setting1.Host, setting2.Host, StringComparison.InvariantCultureIgnoreCase) &&
                setting1.ServerAuthType == setting2.ServerAuthType &&
                StringEqualsNullAsEmpty(setting1.Username, setting2.Username) &&
                StringEqualsNullAsEmpty(setting1.Tenant, setting2.Tenant) &&
                StringEqualsNullAsEmpty(setting1.System, setting2.System);
        }

        private static bool StringEqualsNullAsEmpty(string first, string second)
        {
            return string.Equals(first ?? string.Empty, second ?? string.Empty);
        }

        /// <summary>
        /// Checks every entry instead of stopping at the first invalid one, so each problem gets
        /// its own log line.
        /// </summary>
        private bool AreServersValid(IEnumerable<ServerSettingImportDto> servers)
        {
            var allServersAreValid = true;
            foreach (var server in servers)
            {
                if (server.IsValid(out var message))
                    continue;

                _logger.LogWarning("Server setting is not valid ({Message})", message);
                allServersAreValid = false;
            }

            return allServersAreValid;
        }

        /// <summary>
        /// Id and OidcData are left unset; the override path assigns Id afterwards.
        /// </summary>
        private static ServerSetting MapDto(ServerSettingImportDto dto)
        {
            return new ServerSetting
            {
                Name = dto.Name,
                Host = dto.Host,
                Username = dto.Username,
                Password = dto.Password,
                ServerAuthType = dto.AuthType,
                Tenant = dto.Tenant,
                System = dto.System
            };
        }

        /// <summary>
        /// Public so a queued file can be discarded without importing; the return values of the
        /// folder cleanups are ignored.
        /// </summary>
        public void ClearImportQueue()
        {
            _fileToImport = null;
            _fileStore.TryCleanDirectory(_inboxFolder);
            _fileStore.TryCleanDirectory(_unzipFolder);
            _fileStore.TryCleanDirectory(_tempFolder);
        }
    }

    /// <summary>
    /// Root of the JSON document; Required.Default lets Servers be missing or null.
    /// </summary>
    public class ServerSettingsImportDto
    {
        [JsonProperty(Required = Required.Default)]
        public ServerSettingImportDto[] Servers { get; set; }
    }
}

/*
 * Contract for managing applications. It lists server applications and fetches their offline data,
 * and it creates, imports, deletes and builds local applications from templates. Calls that reach
 * a server return a Dtos.RequestResult next to their data, while calls on local data return only
 * their data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement
{
    /// <summary>
    /// Applications of the servers and of the device: offline copies, imports and templates.
    /// </summary>
    public interface IApplicationManagementService
    {
        bool HasLocalApplicationToImport { get; }

        IEnumerable<Dtos.Application> GetLocalApplicationsOfServer(Guid serverId);

        Task<(Dtos.RequestResult, IEnumerable<Dtos.Application> apps)> GetApplicationsOfServerAsync(Guid serverId);

        Task<IEnumerable<Guid>> GetUpdatableApplicationsOfServerAsync(Guid serverId);

        /// <summary>
        /// The async version may contact the server; GetLocalOfflineApplication below is
        /// synchronous and has the same parameters.
        /// </summary>
        Task<OfflineApplicationResult> GetOfflineApplicationAsync(Guid serverId, Guid appId);

        OfflineApplicationResult GetLocalOfflineApplication(Guid serverId, Guid appId);

        void DeleteApplicationOfflineData(Guid serverId, Guid applicationId);

        Task<(Dtos.RequestResult, IEnumerable<Dtos.UrlApplication>)> GetUrlApplicationsAsync(Guid serverId);

        IEnumerable<Dtos.Application> GetLocalApplications();

        Dtos.Application? GetLocalApplication(Guid applicationId);

        bool HasLocalApplicationWithName(string name);

        void CreateOrUpdateLocalApplication(LocalApplicationUpdate application);

        void DeleteLocalApplication(Guid applicationId);

        void QueueLocalApplicationForImport(string file);

        /// <summary>
        /// The password may be null, and the returned application id is nullable, so an import that
        /// is not Ok can come back without an id.
        /// </summary>
        Task<(ImportResult result, Guid? appId)> ImportLocalApplicationAsync(string? password);

        void ClearLocalApplicationImportQueue();

        IEnumerable<Dtos.Template> GetTemplates();

        Guid? CreateLocalApplicationFromTemplate(Guid templateId, string applicationName);
    }
}

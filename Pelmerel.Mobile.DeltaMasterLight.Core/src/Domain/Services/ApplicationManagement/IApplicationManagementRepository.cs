/*
 * Storage contract for applications. Server applications are looked up by server id and
 * application id, local ones by application id alone. Every member is synchronous.
 */
using System;
using System.Collections.Generic;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement
{
    /// <summary>
    /// Stored applications; local ones have ServerSettingId equal to Guid.Empty.
    /// </summary>
    public interface IApplicationManagementRepository
    {
        void CreateOrUpdate(Application app);

        IEnumerable<Application> GetApplicationsOfServer(Guid serverId);

        /// <summary>
        /// The result is nullable: null when no application with that id is stored for that server.
        /// </summary>
        Application? GetApplicationOfServer(Guid serverId, Guid applicationId);

        void DeleteApplication(Application application);

        IEnumerable<Application> GetLocalApplications();

        Application? GetLocalApplication(Guid applicationId);

        void DeleteLocalApplication(Guid applicationId);

        bool HasLocalApplicationWithName(string name);
    }
}

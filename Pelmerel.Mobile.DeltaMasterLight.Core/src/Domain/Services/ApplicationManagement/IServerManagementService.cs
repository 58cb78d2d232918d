/*
 * Contract for stored server settings and for signing in to them. The calls that reach a server
 * are asynchronous and take the whole ServerSetting, not its id. Changes are announced through
 * ServerSettingChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement
{
    public interface IServerManagementService
    {
        event EventHandler<ServerSettingChangedEventArgs>? ServerSettingChanged;

        void CreateOrUpdateServerSetting(ServerSetting setting);

        void DeleteServerSetting(Guid serverId);

        ServerSetting? GetServerSetting(Guid serverId);

        IEnumerable<ServerSetting> GetServerSettings();

        Task<RequestResult> TestServerSettingAsync(ServerSetting setting);

        Task<RequestResult> LoginAsync(ServerSetting setting);

        Task<RequestResult> LogoutAsync(ServerSetting setting);

        /// <summary>
        /// Nullable: a call can end without user info.
        /// </summary>
        Task<UserInfo?> GetUserInfoAsync(ServerSetting setting);

        /// <summary>
        /// Nullable: a call can end without knowing the server's sign-in type.
        /// </summary>
        Task<ServerAuthType?> GetServerAuthTypeAsync(ServerSetting setting);
    }
}

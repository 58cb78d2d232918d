/*
 * Manages stored server settings and runs server requests for them, converting between the setting
 * DTO and the stored entity through ServerSettingMapping. Create, update and delete go through the
 * repositories and then raise ServerSettingChanged with the kind of change. Each request method
 * maps the DTO, gets a new service from the factory, awaits one call and disposes the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Mappings;
using Pelmerel.Mobile.DeltaMasterLight.Core.Extensions;
using RequestResult = Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos.RequestResult;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;

public class ServerManagementService : IServerManagementService
{
    private readonly IServerSettingsRepository _serverSettingsRepository;
    private readonly IDeltaAppServiceFactory _deltaAppServiceFactory;
    private readonly IFileStore _fileStore;
    private readonly IApplicationManagementRepository _applicationManagementRepository;

    public ServerManagementService(IServerSettingsRepository serverSettingsRepository,
        IDeltaAppServiceFactory deltaAppServiceFactory, IFileStore fileStore,
        IApplicationManagementRepository applicationManagementRepository)
    {
        _serverSettingsRepository = Guard.Against.Null(serverSettingsRepository);
        _deltaAppServiceFactory = Guard.Against.Null(deltaAppServiceFactory);
        _fileStore = Guard.Against.Null(fileStore);
        _applicationManagementRepository = Guard.Against.Null(applicationManagementRepository);
    }

    public event EventHandler<ServerSettingChangedEventArgs>? ServerSettingChanged;

    public void CreateOrUpdateServerSetting(ServerSetting setting)
    {
        if (setting == null)
        {
            throw new ArgumentNullException(nameof(setting));
        }

        if (!setting.Host.IsValidHost())
        {
            throw new ArgumentException("Invalid host name.", nameof(setting));
        }

        // This is decided before the repository call because the line after that call overwrites
        // setting.Id with the entity's Id, which is how a new DTO learns the Id it was stored
        // under.
        var isNew = setting.Id == Guid.Empty;

        var server = ServerSettingMapping.MapServerSettingDtoToServerSetting(setting);

        _serverSettingsRepository.CreateOrUpdate(server);
        setting.Id = server.Id;

        RaiseServerSettingChangedEvent(new ServerSettingChangedEventArgs(server.Id,
            isNew ? ServerSettingChange.Create : ServerSettingChange.Update));
    }

    public void DeleteServerSetting(Guid serverId)
    {
        // The server's applications are removed first, each offline file before its application
        // record. Only then is the setting deleted and the Delete event raised.
        var offlineApps = _applicationManagementRepository.GetApplicationsOfServer(serverId);
        foreach (var offlineApp in offlineApps)
        {
            _fileStore.TryDeleteFile(_fileStore.GetOfflineFilePath(offlineApp.Id));
            _applicationManagementRepository.DeleteApplication(offlineApp);
        }

        _serverSettingsRepository.DeleteServerSetting(serverId);

        RaiseServerSettingChangedEvent(new ServerSettingChangedEventArgs(serverId, ServerSettingChange.Delete));
    }

    private void RaiseServerSettingChangedEvent(ServerSettingChangedEventArgs e)
    {
        // Handlers run synchronously on the calling thread; with no subscribers nothing happens.
        ServerSettingChanged?.Invoke(this, e);
    }

    public ServerSetting? GetServerSetting(Guid serverId)
    {
        var setting = _serverSettingsRepository.GetServerSetting(serverId);
        if (setting == null)
        {
            return null;
        }

        return ServerSettingMapping.MapServerSettingToServerSettingDto(setting);
    }

    public IEnumerable<ServerSetting> GetServerSettings()
    {
        return _serverSettingsRepository.GetServerSettings()
            .Select(s => ServerSettingMapping.MapServerSettingToServerSettingDto(s));
    }

    /// <summary>
    /// The returned service works on a mapped copy, not on settingDto. Each caller here disposes it
    /// with a using declaration.
    /// </summary>
    private IDeltaAppService GetService(ServerSetting settingDto)
    {
        var setting = ServerSettingMapping.MapServerSettingDtoToServerSetting(settingDto);
        var service = _deltaAppServiceFactory.Create(setting);

        // Tokens refreshed during a call live on the mapped copy, so they are copied back to the
        // caller's object and, once the setting is stored, saved; this also raises an Update event.
        service.TokensChanged += (_, _) =>
        {
            // restore possibly refreshed OIDC data
            settingDto.OidcData = OidcDataMapping.MapOidcDataToOidcDataDto(setting.OidcData);
            if (settingDto.Id != Guid.Empty) // a new setting is only saved through Save
                CreateOrUpdateServerSetting(settingDto);
        };

        return service;
    }

    public async Task<RequestResult> TestServerSettingAsync(ServerSetting setting)
    {
        using var ctx = GetService(setting);
        // Test, login and logout follow the same pattern: the service is disposed when the method
        // returns, after the awaited call completes.
        return RequestResultMapping.MapServiceRequestResult(await ctx.TestConnectionAsync());
    }

    public async Task<RequestResult> LoginAsync(ServerSetting setting)
    {
        using var ctx = GetService(setting);
        var authenticateResult = await ctx.AuthenticateAsync();
        // Only the result status is mapped; the second value of the authentication tuple is
        // ignored.
        return RequestResultMapping.MapServiceRequestResult(authenticateResult.Item1);
    }

    public async Task<RequestResult> LogoutAsync(ServerSetting setting)
    {
        using var ctx = GetService(setting);
        return RequestResultMapping.MapServiceRequestResult(await ctx.LogoutAsync());
    }

    public async Task<UserInfo?> GetUserInfoAsync(ServerSetting setting)
    {
        using var service = GetService(setting);
        var (res, userInfo) = await service.GetUserInfoAsync();
        // A non-Ok status and an Ok status without user data both give null. Only the name is
        // copied into the returned UserInfo.
        if (res != DeltaAppService.RequestResult.Ok || userInfo == null)
        {
            return null;
        }

        return new UserInfo { Name = userInfo.Name };
    }

    public async Task<ServerAuthType?> GetServerAuthTypeAsync(ServerSetting setting)
    {
        using var service = GetService(setting);
        var (res, apiSettings) = await service.GetApiSettingsAsync();
        if (res != DeltaAppService.RequestResult.Ok || apiSettings == null)
        {
            return null;
        }

        // Internal auth is checked first, so a server reporting both flags is treated as Basic. A
        // server reporting neither gives null, the same as a failed request.
        if (apiSettings.IsInternalAuth)
        {
            return ServerAuthType.Basic;
        }

        if (apiSettings.IsIdsAuth)
        {
            return ServerAuthType.IdentityServer;
        }

        return null;
    }
}

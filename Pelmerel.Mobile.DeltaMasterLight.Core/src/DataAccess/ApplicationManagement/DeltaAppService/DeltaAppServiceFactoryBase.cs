using System;
using System.Net.Http;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.Core.Net;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement.DeltaAppService
{
    /// <summary>
    /// Builds a server client for a setting: one HttpClient over the given handler, shared by the
    /// service and the authenticator of the setting's sign-in type. Platforms override
    /// <see cref="Create(ServerSetting)"/> to pass their own handler.
    /// </summary>
    public class DeltaAppServiceFactoryBase : IDeltaAppServiceFactory
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly IConnectivityService _connectivityService;
        private readonly IFileStore _fileStore;
        private readonly TimeProvider _timeProvider;

        public DeltaAppServiceFactoryBase(ILoggerFactory loggerFactory, IConnectivityService connectivityService,
            IFileStore fileStore, TimeProvider timeProvider)
        {
            _loggerFactory = Guard.Against.Null(loggerFactory);
            _connectivityService = Guard.Against.Null(connectivityService);
            _fileStore = Guard.Against.Null(fileStore);
            _timeProvider = Guard.Against.Null(timeProvider);
        }

        public virtual IDeltaAppService Create(ServerSetting setting)
        {
            Guard.Against.Null(setting, nameof(setting));

            return Create(new HttpClientHandler(), setting);
        }

        /// <summary>
        /// The service owns the client and with it the handler; disposing the service disposes
        /// both.
        /// </summary>
        protected IDeltaAppService Create(HttpMessageHandler handler, ServerSetting setting)
        {
            var client = new HttpClient(handler);

            IAuthenticator authenticator = setting.ServerAuthType == ServerAuthType.IdentityServer
                ? new OidcAuthenticator(_loggerFactory.CreateLogger<OidcAuthenticator>(), setting, client, _timeProvider)
                : new BasicAuthenticator(_loggerFactory.CreateLogger<BasicAuthenticator>(), setting, client);

            return new DeltaAppService(_loggerFactory.CreateLogger<DeltaAppService>(), _connectivityService, _fileStore,
                setting, client, authenticator);
        }
    }
}

/*
 * Builds the Android-specific delta app service by pairing a GZip-decompressing Android HTTP
 * handler with the given server setting and passing both to the shared base factory, whose
 * logging, connectivity, file store and time dependencies come in through the constructor.
 */
using System.Net;

using Ardalis.GuardClauses;

using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.Core.Net;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement.DeltaAppService;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;

using Microsoft.Extensions.Logging;

using Xamarin.Android.Net;

namespace Pelmerel.Mobile.DeltaMasterLight.DataAccess.ApplicationManagement.DeltaAppService;

public class DeltaAppServiceFactory : DeltaAppServiceFactoryBase
{
    public DeltaAppServiceFactory(ILoggerFactory loggerFactory, IConnectivityService connectivityService,
        IFileStore fileStore, TimeProvider timeProvider)
        : base(loggerFactory, connectivityService, fileStore, timeProvider)
    {
    }

    public override Core.Domain.Services.ApplicationManagement.DeltaAppService.IDeltaAppService Create(
        ServerSetting setting)
    {
        // A null setting throws before any handler is created.
        Guard.Against.Null(setting, nameof(setting));

        // The handler decompresses GZip responses itself, so the service reads plain content.
        var handler = new AndroidMessageHandler { AutomaticDecompression = DecompressionMethods.GZip };

        var deltaAppService = base.Create(handler, setting);

        return deltaAppService;
    }
}

/*
 * Reports the device's current network access as a NetworkAccess value.
 */
namespace Pelmerel.Mobile.Commons.Core.Net;

public interface IConnectivityService
{
	NetworkAccess GetCurrentNetworkState();
}

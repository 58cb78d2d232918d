/*
 * Reports the device's current network access as the library's own NetworkAccess enum, reading it
 * from MAUI Connectivity on each call.
 */
using System;
using Pelmerel.Mobile.Commons.Core.Net;
using Microsoft.Maui.Networking;
using NetworkAccess = Pelmerel.Mobile.Commons.Core.Net.NetworkAccess;

namespace Pelmerel.Mobile.Commons.Net;

public class ConnectivityService : IConnectivityService{
	public NetworkAccess GetCurrentNetworkState()
	{
		// Each MAUI value maps to the core value of the same name; any other value throws
		// NotImplementedException, with the value in its message.
		var res = Connectivity.NetworkAccess switch {
			Microsoft.Maui.Networking.NetworkAccess.Unknown => NetworkAccess.Unknown,
			Microsoft.Maui.Networking.NetworkAccess.None => NetworkAccess.None,
			Microsoft.Maui.Networking.NetworkAccess.Local => NetworkAccess.Local,
			Microsoft.Maui.Networking.NetworkAccess.ConstrainedInternet => NetworkAccess.ConstrainedInternet,
			Microsoft.Maui.Networking.NetworkAccess.Internet => NetworkAccess.Internet,
			var value => throw new NotImplementedException("Unknown NetworkAccess enum value " + value.ToString())
		};
		return res;
	}
}

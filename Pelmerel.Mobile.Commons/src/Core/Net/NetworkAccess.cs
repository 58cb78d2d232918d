namespace Pelmerel.Mobile.Commons.Core.Net;

public enum NetworkAccess
{
	Unknown,
	None,
	Local,
	/// <summary>
	/// Limited internet, e.g. behind a captive portal.
	/// </summary>
	ConstrainedInternet,
	Internet,
	ConstrainedInternetAccess = ConstrainedInternet
}

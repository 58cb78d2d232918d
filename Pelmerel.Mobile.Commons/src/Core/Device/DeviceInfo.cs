namespace Pelmerel.Mobile.Commons.Core.Device;

public enum DeviceIdiom
{
	Phone,
	Tablet,
	Desktop
}

/// <summary>
/// What kind of device the app runs on; the host creates it.
/// </summary>
public class DeviceInfo
{
	public DeviceIdiom Idiom { get; }

	public DeviceInfo(DeviceIdiom idiom)
	{
		Idiom = idiom;
	}
}

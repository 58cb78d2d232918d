using System;

namespace Pelmerel.Mobile.Commons.Core.Security;

/// <summary>
/// Secret values by name, kept by the device's secure storage.
/// </summary>
public interface IKeyStore
{
	void AddKey(String keyName, String value);

	/// <summary>
	/// Null when no value is stored under the name.
	/// </summary>
	String GetValue(String keyName);

	void RemoveKey(String keyName);
}

/*
 * Exposes MAUI SecureStorage through synchronous calls that block the caller until the async set
 * or get finishes.
 */
using System;

using Pelmerel.Mobile.Commons.Core.Security;
using Microsoft.Maui.Storage;

namespace Pelmerel.Mobile.Commons.Security;

public class KeyStore : IKeyStore
{
	public void AddKey(String keyName, String value) => SecureStorage.SetAsync(keyName, value).GetAwaiter().GetResult();

	public String GetValue(String keyName) => SecureStorage.GetAsync(keyName).GetAwaiter().GetResult();

	public void RemoveKey(String keyName) => SecureStorage.Remove(keyName);
}

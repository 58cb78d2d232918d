/*
 * Keeps a bounded list of import passwords with no duplicates, stored as one JSON array under a
 * single key in the key store. Every public call reloads the list, so nothing is cached between
 * calls. AddPassword and ClearPasswords write the whole list back.
 */
using System;
using System.Collections.Generic;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.Commons.Core.Security;
using Newtonsoft.Json;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;

public class ImportPasswordService : IImportPasswordService
{
    private readonly IKeyStore _keyStore;
    private readonly int _maxNumberOfPasswords;

    private const string KeyName = "ImportPasswords";

    public ImportPasswordService(IKeyStore keyStore, int maxNumberOfPasswords = 10)
    {
        _keyStore = Guard.Against.Null(keyStore);
        ArgumentOutOfRangeException.ThrowIfLessThan(maxNumberOfPasswords, 1);
        _maxNumberOfPasswords = maxNumberOfPasswords;
    }

    public IReadOnlyList<string> GetPasswords()
    {
        return LoadPasswords();
    }

    /// <summary>
    /// A password that is already present returns without saving, so its place in the list does not
    /// change. With a limit of 10 and 10 stored, adding an eleventh removes index 0, the oldest
    /// entry.
    /// </summary>
    public void AddPassword(string password)
    {
        var passwords = LoadPasswords();

        if (passwords.Contains(password))
        {
            return;
        }

        passwords.Add(password);
        if (passwords.Count > _maxNumberOfPasswords)
        {
            passwords.RemoveAt(0);
        }

        SavePasswords(passwords);
    }

    public void ClearPasswords()
    {
        SavePasswords(new List<string>());
    }

    private List<string> LoadPasswords()
    {
        var passwordsJson = _keyStore.GetValue(KeyName);
        if (passwordsJson == null)
        {
            return new List<string>();
        }

        return JsonConvert.DeserializeObject<List<string>>(passwordsJson) ?? new();
    }

    private void SavePasswords(List<string> passwords)
    {
        var passwordJson = JsonConvert.SerializeObject(passwords);
        _keyStore.AddKey(KeyName, passwordJson);
    }
}

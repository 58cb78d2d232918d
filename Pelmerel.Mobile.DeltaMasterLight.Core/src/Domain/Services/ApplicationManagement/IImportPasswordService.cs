/*
 * A read-only list of remembered import passwords, added one at a time and cleared all together.
 */
using System.Collections.Generic;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement
{
    /// <summary>
    /// Remembered passwords of imported archives.
    /// </summary>
    public interface IImportPasswordService
    {
        IReadOnlyList<string> GetPasswords();

        void AddPassword(string password);

        void ClearPasswords();
    }
}

/*
 * Builds the path of an application's local .db file inside a cached Applications folder,
 * resolving that folder through the file store.
 */
using System;
using Pelmerel.Mobile.Commons.Core.File;
using System.IO;
using Ardalis.GuardClauses;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Extensions
{
    public static class FileStoreExtensions
    {
        private const string DbFileExtension = ".DB";
        /// <summary>
        /// Static, so it is shared by every call and every file store; the first non-empty path
        /// resolved is kept.
        /// </summary>
        private static string ApplicationsFolder;

        public static string GetOfflineFilePath(this IFileStore fileStore, Guid? applicationId)
        {
            Guard.Against.Null(fileStore, nameof(fileStore));
            if (string.IsNullOrEmpty(ApplicationsFolder))
                ApplicationsFolder = fileStore.GetFullPath(FolderType.Cache, "Applications");

            // A null id returns null, but only after the folder has been cached.
            if (!applicationId.HasValue)
                return null;

            // The Guid text plus ".DB" is lowercased, giving "{guid}.db".
            var applicationFile = $"{applicationId}{DbFileExtension}".ToLowerInvariant();

            return Path.Combine(ApplicationsFolder, applicationFile);
        }
    }
}

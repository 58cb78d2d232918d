/*
 * Carries an application's identity, name, timestamps, obsolete flag, offline file and display
 * order between layers.
 */
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos
{
    public class Application
    {
        public Guid ApplicationId { get; set; }
        public string Name { get; set; }
        public DateTime LastUpdateUtc { get; set; }
        /// <summary>
        /// True for any non-blank path; null, "" or "   " gives false.
        /// </summary>
        public bool IsOfflineAvailable => !string.IsNullOrWhiteSpace(OfflineFile);
        public bool IsObsolete { get; set; }
        public DateTime? LastAccessUtc { get; set; }
        public string OfflineFile { get; set; }
        public int DisplayOrder { get; set; }

        public Application()
        {

        }
    }
}

using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos
{
    /// <summary>
    /// Specifies the update to perform for an <see cref="Application"/>.
    /// </summary>
    public class LocalApplicationUpdate
    {
        /// <summary>
        /// Null means no local record is known yet.
        /// </summary>
        public Guid? Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Name { get; set; }
        public DateTime LastUpdateUtc { get; set; }
        public DateTime? LastAccessUtc { get; set; }

        public LocalApplicationUpdate()
        {

        }
    }
}

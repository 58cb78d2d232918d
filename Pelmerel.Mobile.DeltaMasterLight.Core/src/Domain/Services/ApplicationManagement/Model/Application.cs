// The database model was made with nullable reference types off: strings stay optional columns.
#nullable disable

using System;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model
{
    /// <summary>
    /// Id keys this record. ApplicationId is a separate value identifying the application.
    /// ServerSettingId links the record to a server setting.
    /// </summary>
    public class Application
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime LastUpdateUtc { get; set; }
        public Guid ServerSettingId { get; set; }
        public Guid ApplicationId { get; set; }
        public DateTime? LastAccessUtc { get; set; }
        public int DisplayOrder { get; set; }

        public Application()
        {

        }

        /// <summary>
        /// Copy constructor for all seven properties. A null app throws NullReferenceException.
        /// Every property is a value type or a string, so the copy shares nothing that can be
        /// mutated.
        /// </summary>
        public Application(Application app)
        {
            this.Id = app.Id;
            this.Name = app.Name;
            this.LastUpdateUtc = app.LastUpdateUtc;
            this.ServerSettingId = app.ServerSettingId;
            this.ApplicationId = app.ApplicationId;
            this.LastAccessUtc = app.LastAccessUtc;
            this.DisplayOrder = app.DisplayOrder;
        }
    }
}

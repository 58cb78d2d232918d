using System;
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos
{
    ///<summary>
    /// Dto that corresponds to a server template.
    ///</summary>
    public class Template
    {
        ///<summary>
        /// ID of the template.
        ///</summary>
        public Guid Id { get; set; }

        ///<summary>
        /// Friendly name for the template.
        ///</summary>
        public string Name { get; set; }
    }
}

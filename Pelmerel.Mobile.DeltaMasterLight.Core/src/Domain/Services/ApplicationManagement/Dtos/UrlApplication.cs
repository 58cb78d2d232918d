using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos
{
    ///<summary>
    /// An url application, corresponding to a javascript application as returned from the REST API.
    ///</summary>
    public class UrlApplication
    {
        ///<summary>
        /// ID of the application.
        ///</summary>
        public Guid Id { get; set; }

        ///<summary>
        /// Friendly name for the application.
        ///</summary>
        public string Name { get; set; }

        ///<summary>
        /// Url of the application.
        ///</summary>
        public Uri Url { get; set; }

        ///<summary>
        /// Display order of an application used for sorting in the app menu.
        ///</summary>
        public int DisplayOrder { get; set; }
    }
}

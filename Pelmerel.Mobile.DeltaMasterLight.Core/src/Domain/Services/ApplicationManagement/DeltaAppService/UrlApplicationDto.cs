using System;
using Newtonsoft.Json;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService
{
    ///<summary>
    /// Contains information about a Url Application.
    ///</summary> 
    public class UrlApplicationDto
    {
        ///<summary>
        /// Id of the Url Application.
        ///</summary>  
        public Guid PublishedApplicationId { get; set; }

        ///<summary>
        /// Name of the Url Application.
        ///</summary>          
        public string Name { get; set; }

        ///<summary>
        /// The url of the application to load.
        ///</summary>       
        public Uri Url { get; set; }

        ///<summary>
        /// Display order of an application used for sorting in the app menu.
        ///</summary>
        public int DisplayOrder { get; set; }
    }
}

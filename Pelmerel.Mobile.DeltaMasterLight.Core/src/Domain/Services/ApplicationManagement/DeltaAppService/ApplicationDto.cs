using System;
using Newtonsoft.Json;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService
{
    ///<summary>
    /// Contains information about an Application.
    ///</summary> 
    public class ApplicationDto
    {
        ///<summary>
        /// Id of the Application.
        ///</summary>  
        public Guid PublishedApplicationId { get; set; }

        ///<summary>
        /// Name of the Application.
        ///</summary>          
        public string Name { get; set; }

        ///<summary>
        /// Last update time of the Application.
        ///</summary>       
        public DateTime LastUpdateTimestamp { get; set; }

        ///<summary>
        /// Display order of an application used for sorting in the app menu.
        ///</summary>
        public int DisplayOrder { get; set; }
    }
}

/*
 * Shape of one application entry read with Newtonsoft.Json; reading fails when Id,
 * PublishedApplicationId, Name or Url is absent.
 */
using System;
using Newtonsoft.Json;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement.DeltaAppService
{
    public class UrlApplicationDto
    {
        [JsonProperty(Required = Required.Always)]
        public Guid Id { get; set; }
        [JsonProperty(Required = Required.Always)]
        public Guid PublishedApplicationId { get; set; }
        [JsonProperty(Required = Required.Always)]
        public string Name { get; set; }
        [JsonProperty(Required = Required.Always)]
        public Uri Url { get; set; }

        /// <summary>
        /// DisplayOrder may be omitted and then stays 0.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public int DisplayOrder { get; set; }
    }
}

/*
 * Describes one offline data entry of a published application as read from JSON. Id,
 * PublishedApplicationId, Name and LastUpdateTimestamp must be present, while a missing
 * DisplayOrder stays 0.
 */
using Newtonsoft.Json;
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement.DeltaAppService
{
    public class DeltaAppOfflineDataDto
    {
        [JsonProperty(Required = Required.Always)]
        public Guid Id { get; set; }

        [JsonProperty(Required = Required.Always)]
        public Guid PublishedApplicationId { get; set; }

        [JsonProperty(Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty(Required = Required.Always)]
        public DateTime LastUpdateTimestamp { get; set; }

        [JsonProperty(Required = Required.Default)]
        public int DisplayOrder { get; set; }
    }
}

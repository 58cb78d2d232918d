/*
 * An optional JSON object with nullable Id, host, username, tenant and system values.
 * Required.Default lets each value be absent from the JSON, which leaves it null.
 */
using System;
using Newtonsoft.Json;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.ServerSettingImport;

public class OverrideCriterion
{
    [JsonProperty(Required = Required.Default)]
    public Guid? Id { get; set; }

    [JsonProperty(Required = Required.Default)]
    public string? Host { get; set; }

    [JsonProperty(Required = Required.Default)]
    public string? Username { get; set; }
    
    [JsonProperty(Required = Required.Default)]
    public string? Tenant { get; set; }
    
    [JsonProperty(Required = Required.Default)]
    public string? System { get; set; }
}

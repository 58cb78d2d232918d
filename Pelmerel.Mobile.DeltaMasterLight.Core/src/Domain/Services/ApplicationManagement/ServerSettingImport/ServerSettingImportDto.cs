/*
 * Describes one server entry read from an imported settings file, where only Host must be present
 * in the JSON. IsValid checks the fields in a fixed order and stops at the first problem,
 * returning false with its message. Which credential fields are needed depends on AuthType.
 */
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Extensions;
using Newtonsoft.Json;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.ServerSettingImport;

public class ServerSettingImportDto
{
    [JsonProperty(Required = Required.Default)]
    public string? Name { get; set; }

    /// <summary>
    /// Required.Always makes deserialization fail when Host is missing or null; IsValid still
    /// checks its format.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public string? Host { get; set; }

    [JsonProperty(Required = Required.Default)]
    public string? Username { get; set; }

    [JsonProperty(Required = Required.Default)]
    public string? Password { get; set; }

    [JsonProperty(Required = Required.Default)]
    public ServerAuthType AuthType { get; set; }

    [JsonProperty(Required = Required.Default)]
    public string? Tenant { get; set; }

    [JsonProperty(Required = Required.Default)]
    public string? System { get; set; }

    [JsonProperty(Required = Required.Default)]
    public OverrideCriterion? OverrideCriterion { get; set; }

    public bool IsValid(out string errorMessage)
    {
        // Left empty when validation succeeds.
        errorMessage = string.Empty;

        // A missing name is allowed, but a name that is present must contain text other than
        // whitespace.
        if (Name != null && string.IsNullOrWhiteSpace(Name))
        {
            errorMessage = "Name cannot be empty";
            return false;
        }

        if (!Host.IsValidHost())
        {
            errorMessage = "Host is invalid";
            return false;
        }

        // Basic needs both username and password, and IdentityServer needs tenant and system. Any
        // other AuthType value fails.
        if (AuthType == ServerAuthType.Basic)
        {
            if (string.IsNullOrWhiteSpace(Username))
            {
                errorMessage = "Username cannot be empty";
                return false;
            }

            if (string.IsNullOrWhiteSpace(Password))
            {
                errorMessage = "Password cannot be empty";
                return false;
            }
        }
        else if (AuthType == ServerAuthType.IdentityServer)
        {
            if (string.IsNullOrWhiteSpace(Tenant))
            {
                errorMessage = "Tenant cannot be empty";
                return false;
            }

            if (string.IsNullOrWhiteSpace(System))
            {
                errorMessage = "System cannot be empty";
                return false;
            }
        }
        else
        {
            errorMessage = "Unknown auth type";
            return false;
        }

        return true;
    }
}

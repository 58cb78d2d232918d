// Stands in for the company's DeltaApp server: the data it serves, read from <data>/server.json.
namespace DeltaAppServer;

public class ServerData
{
    /// <summary>Reported on every response (X-Api-Version, X-Api-Min-Version, X-Api-Max-Version).</summary>
    public string ApiVersion { get; set; } = "1.5";
    public string MinApiVersion { get; set; } = "1.0";
    public string MaxApiVersion { get; set; } = "2.0";
    public ApiSettings ApiSettings { get; set; } = new();
    public List<User> Users { get; set; } = new();
    public List<Tenant> Tenants { get; set; } = new();
    public List<Application> Applications { get; set; } = new();
    public List<UrlApplication> UrlApplications { get; set; } = new();
}

public class ApiSettings
{
    /// <summary>"Internal" (user name and password) or "IdentityServer" (OIDC).</summary>
    public string AuthenticationMode { get; set; } = "Internal";
    public string IdpProductName { get; set; }
    public string ClientId { get; set; }
    /// <summary>Empty: the server's own OIDC stand-in at /oidc.</summary>
    public string AuthorityUrl { get; set; }
    public string SubPath { get; set; }
}

public class User
{
    public string Username { get; set; }
    public string Password { get; set; }
    public string Name { get; set; }
}

public class Tenant
{
    public string Name { get; set; }
    public string Id { get; set; }
    public List<SystemEntry> Systems { get; set; } = new();
}

public class SystemEntry
{
    public string Name { get; set; }
    public string Id { get; set; }
}

public class Application
{
    public Guid Id { get; set; }
    public Guid PublishedApplicationId { get; set; }
    public string Name { get; set; }
    /// <summary>SQL file (relative to the data folder) the offline model file is made from; its
    /// last write time is the application's last update time.</summary>
    public string Sql { get; set; }
    public int DisplayOrder { get; set; }
}

public class UrlApplication
{
    public Guid Id { get; set; }
    public Guid PublishedApplicationId { get; set; }
    public string Name { get; set; }
    public string Url { get; set; }
    public int DisplayOrder { get; set; }
}

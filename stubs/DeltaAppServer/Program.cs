// Stands in for the company's DeltaApp server, which cannot be had: a small ASP.NET Core server that
// answers every call of the app's server client (DeltaAppService and its authenticators) from the
// files in its data folder, plus a plain OpenID Connect sign-in service (at /oidc) that approves at once.
//
// Start: dotnet run --project stubs/DeltaAppServer -- --urls https://localhost:5443 [--data <folder>]
//   --data defaults to the data folder next to the program (server.json and the SQL of the models).
//   Any setting of server.json can be overridden on the command line, e.g.
//   --ApiSettings:AuthenticationMode=IdentityServer.
// API below https://host:port/api/ (bootstrap, users/authenticate, applications,
// applications/{id}/offlinedata, urlapplications, tenant/{name}, tenant/{id}/system/{name});
// any *.dbsettings file of the data folder at its path; OIDC discovery at /oidc/.well-known/openid-configuration.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using DeltaAppServer;

var builder = WebApplication.CreateBuilder(args);
var dataDir = Path.GetFullPath(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
builder.Configuration.AddJsonFile(Path.Combine(dataDir, "server.json"), optional: false, reloadOnChange: false);
// Added again so the command line wins over server.json.
builder.Configuration.AddCommandLine(args);
var data = builder.Configuration.Get<ServerData>() ?? new ServerData();
// JSON names as written (Token, IsPasswordResetRequired, access_token ...).
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);

var app = builder.Build();
var tokens = new Tokens(TimeProvider.System);
// Authorization codes and refresh tokens issued by the OIDC stand-in; kept in memory.
var codes = new ConcurrentDictionary<string, AuthorizationCode>();
var refreshTokens = new ConcurrentDictionary<string, string>();

// The server's version on every response.
app.Use(async (context, next) =>
{
    context.Response.Headers["X-Api-Version"] = data.ApiVersion;
    context.Response.Headers["X-Api-Min-Version"] = data.MinApiVersion;
    context.Response.Headers["X-Api-Max-Version"] = data.MaxApiVersion;
    await next();
});

string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}";
string Authority(HttpRequest request) => BaseUrl(request) + "/oidc";

// The claims of the request's bearer token, or null.
JsonObject Caller(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? tokens.Validate(header["Bearer ".Length..].Trim()) : null;
}

string AccessToken(User user, string audience) => tokens.Create(new JsonObject
{
    ["iss"] = audience, ["aud"] = "pelmerelservice", ["sub"] = user.Username, ["username"] = user.Username,
    ["scope"] = "openid profile offline_access pelmerelservice_dashboard"
}, TimeSpan.FromHours(1));

// ---- API ----
var api = app.MapGroup("/api");

api.MapGet("/bootstrap", (HttpRequest request) => Results.Json(new
{
    ApiSettings = new
    {
        data.ApiSettings.AuthenticationMode,
        data.ApiSettings.IdpProductName,
        data.ApiSettings.ClientId,
        AuthorityUrl = string.IsNullOrEmpty(data.ApiSettings.AuthorityUrl) ? Authority(request) : data.ApiSettings.AuthorityUrl,
        data.ApiSettings.SubPath
    }
}));

api.MapPost("/users/authenticate", (Credentials credentials, HttpRequest request) =>
{
    var user = data.Users.FirstOrDefault(u => string.Equals(u.Username, credentials.Username, StringComparison.OrdinalIgnoreCase)
                                              && u.Password == credentials.Password);
    return user == null
        ? Results.BadRequest(new { message = "Username or password is incorrect." })
        : Results.Json(new { Token = AccessToken(user, BaseUrl(request)), IsPasswordResetRequired = false });
});

api.MapGet("/applications", (HttpRequest request) =>
{
    if (Caller(request) == null)
        return Results.Unauthorized();
    return Results.Json(data.Applications.Select(a => new
    {
        a.Id, a.PublishedApplicationId, a.Name,
        LastUpdateTimestamp = File.GetLastWriteTimeUtc(Path.Combine(dataDir, a.Sql)), a.DisplayOrder
    }));
});

api.MapGet("/urlapplications", (HttpRequest request) =>
    Caller(request) == null ? Results.Unauthorized() : Results.Json(data.UrlApplications));

// The model file is made from the application's SQL with the machine's sqlite3 on each request.
api.MapGet("/applications/{id:guid}/offlinedata", async (Guid id, HttpRequest request) =>
{
    if (Caller(request) == null)
        return Results.Unauthorized();
    var application = data.Applications.FirstOrDefault(a => a.PublishedApplicationId == id);
    if (application == null)
        return Results.NotFound();

    var dbFile = Path.Combine(Path.GetTempPath(), $"deltaappserver-{Guid.NewGuid()}.db");
    try
    {
        var startInfo = new ProcessStartInfo("sqlite3") { RedirectStandardInput = true, RedirectStandardError = true };
        startInfo.ArgumentList.Add("-bail");
        startInfo.ArgumentList.Add(dbFile);
        using (var process = Process.Start(startInfo)!)
        {
            await process.StandardInput.WriteAsync(await File.ReadAllTextAsync(Path.Combine(dataDir, application.Sql)));
            process.StandardInput.Close();
            var error = await process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            if (process.ExitCode != 0)
                return Results.Problem($"Cannot make the model file: {error}");
        }
        return Results.File(await File.ReadAllBytesAsync(dbFile), "application/octet-stream", application.Name + ".db");
    }
    finally
    {
        File.Delete(dbFile);
    }
});

api.MapGet("/tenant/{name}", (string name) =>
{
    var tenant = data.Tenants.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
    return Results.Json(tenant == null ? new { error = "NotFound", data = (object)null } : new { error = (string)null, data = (object)new { id = tenant.Id } });
});

api.MapGet("/tenant/{tenantId}/system/{name}", (string tenantId, string name) =>
{
    var system = data.Tenants.FirstOrDefault(t => t.Id == tenantId)?.Systems
        .FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
    return Results.Json(system == null ? new { error = "NotFound", data = (object)null } : new { error = (string)null, data = (object)new { id = system.Id } });
});

// ---- OIDC stand-in ----
var oidc = app.MapGroup("/oidc");

oidc.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
{
    var authority = Authority(request);
    return Results.Json(new Dictionary<string, object>
    {
        ["issuer"] = authority,
        ["authorization_endpoint"] = authority + "/authorize",
        ["token_endpoint"] = authority + "/token",
        ["userinfo_endpoint"] = authority + "/userinfo",
        ["end_session_endpoint"] = authority + "/endsession",
        ["jwks_uri"] = authority + "/jwks",
        ["response_types_supported"] = new[] { "code" },
        ["subject_types_supported"] = new[] { "public" },
        ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
        ["grant_types_supported"] = new[] { "authorization_code", "refresh_token" },
        ["code_challenge_methods_supported"] = new[] { "S256" },
        ["scopes_supported"] = new[] { "openid", "profile", "offline_access", "pelmerelservice_dashboard" }
    });
});

oidc.MapGet("/jwks", () => Results.Json(tokens.Jwks()));

// Approves at once, as the first user of the data, and redirects to the client with a code.
oidc.MapGet("/authorize", (HttpRequest request) =>
{
    var q = request.Query;
    if (q["client_id"] != data.ApiSettings.ClientId + "-App" || q["response_type"] != "code" || string.IsNullOrEmpty(q["redirect_uri"]))
        return Results.BadRequest(new { error = "invalid_request" });
    var code = Tokens.Base64Url(RandomNumberGenerator.GetBytes(32));
    codes[code] = new AuthorizationCode(q["client_id"], q["redirect_uri"], q["nonce"], q["code_challenge"], data.Users[0], q["acr_values"]);
    return Results.Redirect($"{q["redirect_uri"]}?code={Uri.EscapeDataString(code)}&state={Uri.EscapeDataString(q["state"].ToString())}");
});

oidc.MapPost("/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    User user;
    string clientId = form["client_id"], nonce = null;
    if (form["grant_type"] == "authorization_code")
    {
        if (!codes.TryRemove(form["code"].ToString(), out var code) || code.ClientId != clientId || code.RedirectUri != form["redirect_uri"]
            || code.CodeChallenge != Tokens.Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString()))))
            return Results.BadRequest(new { error = "invalid_grant" });
        user = code.User;
        nonce = code.Nonce;
    }
    else if (form["grant_type"] == "refresh_token")
    {
        if (!refreshTokens.TryRemove(form["refresh_token"].ToString(), out var username))
            return Results.BadRequest(new { error = "invalid_grant" });
        user = data.Users.First(u => u.Username == username);
    }
    else
    {
        return Results.BadRequest(new { error = "unsupported_grant_type" });
    }

    var authority = Authority(request);
    var idClaims = new JsonObject { ["iss"] = authority, ["aud"] = clientId, ["sub"] = user.Username, ["username"] = user.Username, ["name"] = user.Name };
    if (nonce != null)
        idClaims["nonce"] = nonce;
    var refreshToken = Tokens.Base64Url(RandomNumberGenerator.GetBytes(32));
    refreshTokens[refreshToken] = user.Username;
    return Results.Json(new Dictionary<string, object>
    {
        ["access_token"] = AccessToken(user, authority),
        ["id_token"] = tokens.Create(idClaims, TimeSpan.FromHours(1)),
        ["refresh_token"] = refreshToken,
        ["token_type"] = "Bearer",
        ["expires_in"] = 3600,
        ["scope"] = "openid profile offline_access pelmerelservice_dashboard"
    });
});

oidc.MapGet("/userinfo", (HttpRequest request) =>
{
    var claims = Caller(request);
    if (claims == null)
        return Results.Unauthorized();
    var user = data.Users.First(u => u.Username == claims["sub"]!.GetValue<string>());
    return Results.Json(new Dictionary<string, object> { ["sub"] = user.Username, ["username"] = user.Username, ["name"] = user.Name });
});

oidc.MapGet("/endsession", (HttpRequest request) =>
{
    var redirect = request.Query["post_logout_redirect_uri"].ToString();
    if (string.IsNullOrEmpty(redirect))
        return Results.Ok();
    var state = request.Query["state"].ToString();
    return Results.Redirect(string.IsNullOrEmpty(state) ? redirect : $"{redirect}?state={Uri.EscapeDataString(state)}");
});

// ---- Settings files: any *.dbsettings of the data folder, at its path ----
app.MapGet("/{**path}", (string path) =>
{
    var file = Path.GetFullPath(Path.Combine(dataDir, path ?? ""));
    return file.StartsWith(dataDir + Path.DirectorySeparatorChar) && file.EndsWith(".dbsettings", StringComparison.OrdinalIgnoreCase) && File.Exists(file)
        ? Results.File(file, "application/octet-stream")
        : Results.NotFound();
});

app.Run();

record Credentials(string Username, string Password);

record AuthorizationCode(string ClientId, string RedirectUri, string Nonce, string CodeChallenge, User User, string AcrValues);

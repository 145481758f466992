using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Peach.Core.DatabaseContext;

namespace Peach.Core.Auth;

/// <summary>
/// The schemes registered in code, and one OpenID Connect scheme for each active single sign-on
/// provider row, read at each request so a saved provider counts at once.
/// </summary>
public class OidcSchemeProvider : AuthenticationSchemeProvider
{
    private readonly IPeachCoreDBContext _context;

    public OidcSchemeProvider(IOptions<AuthenticationOptions> options, IPeachCoreDBContext context, IOptionsMonitorCache<OpenIdConnectOptions> cache)
        : base(options)
    {
        _context = context;
        // A provider's options are built once; a saved row rebuilds them at its next use.
        EventHandler<IEnumerable<OidcProviderConfig>> forget = (_, rows) => { foreach (var row in rows) cache.TryRemove(row.SchemeName); };
        OidcProviderConfig.Inserted += forget;
        OidcProviderConfig.Updated += forget;
    }

    private IEnumerable<AuthenticationScheme> Providers() => _context.OidcProviderConfigs
        .Where(p => p.IsActive)
        .Select(p => new AuthenticationScheme(p.SchemeName, string.IsNullOrEmpty(p.DisplayName) ? p.SchemeName : p.DisplayName, typeof(OpenIdConnectHandler)));

    public override async Task<AuthenticationScheme?> GetSchemeAsync(string name) =>
        await base.GetSchemeAsync(name) ?? Providers().FirstOrDefault(s => s.Name == name);

    public override async Task<IEnumerable<AuthenticationScheme>> GetAllSchemesAsync() =>
        (await base.GetAllSchemesAsync()).Concat(Providers()).ToList();

    public override async Task<IEnumerable<AuthenticationScheme>> GetRequestHandlerSchemesAsync() =>
        (await base.GetRequestHandlerSchemesAsync()).Concat(Providers()).ToList();
}

/// <summary>
/// The OpenID Connect options of a provider scheme, from its row: the code flow with the answer in
/// the query, signing in to Identity's external cookie. Each provider needs a callback path of its own.
/// </summary>
public class OidcProviderOptions : IConfigureNamedOptions<OpenIdConnectOptions>
{
    private readonly IPeachCoreDBContext _context;

    public OidcProviderOptions(IPeachCoreDBContext context) => _context = context;

    public void Configure(string? name, OpenIdConnectOptions options)
    {
        var provider = _context.OidcProviderConfigs.FirstOrDefault(p => p.SchemeName == name);
        if (provider == null) return;
        options.Authority = provider.Authority;
        options.RequireHttpsMetadata = provider.Authority?.StartsWith("https:", StringComparison.OrdinalIgnoreCase) ?? true;
        options.ClientId = provider.ClientId;
        options.ClientSecret = provider.ClientSecret;
        options.CallbackPath = provider.CallbackPath;
        options.ResponseType = OpenIdConnectResponseType.Code;
        options.ResponseMode = OpenIdConnectResponseMode.Query;
        options.SignInScheme = IdentityConstants.ExternalScheme;
        options.Scope.Add("email");
    }

    public void Configure(OpenIdConnectOptions options) => Configure(Options.DefaultName, options);
}
